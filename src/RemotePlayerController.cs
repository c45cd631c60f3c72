using UnityEngine;

/// <summary>
/// A player whose shots are made on another machine: it is never ready here, since its monster's
/// shots arrive over the network.
/// </summary>
public class RemotePlayerController : BaseController {
}
