/*
 * Turns touch gestures and gamepad input into aiming, firing, facing and camera control for the
 * local player, acting on most input only while StaticData.IsMyTurn is true. Start caches the
 * player transform, the main camera and its OrthoCameraController, derives the mirrored facing
 * scales and subscribes the gesture handlers, which OnDisable removes again. A one-finger drag
 * that starts on this object's collider sets allowDrag, aims the weapon pivot at the finger, and
 * on release raises OnUserInputEvent with the shot direction; the left stick adjusts the same
 * angle each frame. Pinches and the triggers change ZoomAmount, and two-finger drags and the right
 * stick pan the camera. canSwipeCamera and movingCamera are shared flags that keep camera panning
 * from starting during a pinch or an aim drag.
 */
using System;
using UnityEngine;

/** CLEANED UP USER IPNUT **/

public class UserInputCollider : MonoBehaviour 
{
	/// <summary>
	/// Subscribers receive shootDirection when an aim drag ends.
	/// </summary>
	public delegate void UserInputHandler(Vector2 vec2);
	public static event UserInputHandler OnUserInputEvent;
	
	public Renderer backDrop;
	public UILabel angleLabel;
	
	private const string W_PIVOT = "WeaponPivot";
	/// <summary>
	/// Captured in Start and at each pinch begin; written back to orthoCam.desiredSize when a pinch
	/// ends or when neither trigger is held.
	/// </summary>
	private float defaultOrthoSize;
	public Transform weaponPivot;
	public Transform weaponContainer;
	
	public float forwardOffset;	
	public float weaponAngleMin;
	/// <summary>
	/// Degrees; the weapon pivot's z angle is clamped to [weaponAngleMin, weaponAngleMax].
	/// </summary>
	public float weaponAngleMax = 60f;
	
	private Vector3 bottomRight;
	private Vector3 bottomLeft;
	private Vector3 topRight;
	
	public string objectTargetTag = "Player";		
	
	/// <summary>
	/// Zero until Start copies the starting scale; leftScale is that scale with x negated, so
	/// facing left mirrors the object.
	/// </summary>
	private Vector3 rightScale = Vector3.zero;
	private Vector3 leftScale = Vector3.zero;
	private bool facingRight = true;

	private Vector2 shootDirection;
	
	[HideInInspector]
	public bool allowDrag;
	
	// Camera stuff
	private OrthoCameraController orthoCam;
	private Camera cam;

	/// <summary>
	/// Clamped to [minZoomAmount, maxZoomAmount] and subtracted from orthoCam.desiredSize, with the
	/// result floored at 10: desiredSize 40 and ZoomAmount 35 gives 5, so the size becomes 10.
	/// </summary>
	private float ZoomAmount;
	
	public float zoomSpeed = 0.5f;
	public float minZoomAmount = -10;
	public float maxZoomAmount = 50;
	private float pinchCounter = 0;
	private bool pinching;

	private Transform playerTransform;

	/// <summary>
	/// Cleared while pinching or aiming; while false, a two-finger drag does not start a camera
	/// pan.
	/// </summary>
	private bool canSwipeCamera = true;

	/** INPUT **/
	private const OuyaSDK.OuyaPlayer player = OuyaSDK.OuyaPlayer.player1;	
	/// <summary>
	/// Latest button state, kept until the next button event, so FixedUpdate reads the same key and
	/// action on every step until then.
	/// </summary>
	private OuyaSDK.InputAction m_inputAction = OuyaSDK.InputAction.None;
    private OuyaSDK.KeyEnum m_keyEnum = OuyaSDK.KeyEnum.NONE;
	private GameObject thePlayer;

	/// <summary>
	/// Records the latest key and action for any player; the player argument is ignored.
	/// </summary>
	private void HandleButtonEvent(OuyaSDK.OuyaPlayer p, OuyaSDK.KeyEnum b, OuyaSDK.InputAction bs)
	{
		m_inputAction = bs;
		m_keyEnum = b;
	}
	
	void Awake()
	{
     	OuyaInputManager.OuyaButtonEvent.addButtonEventListener(HandleButtonEvent);
    }

    void OnDestroy()
	{
     	OuyaInputManager.OuyaButtonEvent.removeButtonEventListener(HandleButtonEvent);
		OuyaInputManager.initKeyStates();
    }
	
	private void FixedUpdate(){
	
		if(!StaticData.IsMyTurn) return;
		
		// Holding O is a press-and-release gesture: KeyDown starts charging, and KeyUp while
		// charging fires.
		if(!GameManager.Instance.charging)
		{
			if(m_keyEnum.Equals(OuyaSDK.KeyEnum.BUTTON_O) && m_inputAction.Equals(OuyaSDK.InputAction.KeyDown))
			{
				GameManager.Instance.StartCharging();			
			}
		}else
		{
			if(m_keyEnum.Equals(OuyaSDK.KeyEnum.BUTTON_O) && m_inputAction.Equals(OuyaSDK.InputAction.KeyUp))
			{
				GameManager.Instance.Fire();
			}
		}
	}
	
	/// <summary>
	/// Sets the scale and sends the transform over the network; the Local variants below only
	/// change the scale and facingRight.
	/// </summary>
	public void FaceRight()
	{
		// playerTransform stays null until Start runs, so facing calls before then do nothing.
		if(playerTransform==null) return;
		
		playerTransform.localScale = rightScale;
		
		NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(playerTransform));
		
		facingRight = true;
	}
	
	public void FaceLeft()
	{
		if(playerTransform==null) return;
		
		playerTransform.localScale = leftScale;
		
		NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(playerTransform));
		
		facingRight = false;
	}	
	
	private void FaceRightLocal()
	{
		if(playerTransform==null) return;
		
		playerTransform.localScale = rightScale;
		
		facingRight = true;
	}
	
	private void FaceLeftLocal()
	{
		if(playerTransform==null) return;
		
		playerTransform.localScale = leftScale;
		
		facingRight = false;
	}	

	void Start () 
	{
		
		thePlayer = GameObject.FindGameObjectWithTag("Player");		
		
		// Starting at minZoomAmount gives the widest view: with desiredSize 40 and the default
		// -10, the size becomes 50.
		ZoomAmount = minZoomAmount;
		playerTransform = this.gameObject.transform;		
		orthoCam = Camera.mainCamera.gameObject.GetComponent<OrthoCameraController>();	
		cam = Camera.mainCamera;		
		defaultOrthoSize = orthoCam.desiredSize;
		
  		cam.orthographicSize = Mathf.Max(orthoCam.desiredSize - ZoomAmount, 10);

		rightScale = playerTransform.localScale;
		leftScale = new Vector3(-rightScale.x, rightScale.y, rightScale.z);		
		
		if(playerTransform)
		{
			Vector3 charSize = playerTransform.GetComponent<PlayerBehaviors>().meshRender.bounds.size;
		}			
		
		if(angleLabel!=null) angleLabel.text = "0";
		
		FingerGestures.OnDragBegin += FingerGestures_OnDragBegin; 
		FingerGestures.OnDragMove += FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd += FingerGestures_OnDragEnd;
		
		FingerGestures.OnPinchBegin += FingerGestures_OnPinchBegin;
		FingerGestures.OnPinchEnd += FingerGestures_OnPinchEnd;
		FingerGestures.OnPinchMove += FingerGestures_OnPinchMove;
		
		FingerGestures.OnTwoFingerDragBegin += FingerGestures_OnTwoFingerDragBegin;
		FingerGestures.OnTwoFingerDragMove += FingerGestures_OnTwoFingerDragMove;
		FingerGestures.OnTwoFingerDragEnd += FingerGestures_OnTwoFingerDragEnd;
		
		FingerGestures.OnTap += FingerGestures_OnTap;
	}
	
	private bool movingCamera = false;
	
	private void OnDisable()
	{
		FingerGestures.OnDragBegin -= FingerGestures_OnDragBegin; 
		FingerGestures.OnDragMove -= FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd -= FingerGestures_OnDragEnd;
		
		FingerGestures.OnPinchBegin -= FingerGestures_OnPinchBegin;
		FingerGestures.OnPinchEnd -= FingerGestures_OnPinchEnd;
		FingerGestures.OnPinchMove -= FingerGestures_OnPinchMove;		
		
		FingerGestures.OnTwoFingerDragBegin -= FingerGestures_OnTwoFingerDragBegin;
		FingerGestures.OnTwoFingerDragMove -= FingerGestures_OnTwoFingerDragMove;
		FingerGestures.OnTwoFingerDragEnd -= FingerGestures_OnTwoFingerDragEnd;
		
		FingerGestures.OnTap -= FingerGestures_OnTap;
	}

    private void FingerGestures_OnTwoFingerDragBegin( Vector2 fingerPos, Vector2 startPos )
	{
		if ( !canSwipeCamera ) {
			return;
		}
		// Also marks the camera controller as dragging so it can tell a manual pan is under way.
		movingCamera = true;
		orthoCam.dragging = true;
	}

    private void FingerGestures_OnTwoFingerDragMove( Vector2 fingerPos, Vector2 delta )
	{
		if ( !movingCamera ) {
			return;
		}
		Vector3 currentCamPosition = orthoCam.gameObject.transform.position;
		// Dropping the follow target keeps the controller from pulling the camera back; a double
		// tap restores it.
		orthoCam.HardTarget = null;
		// Subtracting the finger delta moves the camera opposite to the fingers, so the scene
		// appears to follow them.
		orthoCam.gameObject.transform.position = new Vector3(currentCamPosition.x - delta.x, currentCamPosition.y - delta.y, currentCamPosition.z);
	}

    private void FingerGestures_OnTwoFingerDragEnd( Vector2 fingerPos )
	{
		movingCamera = false;
		orthoCam.dragging = false;
	}
	
	private void FingerGestures_OnPinchBegin (Vector2 fingerPos1, Vector2 fingerPos2)
	{
		canSwipeCamera = false;
		orthoCam.zooming = true;
		defaultOrthoSize = orthoCam.desiredSize;
	}

	private void FingerGestures_OnPinchMove (Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		canSwipeCamera = false;
		orthoCam.zooming = true;
	    // Example: zoomSpeed 0.5 and a pinch delta of 4 add 2 to ZoomAmount, shrinking the
	    // orthographic size by 2 until the floor of 10.
	    ZoomAmount = Mathf.Clamp(ZoomAmount + zoomSpeed * delta, minZoomAmount, maxZoomAmount);
  		cam.orthographicSize = Mathf.Max(orthoCam.desiredSize - ZoomAmount, 10);
	}
	
	private void FingerGestures_OnPinchEnd (Vector2 fingerPos1, Vector2 fingerPos2)
	{
		canSwipeCamera = true;
		orthoCam.zooming = false;
		// Puts back the desired size captured at pinch begin.
		orthoCam.desiredSize = defaultOrthoSize;
	}

    /// <summary>
    /// Slides the main camera along the swipe direction by the swipe velocity, in world units, over
    /// 3 seconds.
    /// </summary>
    private void FingerGestures_OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
        switch (direction) 
		{
		    case FingerGestures.SwipeDirection.Right:
				iTween.MoveBy(Camera.mainCamera.gameObject, new Vector3(1f * velocity, 0f, 0f), 3f);
				break;
	        case FingerGestures.SwipeDirection.Left:
				iTween.MoveBy(Camera.mainCamera.gameObject, new Vector3(-1f * velocity, 0f, 0f), 3f);
		       	break;
	        case FingerGestures.SwipeDirection.Up:
				iTween.MoveBy(Camera.mainCamera.gameObject, new Vector3(0f, 1f* velocity, 0f), 3f);
	        	break;
	       	case FingerGestures.SwipeDirection.Down:
				iTween.MoveBy(Camera.mainCamera.gameObject, new Vector3(0f, -1f * velocity, 0f), 3f);
	       		break;
			default:
				break;
       }
    }
	
	private void FingerGestures_OnFingerSwipe(int fingerIndex, Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		// A swipe is ignored while a pinch or aim drag holds canSwipeCamera false or the
		// controller is zooming.
		if ( !canSwipeCamera || orthoCam.zooming )
		{
			return;
		}

		orthoCam.moving = true;
        // Screen corners converted to world space, so they can be measured against the backdrop's
        // bounds.
        bottomLeft = cam.ScreenToWorldPoint(new Vector3(cam.pixelRect.xMin, cam.pixelRect.yMin, 0));
		bottomRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelRect.xMax, cam.pixelRect.yMin, 0));
		topRight = cam.ScreenToWorldPoint(new Vector3(cam.pixelRect.xMax, cam.pixelRect.yMax, 0));
		
		switch (direction) 
		{
		    case FingerGestures.SwipeDirection.Right:
				// Pans by the gap between the screen edge and the backdrop edge, capped at 200: a
				// screen right edge at x 300 and backdrop max at 420 gives 120.
				orthoCam.SetToPositionByX(Mathf.Min(200, Mathf.Abs(bottomRight.x - backDrop.bounds.max.x)));
				break;
	        case FingerGestures.SwipeDirection.Left:
				orthoCam.SetToPositionByX(-Mathf.Min(200, Mathf.Abs(bottomLeft.x - backDrop.bounds.min.x)));
	        	break;
	        case FingerGestures.SwipeDirection.Up:
				orthoCam.SetToPositionByY(-Mathf.Min(200, Mathf.Abs(bottomLeft.y - backDrop.bounds.min.y)));
	       		break;
	       	case FingerGestures.SwipeDirection.Down:
				orthoCam.SetToPositionByY(Mathf.Min(200, Mathf.Abs(topRight.y - backDrop.bounds.max.y)));
				break;
				
			default:
				break;
       }
	}
	
	private void FingerGestures_OnDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
		// verify its our turn before using input
		if(!StaticData.IsMyTurn) return;
		
		RaycastHit rcHit; 
		// Aiming starts only when the ray from the drag's start point hits this object's own
		// collider.
		if (Physics.Raycast (Camera.mainCamera.ScreenPointToRay(startPos), out rcHit))  
		{
			if(rcHit.collider == collider)
			{
				allowDrag = true;
				canSwipeCamera = false;
			}
		}
	}
	
	void Update()
	{
		// verify its our turn before using input
		if(!StaticData.IsMyTurn) return;
		
		float vThrottleLS = OuyaInputManager.GetAxis("LY", OuyaSDK.OuyaPlayer.player1);
		float hThrottleLS = OuyaInputManager.GetAxis("LX", OuyaSDK.OuyaPlayer.player1);		
		float vThrottleRS = OuyaInputManager.GetAxis("RY", OuyaSDK.OuyaPlayer.player1);
		float hThrottleRS = OuyaInputManager.GetAxis("RX", OuyaSDK.OuyaPlayer.player1);	
		float zoomOutRT =	OuyaInputManager.GetAxis("RT", OuyaSDK.OuyaPlayer.player1);	
		float zoomInLT =	OuyaInputManager.GetAxis("LT", OuyaSDK.OuyaPlayer.player1);
		
		// The right trigger wins over the left: RT lowers ZoomAmount, enlarging the view, and LT
		// raises it.
		if (!Mathf.Approximately(zoomOutRT, 0)) 
		{
	    	ZoomAmount = Mathf.Clamp(ZoomAmount + zoomSpeed * -zoomOutRT, minZoomAmount, maxZoomAmount);
  			cam.orthographicSize = Mathf.Max(orthoCam.desiredSize - ZoomAmount, 10);
		} else 
		if (!Mathf.Approximately(zoomInLT, 0)) 
		{
	    	ZoomAmount = Mathf.Clamp(ZoomAmount + zoomSpeed * zoomInLT, minZoomAmount, maxZoomAmount);
  			cam.orthographicSize = Mathf.Max(orthoCam.desiredSize - ZoomAmount, 10);
		} else
		{
			// With neither trigger held, the controller's desired size goes back to the stored
			// default every frame.
			orthoCam.desiredSize = defaultOrthoSize;
		}
		
		// Pans 5 world units per frame at full deflection; a stick at 0.5 moves the camera 2.5
		// units each frame.
		if(hThrottleRS != 0f)
		{
			// adjust camera
			Vector3 currentCamPosition = orthoCam.gameObject.transform.position;
			orthoCam.HardTarget = null;
			orthoCam.gameObject.transform.position = new Vector3(currentCamPosition.x + (hThrottleRS*5f), currentCamPosition.y, currentCamPosition.z);
		}
			
		if(vThrottleRS != 0f)
		{
			// adjust camera
			Vector3 currentCamPosition = orthoCam.gameObject.transform.position;
			orthoCam.HardTarget = null;
			orthoCam.gameObject.transform.position = new Vector3(currentCamPosition.x, currentCamPosition.y + (-vThrottleRS*5f), currentCamPosition.z);	
		}
		
		// Dead zone of 0.3 on the left stick: beyond it the player receives Right or Left, inside
		// it Stop on every frame.
		if(hThrottleLS>0.3f&&thePlayer!=null)
		{
			thePlayer.SendMessage("Right", SendMessageOptions.DontRequireReceiver);
		}
		else if(hThrottleLS<-0.3f&&thePlayer!=null)
		{
			thePlayer.SendMessage("Left", SendMessageOptions.DontRequireReceiver);
		}else if(thePlayer!=null){
			thePlayer.SendMessage("Stop", SendMessageOptions.DontRequireReceiver);
		}
		
		
		float lookVal = 0f;
		float tempAngle = 0f;
		bool flipped = false;
		// Vertical stick input blocks camera panning; it is only re-enabled by a pinch end or an
		// aim drag end.
		if(vThrottleLS != 0f) canSwipeCamera = false;
		// The angle is applied with the object facing right; if it faced left, it is flipped for
		// the calculation and flipped back afterwards without a network send.
		if(facingRight == false)
		{
			flipped = true;
			FaceRightLocal();
		}		
		
		lookVal = weaponPivot.position.x + 5f;			
		// The stick value is added each frame: an angle of 30 with the stick at 0.5 becomes 30.5,
		// then it is clamped to the weapon range.
		tempAngle = (weaponPivot.eulerAngles.z + vThrottleLS);
		tempAngle = Mathf.Clamp(tempAngle, weaponAngleMin, weaponAngleMax);
		
		weaponPivot.eulerAngles = new Vector3 (0, 0, tempAngle );
		weaponContainer.eulerAngles = weaponPivot.eulerAngles;
		
		GameManager.Instance.firingAngle = tempAngle;
		
    	// Unit vector for the angle: 30 degrees gives about (0.866, 0.5).
    	shootDirection = new Vector2(Mathf.Cos(Mathf.Deg2Rad * tempAngle), Mathf.Sin(Mathf.Deg2Rad * tempAngle));
		angleLabel.text = ((int)tempAngle).ToString();
		
		if(flipped)
		{
			FaceLeftLocal();
		}
		
	}
	
	private void FingerGestures_OnDragMove( Vector2 fingerPos, Vector2 delta )
	{
		// verify its our turn before using input
		if(!StaticData.IsMyTurn) return;
			
    	// The finger position has z 0 here, and the world point's z is zeroed so the aim stays in
    	// the 2D plane.
    	Vector3 aimPos = Camera.mainCamera.ScreenToWorldPoint(fingerPos);
		aimPos.z = 0;
		
    	if(allowDrag)
    	{
			float lookVal = 0f;
			float tempAngle = 0f;
			bool flipped = false;
			canSwipeCamera = false;
			if(facingRight == false)
			{
				flipped = true;
				FaceRightLocal();
			}
			
			lookVal = weaponPivot.position.x + 5f;			
			// The x term is always 5, so the angle depends only on the finger's height above the
			// pivot: 5 units above gives atan2(5, 5), 45 degrees.
			tempAngle = Mathf.Atan2(aimPos.y - weaponPivot.position.y, lookVal - weaponPivot.position.x) * Mathf.Rad2Deg;
			tempAngle = Mathf.Clamp(tempAngle, weaponAngleMin, weaponAngleMax);
			weaponPivot.eulerAngles = new Vector3 (0, 0, tempAngle );
			weaponContainer.eulerAngles = weaponPivot.eulerAngles;
			GameManager.Instance.firingAngle = tempAngle;
			
			// Unlike the angle, this vector is the raw offset to the finger, neither clamped to
			// the weapon range nor normalized.
			shootDirection = aimPos - weaponPivot.position;
			angleLabel.text = ((int)tempAngle).ToString();
				
			if(flipped)
			{
				FaceLeftLocal();
			}
			
			Debug.DrawLine(weaponPivot.position, aimPos, Color.magenta);
		}
	}
	
	private void FingerGestures_OnDragEnd(Vector2 fingerPos)
	{
		// verify its our turn before using input
		if(!StaticData.IsMyTurn) return;
		
		if(allowDrag)
		{
			allowDrag = false;
			canSwipeCamera = true;
			// Releasing an aim drag hands the last shootDirection to subscribers and re-enables
			// camera panning.
			if(OnUserInputEvent != null) OnUserInputEvent(shootDirection);
		}
	}


    private void FingerGestures_OnTap(Vector2 fingerPos, int tapCount)
    {
		// A single tap detonates the special shot; a double tap makes the camera follow the player
		// again.
		if ( tapCount == 1 ) {
	        if ( GameManager.Instance != null ) 
			{
				GameManager.Instance.DetonateSpecialShot();
			}
		} else if ( tapCount == 2 ) {
			orthoCam.HardTarget = playerTransform;
		}
    }
}
