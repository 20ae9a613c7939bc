/*
 * Drives rain effects from a single storm intensity value each frame. Update sends that value to
 * the refraction post effect and both ambient loops, sets the particle root's active state, then
 * updates the three particle groups and the camera-following placement. The particle groups and
 * placement run only while the root is on; UpdateParticlesLife turns it off at intensity 0 and
 * back on at any other value. Disable pushes intensity 0 through every part and switches
 * refraction off.
 */
using UnityEngine;
using JsonFx.Json;
using System;

[Serializable]
public class StormRain
{
	[Serializable]
	public class RainParticle
	{
		public ParticleEmitter[] emitters;
		public float minIntensity = 0f;

		public void Update(float stormIntensity)
		{
			if (emitters == null)
				return;
			for (int i = 0; i < emitters.Length; i++)
			{
				ParticleEmitter emitter = emitters[i];
				if (emitter == null)
					continue;

				// Emitters stop at zero intensity or below the group's threshold. Otherwise
				// maxEmission is minEmission scaled by intensity; for example, minEmission 20 at
				// intensity 0.5 gives 10.
				if (stormIntensity <= 0 || stormIntensity < minIntensity)
				{
					emitter.emit = false;
				}
				else
				{
					emitter.emit = true;
					emitter.maxEmission = emitter.minEmission * stormIntensity;
				}
			}

		}

	}

	[Serializable]
	public class RainCameraFollow
	{
		public float rainHeight;
		public Vector3 rainEmitterOffset = new Vector3(-1, 0, 0);
		public float distanceFromCamera = 5;
		
		public void Update(Transform rainParticles)
		{
			Camera cam = Camera.main;
			if (cam != null)
			{
				// Integer division centres the ray on the screen. The emitter is placed
				// distanceFromCamera along that ray, then pinned to rainHeight and shifted by the
				// offset, so the rain stays ahead of the camera at a fixed height.
				Vector3 screenCenter = new Vector3(Screen.width/2, Screen.height/2, 0);
				Ray ray = cam.ScreenPointToRay(screenCenter);
				
				Vector3 emitPosition = ray.GetPoint(distanceFromCamera);
				emitPosition.y = rainHeight;
				emitPosition += rainEmitterOffset;
				rainParticles.position = emitPosition;
			}
		}
	}
	[Serializable]
	public class RainRefraction
	{
		public float stormIntensityMin = 0.25f;

		public Vector2 refractionSpeedMin = new Vector2(0.0f, 2.0f);
		public float refractionTilingMin = 0.75f;

		public void Disable()
		{
			if(SyberioPostFXManager.InstanceExists)
			{
				SyberioPostFXManager.Instance.EnablePostFxEffect( SyberioPostFXManager.PostFxEffect.Refraction, false, true );
			}
		}
		
		public void Update(float stormIntensity)
		{
			if(SyberioPostFXManager.InstanceExists)
			{
				SyberioPostFXManager postFx = SyberioPostFXManager.Instance;
				
				// The refraction weight comes from LerpMinMax, with intensity taken between
				// stormIntensityMin and 1 and mapped onto 0 to 1. The effect is enabled only while
				// that weight is positive.
				float refractionAmount = SyberioUtils.LerpMinMax( stormIntensity, stormIntensityMin, 1.0f, 0.0f, 1.0f );
				bool preEnabled = refractionAmount > 0;
				postFx.EnablePostFxEffect( SyberioPostFXManager.PostFxEffect.Refraction, preEnabled, true );
				
				if( preEnabled == true )
				{
					Vector4 refractionStrength = SyberioPostFXManager.Instance.RefractionStrengthBase * refractionAmount;
					postFx.PostFXMat.SetVector("_RefractionStrength", refractionStrength);
					
					// At weight 0, speed and tiling use this class's minimums; at weight 1 they
					// reach the manager's base values. Strength simply scales the base strength.
					Vector4 refractionSpeed = Vector4.Lerp( new Vector4( refractionSpeedMin.x, refractionSpeedMin.y ), SyberioPostFXManager.Instance.RefractionSpeedBase, refractionAmount );
					postFx.PostFXMat.SetVector("_RefractionSpeed", refractionSpeed);
					
					float refractionTiling = Mathf.Lerp( refractionTilingMin, SyberioPostFXManager.Instance.RefractionTilingBase, refractionAmount );
					postFx.PostFXMat.SetFloat( "_RefractionTiling", refractionTiling );
				}
			}
		}
	}

	[Serializable]
	public class RainAmbientAudio
	{
		public float minVolume = 0.05f;
		public string soundSet;
		public float minStormIntensity = 0.0f;
		
		/// <summary>
		/// curVolume starts at 0, so the first nonzero volume starts playback.
		/// </summary>
		private float curVolume;
		private SyberioAudioSource source;

		public void Update(float stormIntensity)
		{
			if (string.IsNullOrEmpty(soundSet))
				return;
			float volume;
			// Below the threshold the volume is 0. Above it, LerpMinMax takes intensity between
			// minStormIntensity and 1 and maps it onto minVolume to 1.
			if (stormIntensity <= 0 || stormIntensity < minStormIntensity)
			{
				volume = 0;
			}
			else
			{
				volume = SyberioUtils.LerpMinMax(stormIntensity, minStormIntensity, 1f, minVolume, 1f);
			}
			// Only a change of volume acts. Rising from 0 starts a looping sound, dropping to 0
			// fades it and drops the source, and any other change just pushes the new volume to
			// the live source.
			if (curVolume != volume)
			{
				if (curVolume == 0)
				{
					SoundBank.Play(soundSet,Vector3.zero,out source);
					
					if (source != null)
						source.audio.loop = true;
				}
				else if (volume == 0 && source != null)
				{
					source.FadeOutAndStop(0);
					source.audio.loop = false;
					source = null;
				}
				curVolume = volume;
				if (source != null)
					source.Volume = curVolume;
			}
		}

	}

	public Transform particles;

	public RainCameraFollow cameraFollow = new RainCameraFollow();

	public RainRefraction refraction = new RainRefraction();

	public RainParticle drops = new RainParticle();
	public RainParticle splashes = new RainParticle();
	public RainParticle mist = new RainParticle();

	public RainAmbientAudio rainAmbient = new RainAmbientAudio();
	public RainAmbientAudio windAmbient = new RainAmbientAudio();

	/// <summary>
	/// Tracks whether the particle root is active. It starts true, so the first zero intensity
	/// deactivates the root once.
	/// </summary>
	private bool on = true;

	public void Disable()
	{
		UpdateParticlesLife(0);
		drops.Update(0);
		splashes.Update(0);
		mist.Update(0);
		UpdateAmbientAudio(0);
		refraction.Disable();
	}

	public void Update(float stormIntensity)
	{
		refraction.Update(stormIntensity);
		UpdateAmbientAudio(stormIntensity);

		// Runs before the on check, so a rising intensity reactivates the root in the same call
		// that updates the emitters.
		UpdateParticlesLife(stormIntensity);
		if (on)
		{
			drops.Update(stormIntensity);
			splashes.Update(stormIntensity);
			mist.Update(stormIntensity);
			if (particles != null)
			{
				cameraFollow.Update(particles);
			}
		}
	}

	public void UpdateParticlesLife(float stormIntensity)
	{
		if (particles != null)
		{
			// SetActiveRecursively is called only when the state changes, not every frame.
			if (stormIntensity == 0)
			{
				if (on)
				{
					particles.gameObject.SetActiveRecursively(false);
					on = false;
				}
			}
			else if (!on)
			{
				particles.gameObject.SetActiveRecursively(true);
				on = true;
			}
		}
	}

	public void UpdateAmbientAudio(float stormIntensity)
	{
		rainAmbient.Update(stormIntensity);
		windAmbient.Update(stormIntensity);
	}
}
