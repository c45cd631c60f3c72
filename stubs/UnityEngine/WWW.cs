// Stand-in for the Unity 4 engine (headless): WWW and WWWForm. A WWW with a form posts its fields
// (url-encoded) over HTTP at once, in the background; a coroutine may yield on it until it is done.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
	public class WWWForm {
		internal List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

		public void AddField( string name, string value ) {
			_fields.Add( new KeyValuePair<string, string>( name, value ) );
		}
	}

	public class WWW {
		static HttpClient _client = new HttpClient();
		volatile bool _isDone;
		string _text = string.Empty;
		string _error;

		public WWW( string url, WWWForm form ) {
			if( !url.Contains( "://" ) ) {
				url = "http://" + url;
			}
			Task.Run( async () => {
				try {
					HttpResponseMessage reply = await _client.PostAsync( url, new FormUrlEncodedContent( form._fields ) );
					_text = await reply.Content.ReadAsStringAsync();
					if( !reply.IsSuccessStatusCode ) {
						_error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
					}
				} catch( Exception e ) {
					_error = e.Message;
				}
				_isDone = true;
			} );
		}

		public bool isDone { get { return _isDone; } }
		public string text { get { return _text; } }

		/// <summary>
		/// Null, or why the request failed.
		/// </summary>
		public string error { get { return _error; } }
	}
}
