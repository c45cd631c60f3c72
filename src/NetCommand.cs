// SKELETON (compile-only), to be replaced by the real type.
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NetCommand {
	public Hashtable data;
	public NetCommand( Hashtable packet ) {}
	public string GetChannel() { return null; }
	public string GetCommandName() { return null; }
	public string GetSenderId() { return null; }
}
