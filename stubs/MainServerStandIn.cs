// A stand-in for the game's main server (which the scripts reach through MainServer at
// "localhost/server/server.php"): an HTTP server on this machine that answers each posted
// message {"command": ..., "data": D} with {"data": D}. Start it with
// `dotnet run --project src -- --main-server [PORT]` (port 80 by default).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public static class MainServerStandIn {
	/// <summary>
	/// Listens on http://localhost:PORT/server/ and answers in the background.
	/// </summary>
	public static HttpListener Start( int port ) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add( "http://localhost:" + port + "/server/" );
		listener.Start();
		Thread thread = new Thread( () => {
			try {
				while( true ) {
					Answer( listener.GetContext() );
				}
			} catch( Exception ) {}
		} );
		thread.IsBackground = true;
		thread.Start();
		return listener;
	}

	public static void Run( int port ) {
		Start( port );
		Console.WriteLine( "Main server stand-in listening on http://localhost:" + port + "/server/server.php" );
		Thread.Sleep( Timeout.Infinite );
	}

	static void Answer( HttpListenerContext context ) {
		string reply;
		if( context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/server/server.php" ) {
			context.Response.StatusCode = 404;
			reply = "Not found.";
		} else {
			string body = new StreamReader( context.Request.InputStream ).ReadToEnd();
			string message = HttpUtility.ParseQueryString( body )[ "message" ];
			try {
				JsonNode data = JsonNode.Parse( message ?? string.Empty )?[ "data" ];
				reply = new JsonObject { [ "data" ] = data?.DeepClone() }.ToJsonString();
			} catch( Exception ) {
				context.Response.StatusCode = 400;
				reply = "Error: the message is not JSON.";
			}
		}
		byte[] bytes = Encoding.UTF8.GetBytes( reply );
		context.Response.OutputStream.Write( bytes, 0, bytes.Length );
		context.Response.Close();
	}
}
