using UnityEngine;

/// <summary>
/// A user known to the host: the account name, its network player and whether it is connected.
/// </summary>
public class NetworkAccount {
	public string uniqueId;
	public NetworkPlayer player;
	public bool connected;
}
