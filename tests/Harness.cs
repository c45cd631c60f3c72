using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

/// <summary>
/// Drives the game as the start joins it: a fresh engine with the start's levels and resources,
/// typed console commands, and a second process of the start for the other side of a network game.
/// </summary>
public static class Harness {
	public static StringWriter log;

	/// <summary>
	/// A fresh engine, the start's setup, and the level loaded; the log is captured.
	/// </summary>
	public static void Load( string level ) {
		Engine.Reset();
		Engine.prefsPath = Path.Combine( Path.GetTempPath(), "game-tests-prefs.txt" );
		log = new StringWriter();
		Console.SetError( log );
		Program.Setup();
		Application.LoadLevel( level );
		Engine.Step();
	}

	/// <summary>
	/// Runs console commands, one a line; returns what they printed.
	/// </summary>
	public static string Do( params string[] commands ) {
		StringWriter output = new StringWriter();
		foreach( string command in commands ) {
			Engine.Execute( command, output );
		}
		return output.ToString();
	}

	public static string Look() {
		return Do( "look" );
	}

	/// <summary>
	/// Hosts from the Title and waits in the Lobby.
	/// </summary>
	public static Lobby Host() {
		Load( "Title" );
		Do( "click Host", "wait 1" );
		return (Lobby)UnityEngine.Object.FindObjectOfType( typeof( Lobby ) );
	}

	/// <summary>
	/// Makes each slot an AI slot of a monster dragged onto it, team 1 then team 2.
	/// </summary>
	public static void FillWithAI( params string[] monsters ) {
		for( int i = 0; i < 6; i++ ) {
			string slot = "\"Slot " + ( i % 3 ) + ( i < 3 ? string.Empty : "#2" ) + "\"";
			Do( "click " + slot, "drag " + monsters[ i % monsters.Length ] + " " + slot );
		}
	}

	/// <summary>
	/// Hosts, fills the six slots with AI monsters and starts the match.
	/// </summary>
	public static Game StartAIMatch() {
		Host();
		FillWithAI( "Embercub", "Puddlepup", "Sproutling", "Pebblit" );
		Do( "click \"Start Button\"", "wait 1" );
		return (Game)UnityEngine.Object.FindObjectOfType( typeof( Game ) );
	}

	/// <summary>
	/// Runs frames until the condition holds or the game time runs out; true if it held.
	/// </summary>
	public static bool RunUntil( Func<bool> condition, float seconds ) {
		for( int frame = 0; frame < seconds / Engine.FRAME_TIME; frame++ ) {
			if( condition() ) {
				return true;
			}
			Engine.Step();
		}
		return condition();
	}

	/// <summary>
	/// A second process of the start, driven by typed commands on its standard input.
	/// </summary>
	public class Peer : IDisposable {
		Process _process;
		StringBuilder _output = new StringBuilder();

		public Peer() {
			ProcessStartInfo info = new ProcessStartInfo( "dotnet", "\"" + Path.Combine( AppContext.BaseDirectory, "Game.dll" ) + "\"" );
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			_process = Process.Start( info );
			_process.OutputDataReceived += ( sender, e ) => { lock( _output ) { _output.AppendLine( e.Data ); } };
			_process.ErrorDataReceived += ( sender, e ) => {};
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		public void Send( params string[] commands ) {
			foreach( string command in commands ) {
				_process.StandardInput.WriteLine( command );
			}
			_process.StandardInput.Flush();
		}

		public string Output() {
			lock( _output ) {
				return _output.ToString();
			}
		}

		/// <summary>
		/// Runs this process's frames until the peer has printed the text, or the real time runs out.
		/// </summary>
		public bool WaitFor( string text, float seconds ) {
			Stopwatch clock = Stopwatch.StartNew();
			while( clock.Elapsed.TotalSeconds < seconds ) {
				if( Output().Contains( text ) ) {
					return true;
				}
				Send( "look" );
				Engine.Run( 0.2f );
			}
			return Output().Contains( text );
		}

		public void Dispose() {
			try {
				Send( "quit" );
				if( !_process.WaitForExit( 5000 ) ) {
					_process.Kill();
				}
			} catch( Exception ) {
			}
		}
	}
}
