/*
 * Turns a held press on a GUI button into a shot. A user-input event supplies the aim direction
 * and shows the button and power bar, and holding the mouse on the button grows the power. On
 * release the power becomes a percentage, is clamped and is sent as ShootInfos to the object
 * tagged WeaponEnd, after which the controls hide again.
 */
using UnityEngine;

public struct ShootInfos
{
	public Vector2 direction;
	public float power;
	
	public ShootInfos(Vector2 direction, float power)
	{
		this.direction = direction;
		this.power = power;
	}
}


public class ShootButtonAction : MonoBehaviour
{	
	private const string W_END = "WeaponEnd";
	
	public GUITexture levelBar;
	public float maxWidth = 850f;
	public float minWidth;
	public float maxPower = 100f;
	public float minPower;
	public float stepIncrease = 10f;
	public string OnShootCallback = "Launch";
	
	private bool allowShoot = true;
	private Vector2 shootDirection;
	private float power;	
	private Transform weaponEndSpawn;
	
	void Start()
	{
		if(!guiTexture)	{
			Debug.LogError(name + " : No guiTexture found on component !");
		}
		weaponEndSpawn = GameObject.FindGameObjectWithTag(W_END).transform;
		// The handler is on a static event, so OnDestroy removes it; otherwise the event would
		// keep calling into a destroyed component.
		UserInputCollider.OnUserInputEvent += OnShootEnabled;
		
		// Disabling the component until an input event arrives also stops Update from running.
		ComponentState(false);		
	}

	void OnDestroy()
	{
		UserInputCollider.OnUserInputEvent -= OnShootEnabled;	
	}

	void Update()
	{
		// Each new aim sets allowShoot to false, so the shot fires only after the button has been
		// pressed and then released or left.
		if(Input.GetMouseButton(0) && guiTexture.HitTest(Input.mousePosition))
		{
			allowShoot = true;
			ProcessPowerBar();
		}
		else if(allowShoot){
			Shoot();
		}		
	}
	#region Core methods
	
	void OnShootEnabled(Vector2 vec2)
	{
		shootDirection = vec2;
		power = 0f;
		levelBar.pixelInset = SetPixelInsetWidth(0f, levelBar.pixelInset);
		
		allowShoot = false;
		ComponentState(true);
	}

	void ComponentState (bool state)
	{
		guiTexture.enabled = state;
		levelBar.enabled = state;
		enabled = state;
		
	}

	/// <summary>
	/// Power is measured in bar pixels. It grows by stepIncrease per second, is clamped to the
	/// width range and sets the bar width directly.
	/// </summary>
	void ProcessPowerBar ()
	{
		power += stepIncrease*Time.deltaTime;
		power = Mathf.Clamp(power, minWidth, maxWidth);
		
		levelBar.pixelInset = SetPixelInsetWidth(power, levelBar.pixelInset);	
	}

	void Shoot ()
	{
		float finalPower = GetPourcentBetweenMinMax(minWidth, maxWidth, power);
		finalPower = Mathf.Clamp(finalPower, minPower, maxPower);
		// create shoot entity
		ShootInfos shootInfos = new ShootInfos(shootDirection.normalized, finalPower);
		
		weaponEndSpawn.SendMessage(OnShootCallback, shootInfos);
		
		ComponentState(false);
	}

	#endregion
	
	#region Helper methods
	
	/// <summary>
	/// Equals (val - min) / (max - min) as a whole percentage rounded up. For example, min 0, max
	/// 850 and val 425 give 50.
	/// </summary>
	float GetPourcentBetweenMinMax (float min, float max, float val)
	{
		float pourcent = 1 - ((max - min) - (val - min)) / (max - min);
		return Mathf.Ceil(pourcent * 100);
	}
	
	Rect SetPixelInsetWidth (float w, Rect r)
	{
        r.width = w;
        return r;
    }
    #endregion
}
