using UnityEngine;
using System.Collections;

public class SpecialEffect : CustomEffect 
{
	/// <summary>
	/// Store to perform special effects on
	/// </summary>
	[System.Serializable]
	public abstract class SpecialEffectComponent
	{
		/// <summary>
		/// Which object to perform the effect on
		/// </summary>
		public Transform objectTransform;
		/// <summary>
		/// When this component should have the effect performed on it
		/// </summary>
		public float StartDelay;
		/// <summary>
		/// The next calculated alpha. Negative if waiting for effect
		/// </summary>
		public float NextAlpha { get; set; }
		/// <summary>
		/// The actual alpha. (Can change on perform-frame, but is the value before anything from the next Alpha)
		/// </summary>
		public virtual float ActualAlpha {
			get { return _ActualAlpha;}
			set { _ActualAlpha = value; }
		}
		/// <summary>
		/// Whether during the next update this will increase or decrease the alpha
		/// </summary>
		public float FadeDirection { get; set; }
		/// <summary>
		/// Speed at which to fade out the effect
		/// </summary>
		public float FadeOutSpeed = 1f;
		/// <summary>
		/// Speed at which to fade in the effect
		/// </summary>
		public float FadeInSpeed = 1f;
		/// <summary>
		/// How long to stay on after fading out is complete. -1 if don't do anything
		/// </summary>
		public float EndDelay = -1f;
		/// <summary>
		/// Whether to detach from parent(the SpecialEffect) when completed
		/// </summary>
		public bool detachWhenDone = true;
		/// <summary>
		/// Maximum alpha of the component before fading out
		/// </summary>
		public float MaxAlpha = 1f;

		/// <summary>
		/// The delay applied before performing effect
		/// </summary>
		public float Delay { get; set; }

		/// <summary>
		/// The angle of rotation
		/// </summary>
		public float AngleRotation { get; set; }

		/// <summary>
		/// Amount of rotation to randomize at start
		/// </summary>
		public float RandomRotation;

		private float _ActualAlpha;

		/// <summary>
		/// ParentTransform of the object. null if do nothing
		/// </summary>
		public Transform StartParent { get; set; }
		/// <summary>
		/// Local Position of the object at start.
		/// </summary>
		public Vector3 StartLocalPos { get; set; }
		/// <summary>
		/// Local Rotation at start.
		/// </summary>
		public Quaternion StartLocalRot { get; set; }
		/// <summary>
		/// Local scale at start.
		/// </summary>
		public Vector3 StartScale { get; set; }

		/// <summary>
		/// Called when the current component needs to start the effect
		/// </summary>
		public virtual void OnStart() {
			if(null != objectTransform) objectTransform.gameObject.active = true;
		}
		/// <summary>
		/// Called every frame while the effect is running. 
		/// </summary>
		public virtual void OnUpdate() {
		}
		/// <summary>
		/// Called when the effect is done
		/// </summary>
		public virtual void OnEnd() {
			if(null != objectTransform) {
				objectTransform.gameObject.active = false;
				if (detachWhenDone) objectTransform.parent = null;
			}
		}
	}

	/// <summary>
	/// Component of special effect pertaining to meshes
	/// </summary>
	[System.Serializable]
	public class EffectMesh : SpecialEffectComponent
	{
		public enum BillboardMode {
			None,
			MainCamera,
			UICamera,
		}

		/// <summary>
		/// Mesh containing materials to render.
		/// </summary>
		public GameObject mesh { get; set; }
		/// <summary>
		/// Material of which to perform effects on
		/// </summary>
		public Material[] effectMaterials{ get; set; }

		public bool ChangeMatColor = false;
		
		public override float ActualAlpha {
			get { return base.ActualAlpha; }
			set {
				// Loop over materials that may contain alpha
				foreach(Material m in effectMaterials) {
					// With ChangeMatColor the shader must expose a main color; otherwise it must
					// have an _Alpha float.
					if (ChangeMatColor) {
						Color mColor = m.color;
						mColor.a = value;
						m.color = mColor;
					}
					else {
						// Set the alpha
						m.SetFloat("_Alpha",value);
					}
				}
				// The base value is stored after the materials are set, so the getter always
				// returns the last alpha applied.
				base.ActualAlpha = value;
			}
		}

		/// <summary>
		/// The UVScrolling speed for the effect
		/// </summary>
		public Vector2 UVScroll = Vector2.zero;
		
		public Vector4[] StartUVs { get; set; }
		public Vector4[] CurrentScroll { get; set; }
		
		public override void OnStart ()
		{
			base.OnStart ();
			// Loop over the effect materials
			for(int i=0; i < effectMaterials.Length; i++) {
				// If the material has the scroll property
				if(effectMaterials[i].HasProperty("_Scroll")) {
					// Set the material's scroll to the startup value.
					effectMaterials[i].SetVector("_Scroll",StartUVs[i]);
					// StartUVs and CurrentScroll line up with effectMaterials by index; slots for
					// materials without _Scroll stay at zero.
					CurrentScroll[i] = StartUVs[i];
				}
			}

			if(Billboard != BillboardMode.None) {
				if(Billboard == BillboardMode.UICamera && SyberioGame.Instance.UICamera != null) {
					faceCamera = SyberioGame.Instance.UICamera;
				}
				else if(Billboard == BillboardMode.MainCamera && SyberioGame.Instance.CurrentCamera != null) {
					faceCamera = SyberioGame.Instance.CurrentCamera;
				}
			}
		}

		public override void OnUpdate ()
		{
			if(Billboard != BillboardMode.None && faceCamera != null) {
				// ParentToBillboard lets a parent transform turn toward the camera, so child
				// offsets turn with it.
				Transform billboardEffect = (ParentToBillboard != null) ? ParentToBillboard : mesh.transform;
				billboardEffect.forward = faceCamera.transform.forward;
				// AngleRotation is drawn once per Emit from plus or minus RandomRotation; with
				// RandomRotation 30 it falls between -30 and 30 degrees about the facing axis.
				billboardEffect.RotateAroundLocal(Vector3.forward,AngleRotation);
			}
		}

		public BillboardMode Billboard;
		public Transform ParentToBillboard;
		private Camera faceCamera;
	}

	/// <summary>
	/// Component of Effect pertaining to lights
	/// </summary>
	[System.Serializable]
	public class EffectLight : SpecialEffectComponent
	{
		/// <summary>
		/// Light to fade on and off
		/// </summary>
		public Light lightProbe { get; set; }

		/// <summary>
		/// Perform fade on actualAlhpa, then the change alpha order
		/// </summary>
		public override float ActualAlpha {
			get { return base.ActualAlpha; }
			set {
				// If lightProbe is not null, set intensity to alpha.
				if(null != lightProbe) lightProbe.intensity = value;
				base.ActualAlpha = value;
			}
		}
	}

	/// <summary>
	/// Component Holder for an Animation object that can be played along with the effect.
	/// </summary>
	[System.Serializable]
	public class EffectAnimation
	{
		/// <summary>
		/// The animation to play
		/// </summary>
		public Animation Animation;
		/// <summary>
		/// Animation Wrap Mode of Animation
		/// </summary>
		public WrapMode AnimWrapMode;
	}

	/// <summary>
	/// All Components
	/// </summary>
	public SpecialEffect.EffectMesh[] Effects;
	/// <summary>
	/// All Light Components
	/// </summary>
	public SpecialEffect.EffectLight[] Lights;
	/// <summary>
	/// All Particle System Components
	/// </summary>
	public ParticleSystem[] ParticleSystems;
	/// <summary>
	/// All Animation Components
	/// </summary>
	public EffectAnimation[] AnimationsToPlay;
	/// <summary>
	/// Whether to end the particles once this effect has ended
	/// </summary>
	public bool AutoEndParticles;
	/// <summary>
	/// Whether to follow the transform, rather than parenting to it
	/// </summary>
	public bool FollowInsteadOfAttach;
	/// <summary>
	/// Whether a delay would not be in effect.
	/// </summary>
	private bool EffectActive = false;
	/// <summary>
	/// Whether the Particle Systems are already emitting
	/// </summary>
	private bool ParticlesEmitting = false;
	/// <summary>
	/// All components for easy management on initially starting the effect
	/// </summary>
	private SpecialEffectComponent[] AllComponents;
	/// <summary>
	/// Holds default Parent of the special effect
	/// </summary>
	private Transform defaultParent;
	/// <summary>
	/// Another transform to follow instead of attaching
	/// </summary>
	private Transform followTransform;

	// Use this for initialization
	void Awake () {
		// Note all components to manage
		AllComponents = new SpecialEffectComponent[Effects.Length + Lights.Length];
		// Effects fill the first slots and Lights the rest, so AllComponents keeps meshes before
		// lights; both arrays must be non-null and no entry may be null.
		for (int i = 0; i < AllComponents.Length; i++) {
			if(i < Effects.Length) {
				AllComponents[i] = Effects[i];
			}else{
				AllComponents[i] = Lights[i-Effects.Length];
			}
		}
		// Loop over components to set default values
		foreach(SpecialEffectComponent effect in AllComponents) {
			// Start transform values are recorded here so that Reattach can put the object back
			// after it has been detached mid-effect.
			effect.StartParent = effect.objectTransform.parent;
			effect.StartLocalPos = effect.objectTransform.localPosition;
			effect.StartLocalRot = effect.objectTransform.localRotation;
			effect.StartScale = effect.objectTransform.localScale;
			// Set SpecialEffectMesh defaults
			EffectMesh effectMesh = effect as EffectMesh;
			if(effectMesh != null) {
				// Find mesh and renderer of the component. 
				effectMesh.mesh = effectMesh.objectTransform.gameObject;
				// This falls back to a child renderer when the object has none of its own; if
				// neither exists, meshRenderer is null and the next line throws.
				Renderer meshRenderer = effectMesh.mesh.renderer ? effectMesh.mesh.renderer : effectMesh.mesh.GetComponentInChildren<Renderer>();
				// Renderer.materials returns per-renderer instances, so changing alpha or scroll
				// here affects only this effect's copy.
				effectMesh.effectMaterials = meshRenderer.materials;
				effectMesh.StartUVs = new Vector4[effectMesh.effectMaterials.Length];
				effectMesh.CurrentScroll = new Vector4[effectMesh.effectMaterials.Length];
				for(int i=0; i < effectMesh.effectMaterials.Length; i++) {
					// If the material has the scroll property
					if(effectMesh.effectMaterials[i].HasProperty("_Scroll")) {
						// Set the material's scroll to the startup value.
						effectMesh.StartUVs[i] = effectMesh.effectMaterials[i].GetVector("_Scroll");
						effectMesh.CurrentScroll[i] = effectMesh.StartUVs[i];
					}
				}
			}
			// Set SpecialEffectLight defaults
			EffectLight effectLight = effect as EffectLight;
			if(effectLight != null) {
				// find light
				effectLight.lightProbe = effectLight.objectTransform.light;
			}
			
			// shut off effect
			effect.objectTransform.gameObject.active = false;
		}

		foreach(ParticleSystem particleEffect in ParticleSystems) {
			// Shut off particle system
			particleEffect.gameObject.active = false;
		}

		foreach(EffectAnimation anim in AnimationsToPlay) {
			// Shut off animation
			anim.Animation.gameObject.SetActiveRecursively(false);
		}
	}

	// Update is called once per frame
	void Update () {
		// If following, update position
		if(followTransform != null) {
			// Following copies only the position, so the effect keeps its own rotation and scale.
			transform.position = followTransform.position;
		}
		// If not completely turned off(in which case nothing need be done);
		if(EffectActive) {
			// reset active as (nothing may be processing)
			EffectActive = false;
			// Loop over the components of this effect
			foreach(SpecialEffectComponent effect in AllComponents) {
				// See if it is mesh for below
				EffectMesh effectMesh = effect as EffectMesh;
				// If the effect's delay is active
				if(effect.Delay > 0) {
					// Subtract time, clamping to 0
					effect.Delay = Mathf.Max(0,effect.Delay - Time.deltaTime);
					// Is active
					EffectActive = true;
					// If the delay is completed
					if(effect.Delay <= 0) {
						// Set the alpha to next alpha.
						if(effectMesh != null) {
							foreach(Material m in effectMesh.effectMaterials) {
								m.SetFloat("_Alpha",effect.NextAlpha);
							}
						}
						// If this deactivates the component
						if(effect.NextAlpha <= 0f && effect.FadeDirection == 0f) {
							// run its code for inactive
							effect.OnEnd();
						}
						// otherwise, if activating
						else if(effect.NextAlpha >= 0f && effect.FadeDirection == 0f) {
							// Run activation code
							effect.OnStart();
							// Run for starting
							OnEffectStartEnd(effect,false);
						}
					}

				}
				// If there was no delay or the delay has run out
				if (effect.Delay == 0) {
					// If the next alpha and fade direction suggest we need to run code here
					// ex.Fade Direction > 0 (Alpha fading in) && nextalpha < max, OR ...
					// Fade Direction < 0 (Alpha Fading out) && nextalpha > min
					if(
						(
							effect.FadeDirection > 0 && 
							effect.NextAlpha < (effect.MaxAlpha - 0.00001f)
						) || (
							effect.FadeDirection < 0 && 
							effect.NextAlpha > 0f
							)
						) {
						// If this is fading in, and it is going to start the effect for the first time
						if(effect.FadeDirection > 0 && effect.NextAlpha == 0f && effect.objectTransform.gameObject.active == false) {
							// run start effect code
							effect.OnStart();
						}
						// Otherwise, If this compoent should detach from the Special effect once completed, and detaches from special effect
						else if(effect.detachWhenDone && effect.FadeDirection < 0 && effect.NextAlpha > 0f && transform.parent != null) {
							// detach from parent 
							effect.objectTransform.parent = null;
						}
						// Set to next alpha. Clamp to within min and max for safety
						effect.NextAlpha = Mathf.Clamp(effect.NextAlpha + effect.FadeDirection*Time.deltaTime,0f,effect.MaxAlpha);
						// Also set actual alpha
						effect.ActualAlpha = effect.NextAlpha;

						// If the next code signaled for the component to close
						if(effect.NextAlpha <= 0)
						{
							// stop calculating next time
							effect.FadeDirection = 0f;
							// run code to shut this off
							effect.OnEnd();
							// attach back to parent
							Reattach(effect);
						}
						else {
							// Otherwise is active
							EffectActive = true;
							
							// if reached max alpha
							if(effect.NextAlpha >= (effect.MaxAlpha - 0.00001f)) {
								// Run end of startup code
								OnEffectStartEnd(effect,false);
							}
						}
					}
				}
				// if it is fading and visible
				if(effectMesh != null && effectMesh.ActualAlpha > 0 && effectMesh.UVScroll != Vector2.zero && effectMesh.mesh.active) {
					// Loop over the materials in the effect and update the UV if it has one
					for(int i=0; i < effectMesh.effectMaterials.Length; i++) {
						// CurrentScroll is sized from effectMaterials in Awake, so this check only
						// matters if the materials array is replaced later.
						if(i < effectMesh.CurrentScroll.Length) {
							Vector4 scroll = effectMesh.CurrentScroll[i];
							scroll.x += (effectMesh.UVScroll.x * Time.deltaTime);
							scroll.y += (effectMesh.UVScroll.y * Time.deltaTime);
							effectMesh.CurrentScroll[i] = scroll;
							effectMesh.effectMaterials[i].SetVector("_Scroll",scroll);
							
						}
					}
					EffectActive = true;
				}
				effect.OnUpdate();
			}
			foreach(EffectAnimation anim in AnimationsToPlay) {
				// if playing
				if(anim.Animation.isPlaying && anim.AnimWrapMode != WrapMode.Loop) {
					// set effect as active
					EffectActive = true;
					// stop loop
					break;
				}
			}
		}

		// If no more active delays/effects, not already emitting
		if(!EffectActive && AutoEndParticles && ParticlesEmitting) {
			foreach(ParticleSystem ps in ParticleSystems) {
				ps.Stop();
			}
			ParticlesEmitting = false;
			// Wait for the effect to flag complete
			Owner.StartCoroutine(WaitForEnd());
		}
	}

	/// <summary>
	/// Attaches the effect to object/sets to follow object
	/// </summary>
	/// <param name="newParent">
	/// Transform to attach/follow. <see cref="Transform"/>
	/// </param>
	public override void AttachTo (Transform newParent)
	{
		// if to follow, follow
		if(FollowInsteadOfAttach) {
			followTransform = newParent;
		}else {
			followTransform = null;
			defaultParent = transform.parent;
			transform.parent = newParent;
		}
	}

	/// <summary>
	/// Emit resets every component to alpha 0, or to MaxAlpha when FadeInSpeed is 0 or less, then
	/// starts fades, delays, particles and animations.
	/// </summary>
	public override void Emit ()
	{
		// If had parent originally, restore it
		if(defaultParent != null) transform.parent = defaultParent;
		// Set script as active
		this.enabled = true;
		this.gameObject.active = true;
		foreach(EffectAnimation anim in AnimationsToPlay ) {
			anim.Animation.gameObject.SetActiveRecursively(true);
		}

		// Set effect as active
		EffectActive = true;

		// Loop over components
		foreach(SpecialEffectComponent effect in AllComponents) {
			// reset component state
			effect.NextAlpha = 0f;
			effect.ActualAlpha = 0f;
			effect.Delay = 0f;
			effect.FadeDirection = 0f;
			// Random.Range with float bounds includes both ends; a RandomRotation of 0 gives no
			// rotation.
			effect.AngleRotation = Random.Range(-effect.RandomRotation,effect.RandomRotation);
			// If this component fades in
			if(effect.FadeInSpeed > 0) {
				// set fade in
				effect.FadeDirection = effect.FadeInSpeed;
				effect.NextAlpha = 0f;
			}else {
				// Otherwise, set as always on
				effect.FadeDirection = 0f;
				// A component with no fade-in shows at full alpha at once; with EndDelay of 0 or
				// more it moves straight into its end phase.
				effect.NextAlpha = effect.MaxAlpha;
				effect.ActualAlpha = effect.MaxAlpha;
				// Also start effect
				if(effect.StartDelay == 0) {
					OnEffectStartEnd(effect,false);
				}
			}
			// If this has a delay in starting
			if(effect.StartDelay > 0) {
				// disable for the meantime
				effect.objectTransform.gameObject.active = false;
				// set delay
				effect.Delay = effect.StartDelay;
			}else {
				// otherwise start the effect
				effect.OnStart();
			}
			// reattach
			Reattach(effect);
		}
		// Loop particle effects
		foreach(ParticleSystem particleEffect in ParticleSystems) {
			// Reset its state and play it
			particleEffect.gameObject.active = true;
			particleEffect.Play();
		}

		// Start animations
		if(AnimationsToPlay != null) {
			foreach(EffectAnimation anim in AnimationsToPlay)
			{
				// set wrap mode and play
				anim.Animation.wrapMode = anim.AnimWrapMode;
				anim.Animation.Play();
			}
		}
		// Is emitting
		ParticlesEmitting = true;
	}

	/// <summary>
	/// Cancel forces every component into fade-out whatever its EndDelay, then waits for the
	/// particles to die before cleaning up.
	/// </summary>
	public override void Cancel ()
	{
		// Set effect as active
		EffectActive = true;
		// Loop over components
		foreach(SpecialEffectComponent effect in AllComponents) {
			OnEffectStartEnd(effect,true);
		}
		// Loop over particle systems
		foreach(ParticleSystem particleEffect in ParticleSystems) {
			particleEffect.Stop();
		}
		// Wait for the effect to flag complete
		Owner.StartCoroutine(WaitForEnd());
		// Is no longer emitting
		ParticlesEmitting = false;
	}

	/// <summary>
	/// StopImmediately skips all fading and ends every component on the spot.
	/// </summary>
	public override void StopImmediately ()
	{
		EffectActive = false;

		foreach(SpecialEffectComponent effect in AllComponents) {
			effect.OnEnd();
			Reattach(effect);
		}
		foreach(ParticleSystem particleEffect in ParticleSystems) {
			particleEffect.Stop();
			// Clear(true) also removes particles from child systems, so nothing stays visible
			// after the stop.
			particleEffect.Clear(true);
		}

		foreach(EffectAnimation anim in AnimationsToPlay) {
			anim.Animation.Stop();
		}

		// Wait for the effect to flag complete
		if(Owner != null && Owner.gameObject.active) Owner.StartCoroutine(WaitForEnd());
		else if(defaultParent != null) transform.parent = defaultParent;

		// Is no longer emitting
		ParticlesEmitting = false;
	}

	public override void SetLayer (int layer)
	{
		foreach(EffectMesh effMesh in Effects) {
			if(effMesh != null && effMesh.mesh != null) {
				effMesh.mesh.layer = layer;
			}
		}
		foreach(EffectLight effLight in Lights) {
			if(effLight != null && effLight.lightProbe != null) {
				effLight.lightProbe.gameObject.layer = layer;
			}
		}
		foreach(ParticleSystem particle in ParticleSystems) {
			if(particle != null && particle.gameObject != null) {
				particle.gameObject.layer = layer;
				SyberioUtils.SetLayerRecursively(particle.gameObject,layer,true);
			}
		}
		foreach(EffectAnimation anim in AnimationsToPlay) {
			if(anim != null && anim.Animation != null && anim.Animation.gameObject != null) {
				SyberioUtils.SetLayerRecursively(anim.Animation.gameObject,layer,true);
			}
		}
	}

	/// <summary>
	/// With Force false this does nothing when EndDelay is negative, so those components stay at
	/// full alpha until a cancel.
	/// </summary>
	private void OnEffectStartEnd(SpecialEffectComponent component, bool Force) {
		// If the effect suggests deactivation(criteria for deactivation but no code ran)
		if(component.EndDelay >= 0 || Force == true) {
			// Set the activate alpha to the current alpha
			component.ActualAlpha = component.NextAlpha;
			// Remove any delay
			component.Delay = 0;
			// Set fading direction to out.
			component.FadeDirection = (-component.FadeOutSpeed);
			// if no fading, pretty much just set alpha immediately
			if(component.FadeDirection == 0) {
				// Set next alpha to 0
				component.NextAlpha = 0f;
			}
			// If there is a specific delay given
			if(component.EndDelay > 0 || component.EndDelay < 0) {
				// set the delay
				component.Delay = Mathf.Abs(component.EndDelay);
			}
			// If there is no delay and we are not fading
			else if(component.EndDelay == 0) {
				// If we are not fading
				if(component.FadeDirection == 0) {
					// run component deactivation code
					component.OnEnd();
					// reattach
					Reattach(component);
				}
				// if this component is to detach, and deactivation code did not already run(not fading)
				if(component.detachWhenDone && null != component.objectTransform) {
					// deattach from parent
					component.objectTransform.parent = null;

				}
			}
		}
	}
	
	/// <summary>
	/// Only components with a recorded start parent are restored; objects that began at the root
	/// stay wherever they were detached to.
	/// </summary>
	private void Reattach(SpecialEffectComponent component) {
		// If mesh not null, and has transform
		if(component != null && null != component.StartParent && null != component.objectTransform) {
			// Reset mesh to original
			component.objectTransform.parent = component.StartParent;
			component.objectTransform.localPosition = component.StartLocalPos;
			component.objectTransform.localRotation = component.StartLocalRot;
			component.objectTransform.localScale = component.StartScale;
		}
	}
	
	
	/// <summary>
	/// This polls every frame until every particle system has stopped and has no particles left,
	/// turning off each finished one, then restores components, animations and the parent.
	/// </summary>
	public IEnumerator WaitForEnd() {
		bool particlesRunning;
		do
		{
			particlesRunning = true;
			foreach(ParticleSystem partSys in ParticleSystems)
			{
				if (partSys.particleCount > 0 || partSys.isPlaying)
				{
					// The flag is inverted: false means some system is still running, which keeps
					// the loop going.
					particlesRunning = false;
				}
				else
				{
					partSys.gameObject.active = false;
				}

			}
			if (!particlesRunning)
			{
				// With an empty ParticleSystems array the loop ends at once and cleanup happens in
				// the same frame.
				yield return null;
			}
		} while (!particlesRunning); // wait until all particles are gone

		SpecialEffectComponent[] components = AllComponents;
		for (int i = 0; i < components.Length; i++)
		{
			SpecialEffectComponent comp = components[i];
			Reattach(comp);
		}

		EffectAnimation[] anims = AnimationsToPlay;
		for(int i=0; i < anims.Length; i++)
		{
			EffectAnimation anim = anims[i];
			anim.Animation.gameObject.SetActiveRecursively(false);
		}

		// Restore default parent
		if(defaultParent != null) transform.parent = defaultParent;
	}
}
