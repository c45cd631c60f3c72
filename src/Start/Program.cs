using System;
using UnityEngine;

/// <summary>
/// The start: adds the levels and resources to the engine, loads the level its first argument
/// names (else Splash) and runs the console on standard input. With --main-server [PORT] it runs
/// the main-server stand-in instead.
/// </summary>
public static class Program {
	static bool _setUp;

	public static void Main( string[] args ) {
		if( args.Length > 0 && args[ 0 ] == "--main-server" ) {
			MainServerStandIn.Run( args.Length > 1 ? int.Parse( args[ 1 ] ) : 80 );
			return;
		}
		Setup();
		Application.LoadLevel( args.Length > 0 ? args[ 0 ] : "Splash" );
		// The first frame loads the level, the second starts its scripts.
		Engine.Step();
		Engine.Step();
		Engine.RunConsole( Console.In, Console.Out );
		Engine.Reset();
	}

	/// <summary>
	/// Adds the game data, the resources and the levels to the engine, once.
	/// </summary>
	public static void Setup() {
		if( _setUp ) {
			return;
		}
		_setUp = true;
		GameData.Add();
		Prefabs.Add();
		Levels.Add();
	}
}
