/*
 * Holds one server request and its reply. Callbacks added before SetResponse wait and run once the
 * reply arrives; callbacks added afterwards run at once. SetResponse takes effect only the first
 * time it is called.
 */
using UnityEngine;
using System.Collections;

public class ServerCommand : Object 
{
	public string commandName = string.Empty;
	public Hashtable data;
	
	public delegate void ServerCommandCallback( ServerCommand command );
	protected ServerCommandCallback _callbacks;
	protected bool _isDone = false;

	protected Hashtable _responseData;

	public void AddCallback( ServerCommandCallback callback )
	{
		if ( !_isDone )
		{
			_callbacks += callback;
		}
		else
		{
			Debug.Log( "Trying to add callback to completed message... Auto-executing." );
			if ( callback != null )
			{
				callback( this );
			}
		}
	}
	
	public void SetResponse( Hashtable response_data )
	{
		// Later calls are ignored, so the stored response and the callbacks run once.
		if ( !_isDone )
		{
			_responseData = response_data;
			_isDone = true;
			
			if ( _callbacks != null )
			{
				_callbacks( this );
			}
		}
	}
	
	public object response
	{
		get
		{
			// Returns the reply's "data" entry. This is only valid after SetResponse, because
			// before it the table is null.
			return _responseData[ "data" ];
		}
	}
}
