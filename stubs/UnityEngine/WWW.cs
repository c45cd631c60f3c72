// Stand-in for the Unity 4 engine (headless): WWW and WWWForm. SKELETON, to be written.
using System.Collections.Generic;

namespace UnityEngine {
	public class WWWForm {
		public void AddField( string name, string value ) {}
	}

	public class WWW {
		public WWW( string url, WWWForm form ) {}
		public bool isDone { get { return true; } }
		public string text { get { return string.Empty; } }
	}
}
