/*
 * Moves the game camera between named CameraNode children of cameraNodesRoot. CutTo does this at
 * once, while InterpolateTo uses HOTween tweens of position, rotation and field of view. Both
 * first kill the tweens running on the transform and camera, so two moves never run together.
 * blocker stays active from Awake until Initialize. The last node moved to is kept for
 * GetNodeName.
 */
using UnityEngine;
using Holoville.HOTween;

public class GameCamera : MonoBehaviour
{
	protected Game _game;

	public GameObject blocker;
	public GameObject cameraNodesRoot;

	protected string _currentNode;

	protected bool _initialized;

	/// <summary>
	/// Awake runs before anyone can call Initialize, so the blocker normally shows until Initialize
	/// hides it.
	/// </summary>
	public void Awake()
	{
		if( !_initialized )
		{
			blocker.SetActive( true );
		}
	}

	public void Initialize( Game game )
	{
		camera.transparencySortMode = TransparencySortMode.Orthographic;

		_game = game;
		
		blocker.SetActive( false );

		_initialized = true;
	}
	
	public CameraNode GetCameraNode( string node_name )
	{
		// Looks the node up by name under the root; a missing child or component logs and returns
		// null.
		Transform node_transform = cameraNodesRoot.transform.FindChild( node_name );
		
		if( node_transform == null )
		{
			Debug.Log( "Couldn't find camera node: " + node_name );
			return null;
		}
		
		CameraNode node = node_transform.GetComponent<CameraNode>();
		
		if( node == null )
		{
			Debug.Log( "Couldn't find camera node: " + node_name );
			return null;
		}
		
		return node;
	}

	public void CutTo( string node_name )
	{
		CameraNode node = GetCameraNode( node_name );

		// Recorded before the move, so GetNodeName reports the destination even during a tween.
		_currentNode = node_name;

		HOTween.Kill( transform );
		HOTween.Kill( camera );
		
		transform.position = node.transform.position;
		transform.rotation = node.transform.rotation;
		camera.fov = node.fov;
	}
	
	public void InterpolateTo( string node_name, float duration, EaseType ease )
	{
		CameraNode node = GetCameraNode( node_name );
		
		_currentNode = node_name;
		
		HOTween.Kill( transform );
		HOTween.Kill( camera );
		
		{
			TweenParms parms = new TweenParms();
			
			parms.Prop( "position", node.transform.position );
			parms.Prop( "rotation", node.transform.rotation );
			parms.Ease( ease );
			
			
			// The transform tween and the camera tween share the duration and ease, so they finish
			// together.
			HOTween.To( transform, duration, parms );
		}
		
		{
			TweenParms parms = new TweenParms();
			
			parms.Prop( "fov", node.fov );
			parms.Ease( ease );
			
			HOTween.To( camera, duration, parms );
		}
	}

	public string GetNodeName()
	{
		return _currentNode;
	}
}
