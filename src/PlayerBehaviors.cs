/*
 * Moves a player over destructible pixel terrain without physical collisions: the collider is a
 * trigger, and contact comes from casting rays forward from eight probe points around the mesh
 * bounds and asking PixelLib whether the hit pixel is opaque. Each FixedUpdate rebuilds the probes
 * as a square or an ellipse, tests them, switches gravity off when a ground probe touches, then
 * steps the body left or right by one unit, bent away from the touched probe. Movement follows the
 * left/right flags, and while moving the transform is sent through NetworkManager roughly every
 * 0.06 s.
 */
using UnityEngine;

public class PlayerBehaviors : MonoBehaviour {

    public LayerMask levelMask;
	public enum BoundType {Square,Circle}
	public BoundType boundShape;
	public int sphereSides = 8;
	public float circleBoundRadiusFactor = 1;
	public float squareBoundAreaOffset = 1;
	public float moveSpeed;
	public float maxVelocity = 5;
	public bool showBounds = true;
	public MeshRenderer meshRender;
    public UserInputCollider inputManager;
	public float pointSize = 1;
	
	[HideInInspector]
	public bool facingRight = true;
	
	private Rigidbody rb;
	private Collider thisCollider;
	/// <summary>
	/// Parallel arrays indexed by the probe constants: each probe's position, and whether it
	/// currently touches opaque terrain.
	/// </summary>
	private bool[] contactBoundPoints = new bool[8];
	private Vector3[] vecArray = new Vector3[8];
	private Vector2 texCoord;
	private Bounds bnd;
	private int contactBound;
	private bool isGrounded;
	private Vector2 playerDirection;
	private Vector2 collisionDir;
	/// <summary>
	/// Three probe indices whose contact counts as ground; which three depends on the bound shape.
	/// </summary>
	private int[] groundedPointsIndex;
	private const int TOP_L = 0, TOP_R = 1, BOT_L = 2, BOT_R = 3, 
		              BOT_M =  4, TOP_M = 5, MID_L = 6, MID_R = 7;

    private bool left = false;
    private bool right = false;

    /// <summary>
    /// Counts physics steps; every 100th step halts the body and stops the move sound.
    /// </summary>
    private int safeCount = 0;

    private string myClip = string.Empty;

	void Start ()
	{
		bnd = meshRender.bounds;
		thisCollider = collider;
		rb = rigidbody;
		
		// On the ellipse with sphereSides 8, indices 5, 6 and 7 lie at 225°, 270° and 315°, the
		// lower arc.
		if(boundShape == BoundType.Square)
			groundedPointsIndex = new int[3] {BOT_L, BOT_M, BOT_R};
		else
			groundedPointsIndex = new int[3] {TOP_M, MID_L, MID_R};
		
		// As a trigger the collider blocks nothing physically, so terrain contact comes only from
		// the pixel probes.
		thisCollider.isTrigger = true;
        // Picks the move sound's clip name from the ship type; any other type falls back to
        // Pegleg.
        switch (AvatarManager.PlayerShipType)
        {
            case Ships.Buzz: myClip = "Buzz"; break;
            case Ships.Ink: myClip = "Ink"; break;
            case Ships.Leap: myClip = "Leap"; break;
            case Ships.Mole: myClip = "Mole"; break;
            case Ships.Oink: myClip = "Oink"; break;
            case Ships.Pegleg: myClip = "Pegleg"; break;
            case Ships.Seabiscuit: myClip = "Seabiscuit"; break;
            default: myClip = "Pegleg"; break;
        }
	}

    /// <summary>
    /// Send timer shared by Update and MovePlayer; starting at -3 means about 3.06 s must
    /// accumulate before the first send.
    /// </summary>
    float sendTime = -3;

	void Update () {
        // Only an object other than the active player sends here, and only while its rigidbody
        // moves faster than 0.001.
        if (NetworkManager.Instance != null && NetworkManager.Instance.activePlayerName != gameObject.name)
        {
            if (sendTime > 0.06f && gameObject.rigidbody.velocity.magnitude > 0.001f)
            {
                sendTime = 0;
                NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(gameObject.rigidbody.transform));
            }
            else
            {
                sendTime += Time.deltaTime;
            }
        }
			
	}
	
	void FixedUpdate ()
	{
		// Uses the previous step's grounded result: y and z velocity and all spin are cleared
		// before the probes are recomputed.
		if(isGrounded)
		{
			rb.velocity = new Vector3(rb.velocity.x, 0, 0);
			rb.angularVelocity = Vector3.zero;
		}
		
		// Order matters: probes are placed before they are raycast, and contacts are fresh before
		// grounding and movement read them.
		if(boundShape == BoundType.Square)
			GetSquareBounds();
		else
			GetCircleBounds();
		
		CheckForPixelCollision ();
		
		PlayerIsGrounded();
		
		MovePlayer();
	}

    private void Left()
    {
        // Input is ignored when it is not this client's turn; the Spawn variants below skip that
        // check.
        if (!StaticData.IsMyTurn)
            return;

        left = true;
        facingRight = false;
        inputManager.FaceLeft();
    }

    private void Right()
    {
        if (!StaticData.IsMyTurn)
            return;

        right = true; 
        facingRight = true;
        inputManager.FaceRight();
    }

    private void Stop()
    {
        if (!StaticData.IsMyTurn)
            return;

        left = false;
        right = false;
    }

    public void SpawnLeft()
    {
        left = true; 
        facingRight = false;
        inputManager.FaceLeft();
    }

    public void SpawnStop()
    {
        left = false;
        right = false;
    }

    private bool isplaying = false;

    private void MovePlayer()
    {
        safeCount++;
        // Every 100th step halts the body, stops the clip and skips movement for that step;
        // isplaying is reset only here, so the clip can start again only afterwards.
        if (safeCount == 100)
        {
            safeCount = 0;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            AudioController.Stop(myClip);
            isplaying = false;
            return;
        }
       
        // Pushes the direction away from the touched probe, then clamps it to that vector's
        // length, 1 with contact and 0 without, so with no contact it returns to zero.
        playerDirection -= PlayerCollisionDirection();

        playerDirection = Vector3.ClampMagnitude(playerDirection, PlayerCollisionDirection().magnitude);
        
        #region Left-Right Movement
        if (left && !contactBoundPoints[BOT_M] && !contactBoundPoints[BOT_R])
        {
            if (!isplaying)
            {
                isplaying = true;
                AudioController.Play(myClip);
            }

            // Time.deltaTime inside FixedUpdate is the fixed step, so this advances the timer
            // Update uses.
            sendTime += Time.deltaTime;
            // The step is normalized, so the body moves exactly one unit per physics step, or not
            // at all when the bend cancels it: playerDirection (1, 0) plus Vector3.left is zero.
            rb.MovePosition(rb.position + ((Vector3.left + new Vector3(playerDirection.x, playerDirection.y, 0)).normalized));
            if (sendTime > 0.06f)
            {
                sendTime = 0;
                NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(rb.transform));
            }
        }
        else if (right && !contactBoundPoints[TOP_L] && !contactBoundPoints[TOP_R])
        {
            if (!isplaying)
            {
                isplaying = true;
                AudioController.Play(myClip);
            }

            sendTime += Time.deltaTime;
            rb.MovePosition(rb.position + ((Vector3.right + new Vector3(playerDirection.x, playerDirection.y, 0)).normalized));
            if (sendTime > 0.06f)
            {
                sendTime = 0;
                NetworkManager.Instance.SendTransform(NetworkTransform.FromTransform(rb.transform));
            }
        }
        #endregion
		
		Debug.DrawRay(transform.position, playerDirection * rb.velocity.magnitude, Color.red);
		Debug.DrawRay(transform.position, 
		PlayerCollisionDirection() * rb.velocity.magnitude, Color.green);
	}
	
	private void PlayerIsGrounded()
	{
		// Gravity is on only while none of the three ground probes touches.
		if(!contactBoundPoints[groundedPointsIndex[0]] &&
		   !contactBoundPoints[groundedPointsIndex[1]] &&
		   !contactBoundPoints[groundedPointsIndex[2]])
			rb.useGravity = true;
		else 
			rb.useGravity = false;
		
		// The first clause already needs the middle ground probe, so in effect isGrounded is
		// contact at that probe alone.
		if((contactBoundPoints[groundedPointsIndex[1]] &&
		   (contactBoundPoints[groundedPointsIndex[0]] ||
		    contactBoundPoints[groundedPointsIndex[2]]))||
			contactBoundPoints[groundedPointsIndex[1]])
			isGrounded = true;
		else
			isGrounded = false;
	}
	
	/// <summary>
	/// Only the last touching probe in index order counts; the result is the unit vector from the
	/// bounds centre to it, or zero with no contact, with z dropped by the Vector2 conversion.
	/// </summary>
	private Vector2 PlayerCollisionDirection()
	{
		Vector2 collisionDirection = Vector2.zero;
		
		for(int i = 0; i < contactBoundPoints.Length; i++)
		{
			if(contactBoundPoints[i])
			{
				collisionDirection = vecArray[i] - bnd.center;
			}
		}

		return collisionDirection.normalized;
	}
	
	private void GetCircleBounds ()
	{
		bnd = meshRender.bounds;
		Vector3 center = bnd.center;
		int l = vecArray.Length;
		for (int i = 0; i < l; i++)
		{	
			// The angle steps by 2π / sphereSides from angle 0 on the right; with sphereSides 8
			// the probes are 45° apart, and a larger value covers only part of the ellipse, since
			// the loop always runs eight times.
			float ratio = (float)i / sphereSides;
			float angle = ratio * (Mathf.PI * 2.0f);
			float x = Mathf.Cos (angle);
			float y = Mathf.Sin (angle);
			// Scaling each axis by its own extent puts the probes on an ellipse fitted to the
			// bounds; a factor of 1 puts them on its edge.
			x = center.x + x * (bnd.extents.x * circleBoundRadiusFactor);
			y = center.y + y * (bnd.extents.y * circleBoundRadiusFactor);
			
			vecArray[i] = new Vector3(x, y, bnd.center.z);
		}
	}
	
	private void GetSquareBounds ()
	{
		bnd = meshRender.bounds;
		// Each probe sits squareBoundAreaOffset outside the bounds; max.x - size.x is min.x and
		// min.x + size.x is max.x, so the _L probes lie past max.x and the _R probes past min.x.
		vecArray [TOP_L] = new Vector3 (bnd.max.x + squareBoundAreaOffset, 
			bnd.max.y + squareBoundAreaOffset, bnd.max.z);
		vecArray [TOP_R] = new Vector3 (bnd.max.x - bnd.size.x - squareBoundAreaOffset, 
			bnd.max.y + squareBoundAreaOffset, bnd.max.z);
		vecArray [BOT_R] = new Vector3 (bnd.min.x - squareBoundAreaOffset, bnd.min.y - 
			squareBoundAreaOffset, bnd.min.z);
		vecArray [BOT_L] = new Vector3 (bnd.min.x + bnd.size.x + squareBoundAreaOffset, 
			bnd.min.y - squareBoundAreaOffset, bnd.min.z);
		vecArray [BOT_M] = new Vector3 (bnd.center.x, bnd.min.y - 
			squareBoundAreaOffset, bnd.min.z);
		vecArray [TOP_M] = new Vector3 (bnd.center.x, bnd.max.y + 
			squareBoundAreaOffset, bnd.center.z);
		vecArray [MID_L] = new Vector3 (bnd.max.x + squareBoundAreaOffset, 
			bnd.center.y, bnd.center.z);
		vecArray [MID_R] = new Vector3 (bnd.min.x - squareBoundAreaOffset, 
			bnd.center.y, bnd.center.z);
	}
	
	private void CheckForPixelCollision ()
	{
		int l = vecArray.Length;		
		// Alpha Collision		
		RaycastHit hitInfo;
		for(int i = 0; i < l; i++)
		{	
			// Rays run along +z from each probe; textureCoord is only meaningful on a mesh
			// collider, and a hit object whose name PixelLib doesn't hold reads as no contact.
			if(Physics.Raycast (vecArray[i], Vector3.forward, out hitInfo, Mathf.Infinity, levelMask))
			{
				texCoord = hitInfo.textureCoord;
                if (PixelLib.Instance.PixelCollisionFromAlpha(texCoord, hitInfo.collider.gameObject.name))
                    contactBoundPoints[i] = true;
                else	contactBoundPoints[i] = false;
			}
			else	contactBoundPoints[i] = false;
		}
	}
	
	
	
	void OnDrawGizmos()
	{
		if(!showBounds) return;
		
		// Points are recomputed from the current bounds so they also show in edit mode.
		if(!meshRender) return;
		
		switch(boundShape)
		{
			case  BoundType.Square:
			Gizmos.color = Color.blue;
			Vector3 topR = new Vector3 (meshRender.bounds.max.x + squareBoundAreaOffset, 
			meshRender.bounds.max.y + squareBoundAreaOffset, meshRender.bounds.max.z);
			Vector3 topL = new Vector3 (meshRender.bounds.max.x - meshRender.bounds.size.x - squareBoundAreaOffset, 
			meshRender.bounds.max.y + squareBoundAreaOffset, meshRender.bounds.max.z);
			Vector3 botL = new Vector3 (meshRender.bounds.min.x - squareBoundAreaOffset, meshRender.bounds.min.y - 
			squareBoundAreaOffset, meshRender.bounds.min.z);
			Vector3 botR = new Vector3 (meshRender.bounds.min.x + meshRender.bounds.size.x + squareBoundAreaOffset, 
			meshRender.bounds.min.y - squareBoundAreaOffset, meshRender.bounds.min.z);
			Vector3 midB = new Vector3 (meshRender.bounds.center.x, meshRender.bounds.min.y - 
			squareBoundAreaOffset, meshRender.bounds.min.z);
			Vector3 midL = new Vector3 (meshRender.bounds.min.x - squareBoundAreaOffset, 
			meshRender.bounds.center.y, meshRender.bounds.center.z);
			Vector3 midR = new Vector3 (meshRender.bounds.max.x + squareBoundAreaOffset, 
			meshRender.bounds.center.y, meshRender.bounds.center.z);
			Vector3 midT = new Vector3 (meshRender.bounds.center.x, meshRender.bounds.max.y + 
			squareBoundAreaOffset, meshRender.bounds.center.z);
	 
			Gizmos.DrawSphere(topR,pointSize);
			Gizmos.DrawSphere(topL,pointSize);
			Gizmos.DrawSphere(botL,pointSize);
			Gizmos.DrawSphere(botR,pointSize);
			Gizmos.DrawSphere(midB,pointSize);
			Gizmos.DrawSphere(midL,pointSize);
			Gizmos.DrawSphere(midR,pointSize);
			Gizmos.DrawSphere(midT,pointSize);
			
			break;
			
			case BoundType.Circle:
			Gizmos.color = Color.blue;
			Vector3 center = meshRender.bounds.center;
			float ratio;
			float angle;
			float x;
			float y;
			// The preview always uses eight evenly spaced points, whatever sphereSides is.
			float n = 8;
			Vector3[] vecArray = new Vector3[(int)n];
			for (int i = 0; i < n; i++)
			{	
				ratio = (float)i / n;
				angle = ratio * (Mathf.PI * 2.0f);
				x = Mathf.Cos (angle);
				y = Mathf.Sin (angle);
				x = center.x + x * (meshRender.bounds.extents.x * circleBoundRadiusFactor);
				y = center.y + y * (meshRender.bounds.extents.y * circleBoundRadiusFactor);
				
				vecArray[i] = new Vector3(x, y, meshRender.bounds.center.z);
				Gizmos.DrawSphere(vecArray[i], pointSize);
			}
			
			break;
		}
		
		// Contacts exist only during play; they are drawn larger from the runtime probe array,
		// which this.vecArray names rather than the preview array above.
		if(!Application.isPlaying) return;
		
		for(int i = 0; i < contactBoundPoints.Length; i++)
		{
			if(contactBoundPoints[i])
			{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(this.vecArray[i], pointSize + 2);
			}
		}
	}
}
