using System;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Full screen post effects (depth of field, rain refraction) driven through one post FX
/// material. Each effect has a global setting (the player's choice, saved with the player
/// stats) and a local switch the scene turns on and off; an effect shows when both are on and
/// the platform allows it, fading in and out over EffectFadeTime unless switched immediately.
/// Depth of field also blends its focus and range to new values over a given time.
/// </summary>
[AddComponentMenu( "Syberio/Helpers/Post FX Manager" )]
public class SyberioPostFXManager : SyberioExplicitSingletonComponent<SyberioPostFXManager>
{
	public enum PostFxEffect
	{
		DOF = 0,
		Refraction = 1,
		NumEffects
	}

	[Serializable]
	public class SerializableData
	{
		/// <summary>
		/// The player's setting per effect, indexed by PostFxEffect.
		/// </summary>
		public bool[] GlobalEffectSettings;
	}

	/// <summary>
	/// Global settings used until saved ones are loaded: depth of field off, refraction on.
	/// </summary>
	public bool[] DefaultGlobalEffectSettings = new bool[] { false, true };

	/// <summary>
	/// Whether each effect is switched on when the settings are applied (at start and after
	/// loading): depth of field follows the player's setting, refraction waits for the scene
	/// (the storm) to switch it on.
	/// </summary>
	public bool[] ActiveOnStart = new bool[] { true, false };

	public Shader PostFXShader;
	public string PostFXShaderName = "Hidden/SyberioPostFX";

	public Vector4 RefractionStrengthBase = new Vector4( 0.01f, 0.01f, 0.0f, 0.0f );
	public Vector4 RefractionSpeedBase = new Vector4( 0.0f, 4.0f, 0.0f, 0.0f );
	public float RefractionTilingBase = 1.0f;

	/// <summary>
	/// Seconds an effect takes to fade fully in or out.
	/// </summary>
	public float EffectFadeTime = 0.5f;

	public float DefaultFocus = 10.0f;
	public float DefaultRange = 5.0f;

	private SerializableData serializableData = new SerializableData();
	private bool[] effectActive = new bool[(int)PostFxEffect.NumEffects];
	private float[] effectWeight = new float[(int)PostFxEffect.NumEffects];
	private Material postFXMat;

	private float dofFocus;
	private float dofRange;
	private bool dofTransitioning;
	private float dofStartFocus;
	private float dofStartRange;
	private float dofTargetFocus;
	private float dofTargetRange;
	private float dofTransitionTime;
	private float dofTransitionElapsed;
	private float dofDelayRemaining;

	public override void Awake()
	{
		base.Awake();
		dofFocus = DefaultFocus;
		dofRange = DefaultRange;
		ApplyStartSwitches();
	}

	private void ApplyStartSwitches()
	{
		EnsureGlobalSettings();
		for ( int i = 0; i < effectActive.Length; i++ )
		{
			bool activeOnStart = ActiveOnStart == null || i >= ActiveOnStart.Length || ActiveOnStart[i];
			effectActive[i] = activeOnStart && serializableData.GlobalEffectSettings[i];
			effectWeight[i] = IsEffectEnabled( (PostFxEffect)i ) ? 1.0f : 0.0f;
		}
		ApplyToMaterial();
	}

	private void EnsureGlobalSettings()
	{
		int count = (int)PostFxEffect.NumEffects;
		bool[] current = serializableData.GlobalEffectSettings;
		if ( current != null && current.Length == count )
		{
			return;
		}

		bool[] settings = new bool[count];
		for ( int i = 0; i < count; i++ )
		{
			if ( current != null && i < current.Length )
			{
				settings[i] = current[i];
			}
			else
			{
				settings[i] = DefaultGlobalEffectSettings != null && i < DefaultGlobalEffectSettings.Length && DefaultGlobalEffectSettings[i];
			}
		}
		serializableData.GlobalEffectSettings = settings;
	}

	/// <summary>
	/// The player's setting per effect, indexed by PostFxEffect.
	/// </summary>
	public bool[] GlobalEffectSettings
	{
		get
		{
			EnsureGlobalSettings();
			return serializableData.GlobalEffectSettings;
		}
	}

	/// <summary>
	/// The material the post effects render with; its properties carry the effect values.
	/// </summary>
	public Material PostFXMat
	{
		get
		{
			if ( postFXMat == null )
			{
				Shader shader = ( PostFXShader != null ) ? PostFXShader : Shader.Find( PostFXShaderName );
				postFXMat = new Material( shader );
			}
			return postFXMat;
		}
	}

	private static bool PlatformAllows( PostFxEffect effect )
	{
		switch ( effect )
		{
			case PostFxEffect.DOF:
				return PlatformQualitySettings.AllowDOF;
			case PostFxEffect.Refraction:
				return PlatformQualitySettings.AllowRefraction;
			default:
				return true;
		}
	}

	/// <summary>
	/// True when the effect is switched on, the player's setting allows it and the platform
	/// supports it.
	/// </summary>
	public bool IsEffectEnabled( PostFxEffect effect )
	{
		int index = (int)effect;
		if ( index < 0 || index >= effectActive.Length )
		{
			return false;
		}
		return effectActive[index] && GlobalEffectSettings[index] && PlatformAllows( effect );
	}

	public bool DOFEnabled
	{
		get { return IsEffectEnabled( PostFxEffect.DOF ); }
	}

	/// <summary>
	/// Switches an effect on or off. immediate skips the fade. setGlobalSetting also changes
	/// (and so saves) the player's setting for the effect.
	/// </summary>
	public void EnablePostFxEffect( PostFxEffect effect, bool enable, bool immediate = false, bool setGlobalSetting = false )
	{
		int index = (int)effect;
		if ( index < 0 || index >= effectActive.Length )
		{
			return;
		}

		effectActive[index] = enable;
		if ( setGlobalSetting )
		{
			GlobalEffectSettings[index] = enable;
		}

		if ( immediate )
		{
			effectWeight[index] = IsEffectEnabled( effect ) ? 1.0f : 0.0f;
		}
		ApplyToMaterial();
	}

	#region Depth of field

	public float DOFFocus
	{
		get { return dofFocus; }
	}

	public float DOFRange
	{
		get { return dofRange; }
	}

	/// <summary>
	/// Focus being blended to, or -1 when no blend is running.
	/// </summary>
	public float DOFTargetFocus
	{
		get { return dofTransitioning ? dofTargetFocus : -1.0f; }
	}

	/// <summary>
	/// Range being blended to, or -1 when no blend is running.
	/// </summary>
	public float DOFTargetRange
	{
		get { return dofTransitioning ? dofTargetRange : -1.0f; }
	}

	/// <summary>
	/// Blends focus and range to new values over transitionTime seconds, after delay seconds
	/// when delay is positive. With no time and no delay the values are set at once.
	/// </summary>
	public void DOFSetNewFocalData( float focus, float range, float transitionTime, float delay = -1.0f )
	{
		if ( transitionTime <= 0.0f && delay <= 0.0f )
		{
			dofFocus = focus;
			dofRange = range;
			dofTransitioning = false;
			ApplyToMaterial();
			return;
		}

		dofStartFocus = dofFocus;
		dofStartRange = dofRange;
		dofTargetFocus = focus;
		dofTargetRange = range;
		dofTransitionTime = Mathf.Max( 0.0f, transitionTime );
		dofTransitionElapsed = 0.0f;
		dofDelayRemaining = Mathf.Max( 0.0f, delay );
		dofTransitioning = true;
	}

	private void UpdateFocalTransition( float deltaTime )
	{
		if ( !dofTransitioning )
		{
			return;
		}

		if ( dofDelayRemaining > 0.0f )
		{
			dofDelayRemaining -= deltaTime;
			if ( dofDelayRemaining > 0.0f )
			{
				return;
			}
			// Time left over from the delay counts towards the blend.
			deltaTime = -dofDelayRemaining;
			dofDelayRemaining = 0.0f;
		}

		dofTransitionElapsed += deltaTime;
		float t = ( dofTransitionTime > 0.0f ) ? Mathf.Clamp01( dofTransitionElapsed / dofTransitionTime ) : 1.0f;
		dofFocus = Mathf.Lerp( dofStartFocus, dofTargetFocus, t );
		dofRange = Mathf.Lerp( dofStartRange, dofTargetRange, t );
		if ( t >= 1.0f )
		{
			dofTransitioning = false;
		}
	}

	#endregion

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		UpdateFocalTransition( deltaTime );

		float fadeStep = ( EffectFadeTime > 0.0f ) ? deltaTime / EffectFadeTime : 1.0f;
		for ( int i = 0; i < effectWeight.Length; i++ )
		{
			float target = IsEffectEnabled( (PostFxEffect)i ) ? 1.0f : 0.0f;
			effectWeight[i] = Mathf.MoveTowards( effectWeight[i], target, fadeStep );
		}
		ApplyToMaterial();
	}

	/// <summary>
	/// How far the effect is faded in, 0 to 1.
	/// </summary>
	public float GetEffectWeight( PostFxEffect effect )
	{
		int index = (int)effect;
		return ( index >= 0 && index < effectWeight.Length ) ? effectWeight[index] : 0.0f;
	}

	private void ApplyToMaterial()
	{
		Material material = PostFXMat;
		material.SetFloat( "_DOFBlend", effectWeight[(int)PostFxEffect.DOF] );
		material.SetFloat( "_RefractionBlend", effectWeight[(int)PostFxEffect.Refraction] );
		material.SetFloat( "_FocalDistance", dofFocus );
		material.SetFloat( "_FocalRange", dofRange );
	}

	#region Saving

	public void SerializeToJsonWriter( JsonWriter writer )
	{
		EnsureGlobalSettings();
		writer.Write( serializableData );
	}

	/// <summary>
	/// Reads the saved global settings; each effect's switch follows its loaded setting.
	/// </summary>
	public void DeserializeFromJsonReader( JsonReader reader )
	{
		SerializableData loaded = reader.Deserialize<SerializableData>();
		serializableData = ( loaded != null ) ? loaded : new SerializableData();
		ApplyStartSwitches();
	}

	#endregion
}
