using System;
using UnityEngine;

/// <summary>
/// The start: adds the levels and resources to the engine, loads the Splash level and runs the
/// console on standard input.
/// </summary>
public static class Program {
	public static void Main( string[] args ) {
		Application.LoadLevel( "Splash" );
		Engine.RunConsole( Console.In, Console.Out );
	}
}
