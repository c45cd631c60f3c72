using UnityEngine;

/// <summary>
/// The local human: aims with the mouse and shoots with a click.
/// </summary>
public class InteractiveController : BaseController {
	protected Vector3 _aim;
	
	public override void OnUpdate() {
		Slingshot slingshot = GetSlingshot();
		
		if( _shotRequested && slingshot != null && slingshot.IsAcceptingInput() ) {
			_aim = _player.GetTeam().GetGame().cursor.transform.position - slingshot.transform.position;
			_aim.z = 0f;
			
			// Abilities that only activate have no bubble, so no path to draw.
			if( slingshot.GetPrimedBubble() != null ) {
				slingshot.UpdateShotPreview( _aim );
			}
		}
	}
	
	public override bool IsShotReady() {
		return _shotRequested && Input.GetMouseButtonDown( 0 ) && UICamera.hoveredObject == null && !Globals.GetInstance().IsScreenBlocked();
	}
	
	public override Vector3 GetShotDirection() {
		return _aim;
	}
}
