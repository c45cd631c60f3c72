using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A received command packet. Only the top level of its data is a Hashtable; nested values stay as
/// JSON parsed them (Dictionary<string, object> and List<object>).
/// </summary>
public class NetCommand {
	public Hashtable data;

	protected Hashtable _packet;

	public NetCommand( Hashtable packet ) {
		_packet = packet;
		if( packet[ "data" ] is Hashtable ) {
			data = (Hashtable)packet[ "data" ];
		} else if( packet[ "data" ] is Dictionary< string, object > ) {
			data = new Hashtable( (Dictionary< string, object >)packet[ "data" ] );
		} else {
			data = new Hashtable();
		}
	}

	public string GetChannel() {
		return _packet[ "command_channel" ] as string;
	}

	public string GetCommandName() {
		return _packet[ "command_name" ] as string;
	}

	/// <summary>
	/// The account name of the sender, which the host stamps on every packet.
	/// </summary>
	public string GetSenderId() {
		return _packet[ "account_user_id" ] as string;
	}
}
