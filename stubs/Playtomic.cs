// Stand-in for the Playtomic analytics service: each metric is written to the log and nothing is
// sent anywhere.
using UnityEngine;

public static class Playtomic {
	public class Logger {
		public void View() {
			Debug.Log( "Playtomic: view" );
		}

		public void CustomMetric( string name, string group, bool unique = false ) {
			Debug.Log( "Playtomic metric: " + name + " (" + group + ")" + ( unique ? " unique" : string.Empty ) );
		}
	}

	public static Logger Log = new Logger();

	public static void Initialize( int game_id, string guid, string api_key ) {
		Debug.Log( "Playtomic: initialized" );
	}
}
