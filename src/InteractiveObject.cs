/*
 * Abstract base for clickable scene objects, driven by the input events of a required UIButton3D.
 * A press asks the player controller to begin interacting and shows the Interacting state. A tap
 * after that press starts interacting and hands the object to PlayerController.InteractWith.
 * Interact marks the object used, fires an optional trigger and returns InteractAnimation.
 * Feedback is either per-state sprites shown and hidden, or glow meshes whose material color and
 * scroll speed follow the current state every frame. Update also enables or disables child buttons
 * and fades renderers when the scene enters or leaves navigation, and an optional map marker is
 * added at Start.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIButton3D))]
public abstract class InteractiveObject : MonoBehaviour, IInteractive 
{
	public enum InteractiveState
	{
		Normal,
		Interacting,
		Activated,
	}
	
	public string InteractAnimation = string.Empty;
	public bool InteractWithUseKey = true;
	public float nearActivateDistance = 4F;
	public float ForwardDistance = 0f;
	public bool MapMarkerEnabled = false;
	public GameObject MapIconPrefab = null;
	public BsMapMenu.MarkerLayers MapLayer = BsMapMenu.MarkerLayers.Items;
	/// <summary>
	/// Set by Interact. It decides whether a release or cancel falls back to Activated or to
	/// Normal.
	/// </summary>
	public bool InteractCalled = false;
	public bool FadeChildRenderers = false;
	public bool ShowInteractHint = false;
	public BsTrigger TriggerOnInteract;
	
	public string useMessage = "#PRESS_TO_USE#";
	#region State
	[Serializable]
	public class GlowMeshState {
		public Color color;
		public float scrollSpeed;
	}
	
	[Serializable]
	public class State
	{
		public InteractiveState stateType;
		public SpriteRoot sprite;
		
		public GlowMeshState glowState = null;
	}
	#endregion
	
	protected Renderer[] Renderers;
	protected UIButton3D button;
    /// <summary>
    /// Only ShowButtonState updates these, so after a change Last stays different from Current. The
    /// glow then keeps easing each frame until the next ShowButtonState call.
    /// </summary>
    InteractiveState LastInteractiveState;
    InteractiveState CurrentInteractiveState;

    public State[] buttonStates;
	
	public bool useGlowMeshes = false;
	public GameObject[] glowMeshes = null;
	/// <summary>
	/// One renderer array per glow mesh, in the same order, with null slots for null entries.
	/// </summary>
	private Renderer[][] glowMeshRenderers = null;
	
	private float reshowDelayTime;
	
	private PlayerController playerController;
	
	private Syberio2DMap.Marker mapMarker;

    /// <summary>
    /// Starts true, so the first Update outside navigation runs OnExitNavigation once.
    /// </summary>
    protected bool CollidersEnabled = true;
	
	/// <summary>
	/// Set on PRESS and required by TAP, so only a press-then-tap on this button starts
	/// interacting.
	/// </summary>
	private bool buttonPressed = false;
	
	protected bool ApproachingToInteract = false;

    protected UIButton3D[] Buttons;

    protected virtual void Awake()
    {
        button = GetComponent<UIButton3D>();

        if (null != button)
        {
            // Removed again in OnDestroy.
            button.AddInputDelegate(ButtonDelegate);
        }

        Buttons = GetComponentsInChildren<UIButton3D>();

        if(!useGlowMeshes && FadeChildRenderers)
        {
            Renderers = GetComponentsInChildren<Renderer>();
        }
		
		if(!useGlowMeshes)
		{
	        // In sprite mode every non-Normal sprite starts hidden and every Normal one shown,
	        // with hideAtStart kept in step.
	        foreach(State state in buttonStates)
	        {
	            if (state.sprite != null)
	            {
	                if(state.stateType != InteractiveState.Normal)
	                {
                        state.sprite.hideAtStart = true;
                        state.sprite.Hide(true);
	                }
	                else
	                {
                        state.sprite.hideAtStart = false;
                        state.sprite.Hide(false);
	                }
	            }
	        }
		}
		else if(glowMeshes != null)
		{
			// The renderers are gathered once here, so glow meshes added as children later are not
			// tinted.
			glowMeshRenderers = new Renderer[glowMeshes.Length][];
			for(int i = 0; i < glowMeshes.Length; i++)
			{
				if(glowMeshes[i] != null)
				{
					glowMeshRenderers[i] = glowMeshes[i].GetComponentsInChildren<Renderer>();
				}
				else
				{
					glowMeshRenderers[i] = null;	
				}
			}
			
			//set the scroll speed and color of all the meshes when we start
			GlowMeshState state = FindGlowMeshState(InteractiveState.Normal);
			// A lerp speed of 0 makes the Normal glow snap onto the materials at once.
			if(state != null)
			{
				UpdateGlowMeshStates(state, 0);
			}
		}
	}

    protected virtual void Start()
    {
        playerController = PlayerController.Instance;

        AddMapMarker();
    }

    protected virtual void Update()
    {
        // True only when a scene controller exists and its current controller is a
        // BsNavigationController.
        bool isInNavState = SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists &&
            SyberioExplicitSingletonComponent<BsSceneController>.Instance.CurrentController is BsNavigationController;

        // The flag records the last applied state, so each handler runs once per transition and
        // not every frame.
        if (!isInNavState && CollidersEnabled)
        {
            OnExitNavigation();
            CollidersEnabled = false;
        }
        else if (isInNavState && !CollidersEnabled)
        {
            OnEnterNavigation();
            CollidersEnabled = true;
        }
		
        if (useGlowMeshes)
        {
            GlowMeshState state = FindGlowMeshState(CurrentInteractiveState);

            if (state != null)
            {
                // On a state change the color moves at 2 units per second of
                // SyberioGame.DeltaTime, for example up to 0.04 per frame at 0.02. Otherwise speed
                // 0 snaps it, which keeps materials locked to the state.
                float useLerpSpd = (CurrentInteractiveState != LastInteractiveState) ? 2f : 0f;
                UpdateGlowMeshStates(state, useLerpSpd);
            }
        }
    }

    protected virtual void OnEnterNavigation()
    {
        foreach (var button in Buttons)
        {
            button.controlIsEnabled = true;
        }

        if (!useGlowMeshes && FadeChildRenderers)
        {
            foreach (Renderer r in Renderers)
            {
                // Fades back to opaque white. It uses the Renderers array filled in Awake or in
                // OnExitNavigation.
                FadeMaterial.Do(r.material, EZAnimation.ANIM_MODE.To, Color.white, EZAnimation.GetInterpolator((EZAnimation.EASING_TYPE)27), 1f, 0f, null, null);
            }
        }
    }
    
    protected virtual void OnExitNavigation()
    {
        foreach (var button in Buttons)
        {
            button.controlIsEnabled = false;
        }

        if (!useGlowMeshes && FadeChildRenderers)
        {
            // Filled lazily so the fade-out works even if Awake skipped gathering.
            if (Renderers == null) Renderers = GetComponentsInChildren<Renderer>();

            Color c = Color.white;
            c.a = 0;
            foreach (Renderer r in Renderers)
            {
                FadeMaterial.Do(r.material, EZAnimation.ANIM_MODE.To, c, EZAnimation.GetInterpolator((EZAnimation.EASING_TYPE)27), 1f, 0f, null, null);
            }
        }

        // Only this object's own use message is hidden, so popups from other sources stay up.
        if (BsPopupMessage.InstanceExists && BsPopupMessage.Instance.Visible && BsPopupMessage.Instance.VisibleMessage == useMessage)
        {
            BsPopupMessage.Instance.HideMessage(false);
        }
    }

	public virtual string Interact ()
	{
		InteractCalled = true;
		ApproachingToInteract = false;
		
		if(TriggerOnInteract != null)
		{
			TriggerOnInteract.Trigger(false);
		}
        return InteractAnimation;
    }
	
	#region State Changing
	public void HideAllButtons()
	{
		if(!useGlowMeshes)
		{
            foreach (State state in buttonStates)
            {
                if (state.sprite != null)
                {
                    state.sprite.hideAtStart = true;
                    state.sprite.Hide(true);
                }
            }
		}
	}
	
	public void ShowButtonState(InteractiveState stateToShow)
	{
        // Saved before switching so Update can tell that the state changed.
        LastInteractiveState = CurrentInteractiveState;
        CurrentInteractiveState = stateToShow;
		
		if(!useGlowMeshes)
		{
	        bool foundState = false;
			State normalState = null;
			
	        // Every entry matching the requested state is shown and every other entry is hidden.
	        // Duplicate entries for one state are all shown.
	        foreach (State state in buttonStates)
	        {
	            if (state.stateType == stateToShow)
	            {
	                if (state.sprite != null)
	                {
	                    state.sprite.hideAtStart = false;
	                    state.sprite.Hide(false);                    
	                }
	                foundState = true;
	            }
	            else
	            {
	                if (state.sprite != null)
	                {
	                    state.sprite.hideAtStart = true;
	                    state.sprite.Hide(true);                    
	                }
	            }
				
				if(state.stateType == InteractiveState.Normal)
				{
					normalState = state;
				}
	        }
			
			// If no entry matches, the Normal sprite hidden in the loop is shown again. For
			// example, asking for Activated with only Normal and Interacting entries leaves Normal
			// visible.
			if(!foundState && normalState != null && normalState.sprite != null)
			{
				normalState.sprite.Hide(false);
			}
		}
		else
		{
			// Update does not run on an inactive object, so the Activated glow is applied here
			// directly. Active objects pick up the new state in Update.
			if(gameObject.active == false)
			{
				GlowMeshState state = FindGlowMeshState(InteractiveState.Activated);
				if(state != null)
				{
					UpdateGlowMeshStates(state, 0f);
				}
			}
		}
	}
	
	public virtual void CancelInteraction()
	{
		ShowButtonState(InteractCalled ? InteractiveState.Activated : InteractiveState.Normal);
		ApproachingToInteract = false;
	}
	#endregion
	
	//the character center position and forward for activation of the interaction
	public virtual Vector3 GetInteractionLookPosition()
	{
		return transform.position;
	}
	
	public virtual Vector3 GetInteractionPosition()
	{
		// A point ForwardDistance along local forward, including object scale; with 0 it is the
		// object's origin.
		return transform.TransformPoint(Vector3.forward * ForwardDistance);
	}
	
	protected virtual void StartInteracting()
	{
		ApproachingToInteract = true;
	}
	
	#region Input Delegates
	protected virtual void ButtonDelegate(ref POINTER_INFO ptr)
	{
		// While the scene is paused, every pointer event is ignored, including releases.
		if (SyberioExplicitSingletonComponent<BsSceneController>.Instance.Paused)
			return;

		switch(ptr.evt)
		{
		case POINTER_INFO.INPUT_EVENT.PRESS:
			// A press with two or more touches is ignored, so multi-touch input does not start an
			// interaction.
			if(playerController.inputTouchCount < 2)
			{
				buttonPressed = true;
				playerController.BeginToInteractWith(this);
				ShowButtonState(InteractiveState.Interacting);
			}
			break;
		case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
		case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			if(buttonPressed) 
			{
				buttonPressed = false;
				ShowButtonState(InteractCalled ? InteractiveState.Activated : InteractiveState.Normal);
			}
			break;
		case POINTER_INFO.INPUT_EVENT.DRAG:
			// A drag that hits no collider, or reports a zero hit point, counts as leaving the
			// button.
			if(ptr.hitInfo.collider == null || ptr.hitInfo.point == Vector3.zero)
			{
				if(buttonPressed) 
				{
					buttonPressed = false;
					ShowButtonState(InteractCalled ? InteractiveState.Activated : InteractiveState.Normal);
				}
			}
			break;
		case POINTER_INFO.INPUT_EVENT.TAP:
			if(buttonPressed) {
				StartInteracting();
				playerController.InteractWith(this);
				buttonPressed = false;
			}
			break;
		}
	}
	#endregion
	
	public void AddMapMarker()
	{
		if(MapMarkerEnabled &&
		   null != MapIconPrefab &&
		   BsMapMenu.InstanceExists)
		{
			Syberio2DMap map = BsMapMenu.Instance.Map;
			// The layer enum is passed as its integer value.
			mapMarker = map.AddMarkerAtWorldPos(MapIconPrefab, transform.position, (int)MapLayer);
			
			if (SyberioExplicitSingletonComponent<BsSceneController>.InstanceExists)
			{
				BsSceneController sceneController = SyberioExplicitSingletonComponent<BsSceneController>.Instance;
				// In interiors the marker is pinned to the scene's interior map coordinate instead
				// of this object's position.
				if (sceneController.isInterior && sceneController.sceneMapSettings != null)
				{
					mapMarker.Move = false;
					mapMarker.Control.transform.localPosition = 
						map.WorldToMapCoord(sceneController.sceneMapSettings.InteriorWorldCoord);
				}
			}
		}
	}
	
	public void RemoveMapMarker()
	{
		if(mapMarker != null)
		{
			BsMapMenu.Instance.Map.RemoveMarker(mapMarker);
			mapMarker = null;
		}
	}
	
	#region private methods
 	/// <summary>
 	/// Returns the glowState of the first entry whose type matches. It returns null when
 	/// buttonStates is null, when nothing matches, or when that entry has no glow state.
 	/// </summary>
 	private GlowMeshState FindGlowMeshState(InteractiveState state)
	{
		if(buttonStates != null)
		{
			for(int i = 0; i < buttonStates.Length; i++)
			{
				if(buttonStates[i].stateType == state)
				{
					return buttonStates[i].glowState;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Walks every material of every renderer of every glow mesh and skips null slots.
	/// Renderer.materials gives each renderer its own material instances, so shared assets are not
	/// changed.
	/// </summary>
	private void UpdateGlowMeshStates(GlowMeshState glowState, float lerpSpeed)
	{
		if(glowMeshRenderers != null)
		{
			for(int o = 0; o < glowMeshRenderers.Length; o++)
			{
				if(glowMeshRenderers[o] != null)
				{
					for(int i = 0; i < glowMeshRenderers[o].Length; i++)
					{
						if(glowMeshRenderers[o][i] != null)
						{
							for(int j = 0; j < glowMeshRenderers[o][i].materials.Length; j++)
							{
								UpdateGlowMeshMaterial(glowMeshRenderers[o][i].materials[j], glowState, lerpSpeed);
							}
						}
					}
				}
			}
		}
	}
	
	private void UpdateGlowMeshMaterial(Material mat, GlowMeshState glowState, float lerpSpeed)
	{
		if(mat != null)
		{
			// Color is only written when it differs. Speed 0 copies the target including alpha;
			// otherwise the color moves toward the target and keeps the material's current alpha.
			if(mat.color != glowState.color)
			{
				Color matColor;
				if(lerpSpeed == 0)
				{
					matColor = glowState.color;
				}
				else
				{
					matColor = SyberioUnityExtensions.MoveTowardsNoAlpha(mat.color, glowState.color, lerpSpeed * SyberioGame.DeltaTime);
					matColor.a = mat.color.a;
				}
				mat.color = matColor;
			}
			
			// The scroll speed is set only on shaders that have _ScrollX, and only when the value
			// differs.
			if(mat.HasProperty("_ScrollX"))
			{
				float value = mat.GetFloat("_ScrollX");
				if(value != glowState.scrollSpeed)
				{
					mat.SetFloat("_ScrollX", glowState.scrollSpeed);
				}
			}
		}
	}
	#endregion
	
	public void OnDestroy()
    {
        if (null != button)
		{
			button.RemoveInputDelegate(ButtonDelegate);
		}
    }
}
