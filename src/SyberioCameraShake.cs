/*
 * Rotational shake on the object this component sits on. ShakeCamera swaps this object's position
 * with the current camera's, picks a random unit axis and starts a timer. Each Update then adds a
 * sine wobble along that axis to the saved local rotation, damped exponentially, and restores the
 * rotation when the time runs out.
 */
using UnityEngine;

public class SyberioCameraShake : MonoBehaviour
{
	private bool isHit = false;
	private float timeLeft;
	private float startTime;
	
	//strength of hit
	private float hitMagnitude = 5;
	
	//number of cycles of sine curve
	private int wobbleCycles = 5;
    public Vector3 startRotation = Vector3.zero;
	
	//the time taken to shake
	private float hitTime = 1;
	
	private float hitDampener;
	private Vector3 randomizer = Vector3.zero;
	
	public bool IsHit
	{
		set{ isHit = value; }
		get{ return isHit; }
	}
	public float HitMagnitude
	{
		set{ hitMagnitude = value; }
		get{ return hitMagnitude; }
	}
	public int WobbleCycles
	{
		set{ wobbleCycles = value; }
		get{ return wobbleCycles; }
	}
	
	void Update() {
		if(isHit)
		{
			Vector3 wobble = Vector3.zero;
			// The angle is axis × damping × sin(2π·cycles·timeLeft/hitTime), so 5 cycles give 5
			// full sine periods over the shake. The values used come from the previous frame.
			wobble = randomizer * hitDampener * Mathf.Sin (2 * wobbleCycles * Mathf.PI * timeLeft / hitTime);
			transform.localEulerAngles = startRotation + wobble;
			timeLeft = hitTime - (Time.timeSinceLevelLoad - startTime); 
			// For example, magnitude 5 after 0.5 s gives 5·e^-2.5 ≈ 0.41 degrees.
			hitDampener = hitMagnitude * Mathf.Exp (-5 * (hitTime - timeLeft));
			
			if( timeLeft <= 0 )
			{
				transform.localEulerAngles = startRotation;
				timeLeft = 0;
				isHit = false;
			}
		}
	}
	
	public void ShakeCamera(float HitMagnitude, float HitTime, int WobblesNumber)
	{
        Camera cameraWithEffect = SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentCamera;
        if (cameraWithEffect == null)
            return;

		timeLeft = hitTime;
		startTime = Time.timeSinceLevelLoad;
		randomizer = Random.insideUnitSphere;
		randomizer.Normalize();
		
		// The two positions are swapped: this object goes to the camera's place and the camera
		// takes this object's old place.
		Vector3 dif = transform.position - cameraWithEffect.transform.position;
		transform.position = cameraWithEffect.transform.position;
		cameraWithEffect.transform.position += dif;
		
		// While a shake is running, the base rotation is kept, so overlapping shakes still return
		// to the original and not to a wobbled angle.
		if (!isHit)
			startRotation = transform.localEulerAngles;
		hitTime = HitTime;
		hitMagnitude = HitMagnitude;
		wobbleCycles = WobblesNumber;
		isHit = true;
	}
}
