/*
 * Talks to a remote HTTP endpoint through a single MainServer component. GetInstance finds an
 * existing MainServer in the scene or creates one from the "Prefabs/Main Server" resource, and
 * Start destroys any extra copy. SendRequest returns a ServerCommand at once and starts a
 * coroutine. The coroutine posts the command name and data as JSON in a "message" form field,
 * waits for the reply, and completes the command with the parsed response. A reply that cannot be
 * parsed completes it with an empty table, so callbacks still run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

public class MainServer : MonoBehaviour 
{
	protected static MainServer _instance = null;
	public string accountName = string.Empty;
	public string accessToken = string.Empty;
	
	public static MainServer GetInstance()
	{
		if ( _instance == null )
		{
			_instance = FindObjectOfType( typeof( MainServer ) ) as MainServer;
			
			if ( _instance == null )
			{
				_instance = ( Instantiate( Resources.Load( "Prefabs/Main Server" ) ) as GameObject ).GetComponent< MainServer >();
			}
			
			_instance.Initialize();
		}
		
		return _instance;
	}
	
	public void Initialize()
	{
	}
	
	void Start()
	{
		// A copy that is not the cached instance destroys itself, which leaves one MainServer.
		if ( GetInstance() != this )
		{
			DestroyImmediate( this.gameObject );
			return;
		}
	}
	
	public ServerCommand SendRequest( string command_name, Hashtable data = null )
	{
		ServerCommand request = new ServerCommand();
		request.commandName = command_name;
		request.data = data;
		
		// The command is returned before the request finishes, so callers attach callbacks with
		// AddCallback.
		StartCoroutine ( _SendRequest( request ) );
		
		return request;
	}
	
	protected IEnumerator _SendRequest( ServerCommand command )
	{
		Hashtable table = new Hashtable();
		table[ "command" ] = command.commandName;
		
		table[ "data" ] = command.data;
		
		string message = Json.Serialize( table );
		
		WWWForm form = new WWWForm();
		form.AddField( "message", message );
		
		WWW www = new WWW ( "localhost/server/server.php", form );
		
		yield return www;
		
		Debug.Log( "Recieved server message: " +  www.text );
		
		Dictionary< string, object > responseDictionary = Json.Deserialize( www.text ) as Dictionary< string, object >;
		// A reply that is not a JSON object still completes the command, with an empty table, so
		// waiting callers are always called.
		if ( responseDictionary == null )
		{
			Debug.Log( "Could not parse response: " + www.text );
			command.SetResponse( new Hashtable() );
		}
		else
		{
			command.SetResponse( new Hashtable( responseDictionary ) );
		}
	}
}
