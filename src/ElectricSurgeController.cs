/*
 * Plays a one-shot electric surge. Emit resets and activates the surge plane, both shockwaves, the
 * optional cone and every child emitter. Update then animates them from two clocks: counter, the
 * seconds since Emit, and progress, which drives the plane's shader. Each piece deactivates itself
 * when its alpha fades out. Cancel stops emission and hands the emitters to EffectBank.WaitForEnd
 * so live particles can finish, while StopImmediately clears them at once. AttachTo records the
 * current parent, and the next Emit restores it.
 */
using UnityEngine;

public class ElectricSurgeController : CustomEffect
{
	public bool emit = false;
	public GameObject surgePlane;
	public GameObject shockwave;
	public GameObject shockwave2;
	public GameObject shockwaveCone;
	public GameObject sparks;
	public GameObject dust;
	public GameObject explode;
	public GameObject explode02;
	public GameObject coneParticles;
	public float shockwaveStartSize;
	
	/// <summary>
	/// Every ParticleEmitter under this object, collected once in Awake. Emit reactivates them, and
	/// Cancel or the end of the surge hands them to EffectBank.
	/// </summary>
	private ParticleEmitter[] Emitters;
	
	/// <summary>
	/// Fed to the surge plane's "_Progress". At increasePerSecond 4 it reaches 2 after 0.5 s, which
	/// ends the surge.
	/// </summary>
	private float progress = 0f;
	public float increasePerSecond = 4f;
	
	/// <summary>
	/// Advances every frame but is reset to 0 by Emit, so the shockwave phases are timed from the
	/// last Emit.
	/// </summary>
	private float counter = 0f;
	
	/// <summary>
	/// Set only by AttachTo and never cleared, so every later Emit reparents back to it.
	/// </summary>
	private Transform defaultParent;
	
	private Color fadeWave;
	private Color fadeWave2;
	private float shockAlpha = 1f;
	
	/// <summary>
	/// Makes the dust and explode bursts fire once per Emit rather than every frame.
	/// </summary>
	private bool sparksEmitted = false;
	
	
	public Transform getTransform
	{
		get {return transform;}
	}
	
	void Awake()
	{
		shockwave.active = false;
		shockwave2.active = false;
		surgePlane.active = false;
		if(null != shockwaveCone)
		{
			shockwaveCone.active = false;
		}
		// Materials without "_Color" fall back to opaque white, and the fade alpha is then
		// computed but not applied.
		if(shockwave.renderer.material.HasProperty("_Color"))
			fadeWave = shockwave.renderer.material.GetColor("_Color");
		else
			fadeWave = new Color(1f, 1f, 1f, 1f);
		if(null != shockwaveCone && shockwaveCone.renderer.material.HasProperty("_Color"))
			fadeWave2 = shockwaveCone.renderer.material.GetColor("_Color");
		else
			fadeWave2 = new Color(1f, 1f, 1f, 1f);

		Emitters = GetComponentsInChildren<ParticleEmitter>();
		
		foreach (ParticleEmitter e in Emitters)
		{
			e.gameObject.active = false;
		}
	}
	
	void Update()
	{
		counter += Time.deltaTime;
		
		if(emit)
		{
			if(!sparksEmitted)
			{
				dust.particleEmitter.Emit();
				explode.particleEmitter.Emit();
				explode02.particleEmitter.Emit();
				sparksEmitted = true;
			}
			
			// The value is set before the increment, so the shader lags one frame behind progress.
			surgePlane.renderer.material.SetFloat("_Progress", progress);
			progress += increasePerSecond * Time.deltaTime;
			if(progress >= 2f)
			{
				progress = 0f;
				surgePlane.renderer.material.SetFloat("_Progress", 0f);
				surgePlane.active = false;
				emit = false;
				
				if(EffectBank.InstanceExists)
					StartCoroutine(EffectBank.Instance.WaitForEnd(Emitters));
			}
		}
		// Phases: before 0.1 s alpha is 0.02 and there is no growth. From 0.1 to 0.4 s alpha is
		// 0.8 and the scale grows by 4 each frame. After 0.4 s alpha is multiplied by 0.8 each
		// frame, reaching 0.01 after about 20 frames.
		if(shockwave.renderer.enabled)
		{
			if(counter > 0.1){
				shockwave.transform.localScale +=  4f * Vector3.one;
			}
			if(counter < 0.1){
				fadeWave.a = 0.02f;
			}else if(counter < 0.4f){
				fadeWave.a = 0.8f;	
			}else{
				fadeWave.a *= 0.8f;	
			}
			if(shockwave.renderer.material.HasProperty("_Color"))
				shockwave.renderer.material.color = fadeWave;
				
			// The alpha is reset to 1 here so that the next Emit starts opaque. Turning off sparks
			// ends their continuous emission.
			if(fadeWave.a <= 0.01f)
			{
				fadeWave.a = 1.0f;
				shockwave.active = false;
				sparks.particleEmitter.emit = false;
			}
		}
		// The cone is optional. It grows from the first frame, holds alpha 1 from 0.01 to 0.4 s,
		// then multiplies alpha by 0.75 each frame and spins 2 degrees about its local y each
		// frame.
		if(null != shockwaveCone)
		{
			if(shockwaveCone.renderer.enabled)
			{
				if(counter > 0f){
					shockwaveCone.transform.localScale +=  new Vector3(0.3f, 0.5f, 0.3f);
				}
				if(counter < 0.01f){
					fadeWave2.a = 0.02f;
				}else if(counter < 0.4f){
					fadeWave2.a = 1.0f;	
				}else{
					fadeWave2.a *= 0.75f;	
				}
				
				Vector3 conerot = shockwaveCone.transform.localRotation.eulerAngles;
				conerot.y += 2.0f;
				shockwaveCone.transform.localRotation = Quaternion.Euler(conerot);
				
				if(shockwaveCone.renderer.material.HasProperty("_Color"))
					shockwaveCone.renderer.material.color = fadeWave2;
					
				if(fadeWave2.a <= 0.01f)
				{
					shockwaveCone.active = false;
				}
			}
		}
		
		// The second shockwave fades through the shader's "_Alpha" float instead of "_Color", with
		// a 0.15 s delay and growth of 3.5 per frame.
		if(shockwave2.renderer.enabled)
		{
			if(counter > 0.15f){
				shockwave2.transform.localScale +=  3.5f * Vector3.one;
			}
			if(counter < 0.15f){
				shockAlpha = 0.02f;
			}else if(counter < 0.4f){
				shockAlpha = 0.8f;	
			}else{
				shockAlpha *= 0.8f;	
			}
			if(shockwave2.renderer.material.HasProperty("_Alpha"))
				shockwave2.renderer.material.SetFloat("_Alpha", shockAlpha);
				
			if(shockAlpha <= 0.01f)
			{
				shockwave2.active = false;
			}
		}
	}
	
	public override void Emit()
	{
		if(defaultParent != null)
			transform.parent = defaultParent;
		emit = true;
		sparksEmitted = false;
		foreach (ParticleEmitter e in Emitters)
		{
			e.gameObject.active = true;
		}
		
		sparks.particleEmitter.emit = true;
		progress = 0f;
		// A random yaw is built from the shockwave's rotation but applied only to the surge plane.
		Vector3 newRot = shockwave.transform.localRotation.eulerAngles;
		newRot.y = Random.Range(0, 360);
		surgePlane.active = true;
		shockwave.active = true;
		shockwave2.active = true;
		if(null != shockwaveCone){
			shockwaveCone.active = true;
			shockwaveCone.transform.localScale = Vector3.one * shockwaveStartSize;
			}
		surgePlane.transform.localRotation = Quaternion.Euler(newRot);
		shockwave.transform.localScale = Vector3.one * shockwaveStartSize;
		shockwave2.transform.localScale = Vector3.one * shockwaveStartSize;
		shockAlpha = 1f;
		// This writes full alpha straight to the material so the restart does not show the
		// previous fade's value.
		shockwave2.renderer.material.SetFloat("_Alpha", 1f);
		counter = 0f;
		if(null != coneParticles)
		{
			coneParticles.particleEmitter.Emit();
		}
	}
	/// <summary>
	/// Lets particles already emitted live out through EffectBank.WaitForEnd. StopImmediately
	/// removes them instead.
	/// </summary>
	public override void Cancel()
	{
		emit = false;
		sparks.particleEmitter.emit = false;
		fadeWave.a = 1f;
		shockwave.active = false;
		shockwave2.active = false;
		surgePlane.active = false;
		if(null != shockwaveCone)
		{
			shockwaveCone.active = false;
		}

		if(EffectBank.InstanceExists)
			StartCoroutine(EffectBank.Instance.WaitForEnd(Emitters));
	}
	
	/// <summary>
	/// Clears live particles on the spot and involves no EffectBank coroutine.
	/// </summary>
	public override void StopImmediately()
	{
		emit = false;
		sparks.particleEmitter.emit = false;
		fadeWave.a = 1f;
		shockwave.active = false;
		shockwave2.active = false;
		surgePlane.active = false;
		if(null != shockwaveCone)
		{
			shockwaveCone.active = false;
		}
		
		foreach (ParticleEmitter e in Emitters)
		{
			e.emit = false;
			e.ClearParticles();
		}
	}
	
	/// <summary>
	/// Calling this twice before an Emit overwrites the remembered parent with the first new
	/// parent.
	/// </summary>
	public override void AttachTo(Transform newParent)
	{
		defaultParent = transform.parent;
		transform.parent = newParent;
	}
	
	public override void SetLayer(int layer)
	{
		if (null != surgePlane) surgePlane.layer = layer;
		if (null != shockwave) shockwave.layer = layer;
		if (null != shockwave2) shockwave2.layer = layer;
		if (null != shockwaveCone) shockwaveCone.layer = layer;
		if (null != sparks) sparks.layer = layer;
		if (null != dust) dust.layer = layer;
		if (null != explode) explode.layer = layer;
		if (null != explode02) explode02.layer = layer;
		if (null != coneParticles) coneParticles.layer = layer;
		foreach (ParticleEmitter e in Emitters)
		{
			if (null != e)
				e.gameObject.layer = layer;
		}
	}
}
