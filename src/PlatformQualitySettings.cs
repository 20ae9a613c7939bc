using UnityEngine;
using System.Collections.Generic;

public class PlatformQualitySettings : SyberioExplicitSingletonComponent<PlatformQualitySettings> 
{
	// System Settings
	public const float AIUpdateInterval_Default = 1.0f / 30.0f;
	public const float AIUpdateInterval_Simple = 1.0f / 10.0f;

	public const float TabletHintInches = 7.0f;
	public const float RetinaHintDPIMin = 260;
	private float ScreenSizeInInches = 0;
	private int ScreenWidthOriginal = 0;
	private int ScreenHeightOriginal = 0;
	public enum OS
	{
		Unknown,

		MacOSX,
		Windows7SP1,

		iOS,
		Android,

		NumOperatingSystems
	}
	public OS OperatingSystem { get; private set; }

	public enum GPUType
	{
		Unknown,
		SGX530,
		SGX535,
		Mali400MP1,
		Adreno205,
		Tegra2,
		
		SGX540,
		Adreno220,
		Adreno225,
		Tegra3,
		Mali400MP4,
		Mali400MP4_2x,
		Adreno320,
		SGX544,
		
		SGX543MP2,
		SGX543MP3,
		SGX543MP4,
		SGX554MP4,
		
		Workstation,
		
		NumGPUPowerTypes
	}

	public enum CPUPower
	{
		Low,
		Medium,
		MediumDual,
		High,
		HighDual,
		HighQuad,
		
		NumCPUPowerTypes
	}

	public enum DeviceSKU
	{
		Editor,
		Unknown,	// Unknown device. or low end android
		iPhone3GS,	// Don't really need this, but including for completeness.
		iPhone4,	// Just the Retina display, no hi-res cameras etc.
		iPhone4S,	// iOS5 Minimum.
		iTouch3,	// iOS4 Minimum.
		iTouch4,	// iOS4 Minimum.
		iTouch5,	// iOS6 Minimum.
		iPhone5,	// iOS6 Minimum.
		iPad1,
		iPad2,		// iOS4 Minimum.
		iPad3,		// Only 1GB of accessible RAM!
		iPad4,
		iPadMini,
		KindleUnknown,	// Unknown SKU.  Can be as low as RAM=512MB and SOC="Texas Instruments OMAP 4430"
		KindleFire,		// Assume the lowest possible config here, SOC="Texas Instruments OMAP 4430"
		KindleFireHD,	// Assume the HD7" model, SOC="Texas Instruments OMAP 4460"
		HTCUnknown,	// Unknown Android SKU.
		HTCOneX,	// Misnomer as this covers all OneX variants. SOC="NVidia Tegra 3 T33 4+1"
		HTCFlyer,	// SOC="NVidia Tegra 3 T33 4+1"
		SonyUnknown, // Unknown Android SKU.
		XperiaPlay,	// RAM is a small 256MB. SOC="Qualcomm MSM8255T Snapdragon"
		TransformerUnknown, // didnt get a model ID
		Transformer,// RAM=512MB. SOC="NVidia Tegra 2 Ventana"
		TransformerPrime,	// RAM=1GB. SOC="NVidia Tegra 3 T33c-1G 4+1"
		TransformerInfinity,	// RAM=2GB. SOC="NVidia Tegra 3 T33c-1G 4+1"
		Nexus7,
		LGOptimiusG,
		LGOptimiusGPro,
		LGUnknown,	// Unknown LG SKU.
		SamsungUnknown,	// Unknown Samsung SKU.
		GalaxyS,
		GalaxyS2, 	// AT&T SGH-I777(SGH-T989), Verizon SGH-I927, T-Mobile(SGH-T989D), Sprint, 
		GalaxyS3,	// US GT-I9300, SCH-R530, SGH-M919, SGH-R210, SCH-I535, SGH-T999, SGH-I747
		GalaxyS3Mini,	// Wifi GT-I8190L, Europe GT-I8190
		GalaxyNexus,// US(AT&T /GSM) GT-I9250
			
		NumDeviceTypes
	}

	// Supported Shader Precision (Compared to the internal Unity enums)
	public enum ShaderPrecision
	{
		Fixed,
		Half
	}

	// Supported shader LODs.
	public enum ShaderLOD
	{
		Low 	= 100,
		Medium 	= 200,
		High 	= 300,
		Super 	= 400
	}

	[System.Serializable]
	public class MinimumSpecs
	{
		public int 				Ram		= 0;
		public CPUPower			CPU		= CPUPower.Low;
	}

	public MinimumSpecs 		MinSpecs = new MinimumSpecs();

	public CPUPower				EditorCPU	= CPUPower.HighDual;
	public GPUType				EditorGPU	= GPUType.Workstation;

	private int					Ram			= 512;	// On iPhone, this = 256MB on iPhone 3G and older, 512MB on iPhone 3GS and newer.
	private int 				VerticalResolution = 768;

	private CPUPower			Cpu			= CPUPower.HighDual;	
	private GPUType				Gpu			= GPUType.Workstation;	
	private DeviceSKU			Device		= DeviceSKU.Unknown;	
	
	private string deviceFamily = string.Empty;
	public string OperatingSystemVersion { get { return OSVersion; } }
	public string OSVersion = string.Empty;
	private float OSVersionMajor = 0.0f;
	private float OSVersionMajorMinor = 0.0f;
	
	public Texture2D	ErrorBackground		= null;
	private GUIStyle	ErrorStyle			= new GUIStyle(GUIStyle.none);
	
	public int 			maxDebugFPS			= -1;	// Set to 0 for vsync
	public int 			maxReleaseFPS			= 30;
	
	public bool			showDeviceSpecs		= false;	
	public bool			SetForSceneOnAwake	= false;
	
	private int			MaxVertsForPlatform	= 60000;
	private int			MaxDCsForPlatform	= 120;
	public int			MaxAndroidHeight	= 800;
	
	// Fake *_Default values on lots of params etc for Editor play / build pipeline but retain ability to fake per platform build
	public bool		AllowDOF_Default							= true;
	public bool		AllowRefraction_Default						= true;
	public bool		AllowScreenCaptureFX_Default				= true;
	public bool		AllowScreenFX_Default						= true;
	public bool		AllowWeaponTrails_Default					= true;
	public CharacterShadowMode		AllowedCharacterShadowMode_Default = CharacterShadowMode.RealtimeBlur;
	public bool		AllowPelvevels_Default						= true;
	public bool		AllowLightProbes_Default					= true;
	public ReflectionMode	AllowedReflectionMode_Default				= ReflectionMode.Offscreen; //  Off or Offscreen for iOS are the only ones allowed to be deviation from this default
	public bool		AllowCharacterReflections_Default			= true;	
	public bool		AllowFog_Default							= true;
	public bool		AllowBlingCPU_Default						= true;
	public bool		AllowBlingFillrate_Default					= true;
	public bool		AllowDistanceFadeFarObjects_Default			= true;
	public bool		AllowDynamicBatching_Default				= true;
	public int		MaxVertsForPlatform_Default					= 60000;
	public bool		AllowFullFillrate_Default					= true;
	public RenderTextureFormat PostFXFrameBufferFormat_Default	= RenderTextureFormat.ARGB32;	//ARGB32, RGB565, ARGB4444
	public bool		AllowMSAA_Default							= false;
	public bool		AllowRenderTargetAtlasses_Default			= false;
	public int		ForcedAnisotropy_Default					= -1;
	public bool		Force32bitDisplay_Default					= false;
	public int		CustomWidth_Default							= -1;
	public int		CustomHeight_Default						= -1;
	public int		MaximumMeshLOD_Default						= 0;
	public ShaderLOD ShaderLOD_Default							= ShaderLOD.Super;
	public BlendWeights NumBlendWeights_Default					= BlendWeights.TwoBones;
	public AnisotropicFiltering AnisotropicFiltering_Default	= AnisotropicFiltering.Enable;
	public float	LODBias_Default								= 1.0f;
	public float	OffscreenRTScale_Default					= 1.0f;
	public ShaderPrecision PreferredShaderPrecision_Default		= ShaderPrecision.Fixed;
	public bool		AllowTextureLimitReduction					= true; // Needs to accessible for overrides in low res viewports maybe
	
	// system overriden with project / platform combo
	public static bool		AllowDOF						= true;
	public static bool		AllowRefraction					= true;
	public static bool		AllowScreenCaptureFX			= true;
	public static bool		AllowScreenFX					= true;
	public static bool		AllowWeaponTrails				= true;
	public static CharacterShadowMode		AllowedCharacterShadowMode		= CharacterShadowMode.RealtimeBlur;
	public static bool		AllowPelvevels					= true;
	public static bool		AllowLightProbes				= true;
	public static bool		AllowFog						= true;
	public static bool		AllowBlingCPU					= true;
	public static bool		AllowBlingFillrate				= true;
	public static bool		AllowDistanceFadeFarObjects		= true;
	public static ReflectionMode		AllowedReflectionMode			= ReflectionMode.Offscreen; //  Off or Offscreen for iOS are the only ones allowed to be deviation from this default
	public static bool		AllowCharacterReflections		= true;	
	public static bool		AllowFullFillrate				= true;
	public static RenderTextureFormat PostFXFrameBufferFormat = RenderTextureFormat.ARGB32;	//ARGB32, RGB565, ARGB4444
	public static bool		AllowMSAA						= false;
	public static bool		AllowRenderTargetAtlasses		= false;
	public static float		OffscreenRTScale				= 1.0f;
	public static float		LODBias							= 1.0f;
	public static float		AIUpdateInterval				= AIUpdateInterval_Default;
	
	public GPUType GPU 
	{ 
		get { return Gpu; } 
	}
	public CPUPower CPU
	{ 
		get { return Cpu; } 
	}
	public int Memory
	{
		get { return Ram; }
	}
	public int VertRes
	{
		get { return Screen.height; }
	}
	public static float ScreenDPI
	{
		get { return Screen.dpi; }
	}
	
	public bool IsRetinaHint
	{
		get
		{
			return ( ScreenDPI >= RetinaHintDPIMin );
		}
	}
	
	public float ScreenInches
	{
		get { return ScreenSizeInInches; }
	}
	
	public bool IsTabletHint
	{
		get
		{			
			return (ScreenInches > TabletHintInches);
		}
	}
	
	public bool IsTegra
	{
		get
		{
			return ( Gpu == GPUType.Tegra2 || IsTegra3 );
		}
	}
	
	public bool IsTegra3
	{
		get
		{
			return ( Gpu == GPUType.Tegra3 );
		}
	}
	
	private bool			TiledRenderer	= false;
	public bool IsTiledRenderer
	{
		get { return TiledRenderer; }
	}
	
	public string DeviceFamily
	{
		get 
		{
			if ( string.IsNullOrEmpty(deviceFamily) ) 
			{
				deviceFamily = "Unknown";
				switch ( DeviceModel )
				{
				case DeviceSKU.Editor:
					deviceFamily = "Editor";
					break;
											
				case DeviceSKU.iPad1:
				case DeviceSKU.iPad2:
				case DeviceSKU.iPad3:
				case DeviceSKU.iPad4:
				case DeviceSKU.iPadMini:
					deviceFamily = "iPad";
					break;
					
				case DeviceSKU.iPhone3GS:
				case DeviceSKU.iPhone4:
				case DeviceSKU.iPhone4S:
				case DeviceSKU.iPhone5:
					deviceFamily = "iPhone";
					break;

				case DeviceSKU.iTouch3:
				case DeviceSKU.iTouch4:
				case DeviceSKU.iTouch5:
					deviceFamily = "iTouch";
					break;
					
				default:
					break;
				}
			}
			
			return deviceFamily; 
		}
	}	

	public DeviceSKU DeviceModel
	{
		get { return Device; }
	}
	
	public float ScreenSizeScale
	{
		get
		{
			return ( ( (float)Screen.width / (float)ScreenWidthOriginal ) 
				 + ( (float)Screen.height / (float)ScreenHeightOriginal ) ) * 0.5f;  
		}
	}

	public override void Awake () 									 		
	{
		base.Awake();
		
		ScreenWidthOriginal = Screen.width;
		ScreenHeightOriginal = Screen.height;
		
		// find screen size in inches
		float hypotenuseInPixels = Mathf.Sqrt((float)(Screen.width*Screen.width + Screen.height*Screen.height));
		float pixelsPerInch = ScreenDPI / hypotenuseInPixels;
		ScreenSizeInInches = (pixelsPerInch > 0.0f) ? 1.0f/pixelsPerInch : 0.0f;
		
		FindPlatformSpecs();
#if UNITY_EDITOR
		// won't switch to Tiled on iPad2 if run from OpenGL, it seems - but do we need to?
		if ( Device == DeviceSKU.iPad3 && GPU == PlatformQualitySettings.GPUType.SGX543MP4 || Device == DeviceSKU.iPhone5 )
		{
			TiledRenderer = true;
		}
#endif
		if ( !ValidateDevice() )
		{
		}
		
		SetGPUSettings();
		SetCPUSettings();
		SetMemorySettings();
		SetMobileSettings();
		
		// clean up tags so that we're prepared for what will be a disabled set up now
		if ( SetForSceneOnAwake ) 
		{
			SetForScene();
		}
		
		// error message initialisation
		ErrorStyle.normal.textColor = Color.red;
		ErrorStyle.normal.background = ErrorBackground;
		ErrorStyle.fontSize = 24;
		ErrorStyle.alignment = TextAnchor.UpperCenter;
	}

	private void OnLevelWasLoaded(int level)
	{
		if ( Application.isPlaying )
		{
			SetForScene();
		}
	}
	
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		NvidiaInstallReporter.report(true);
	}
	
	public override void OnDestroy()
	{
		ShaderSetupHelper.EnableKeyword("FULL_FILLRATE", true);
		ShaderSetupHelper.EnableKeyword("SAVE_FILLRATE", false);
		ShaderSetupHelper.EnableKeyword("USE_SHLIGHTING", true);
		ShaderSetupHelper.EnableKeyword("NO_SHLIGHTING", false);
		base.OnDestroy();
	}
	
	/* Debug */
	void ShowMaximumAnsiotropy()
	{
	}
	
	public static void DisableObject(GameObject gob)
	{
		gob.SetActiveRecursively(false);
		Object.Destroy(gob);
	}
	
	public static bool IsGameObjectBling(GameObject gob)
	{
		if ( !AllowBlingCPU && gob.CompareTag("BlingCPU") )
		{
			return true;
		}

		if ( !AllowBlingFillrate && gob.CompareTag("BlingFillrate") )
		{
			return true;
		}

		return false;
	}
	
	private void DisableObjectsWithTag(string tag)
	{
		GameObject[] obs = GameObject.FindGameObjectsWithTag(tag);
		for ( int i = 0; i < obs.Length; i++ )
		{
			DisableObject(obs[i]);
		}
	}
	
	private void FindOS()
	{		
		OperatingSystem = OS.Unknown;
		OSVersion = string.Empty;
		OSVersionMajor = 0.0f;
		OSVersionMajorMinor = 0.0f;
		
		// determine device info
		if ( SystemInfo.operatingSystem.Contains("Mac OS X ") )
		{
			OperatingSystem = OS.MacOSX;
			OSVersion = SystemInfo.operatingSystem.Replace("Mac OS X ", string.Empty);			
		}
		else if ( SystemInfo.operatingSystem.Contains("Windows 7 Service Pack 1 (") )
		{
			OperatingSystem = OS.Windows7SP1;
			OSVersion = SystemInfo.operatingSystem.Replace("Windows 7 Service Pack 1 (", string.Empty);			
			int stringIdx = OSVersion.IndexOf(")");
			OSVersion = OSVersion.Remove(stringIdx, OSVersion.Length - stringIdx);
		}
		else if ( SystemInfo.operatingSystem.Contains("iPhone OS ") )
		{
			OperatingSystem = OS.iOS;
			OSVersion = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
		}
		else if ( SystemInfo.operatingSystem.Contains("Android OS ") )
		{
			OperatingSystem = OS.Android;
			OSVersion = SystemInfo.operatingSystem.Replace("Android OS ", string.Empty);
			int stringIdx = OSVersion.IndexOf(" /");
			OSVersion = OSVersion.Remove(stringIdx, OSVersion.Length - stringIdx);
		}
		
		if ( !string.IsNullOrEmpty(OSVersion) )
		{
			string[] numbers = OSVersion.Split(new string[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);
			if ( numbers != null )
			{
				OSVersionMajor = float.Parse(numbers[0]);
				OSVersionMajorMinor = OSVersionMajor;
				if ( numbers.Length > 1 )
				{
					OSVersionMajorMinor += (float.Parse(numbers[1])*0.1f);
				}
			}				
		}
		
		Debug.Log("OS: " + OperatingSystem.ToString() + "     VER: " + OSVersion + "     MAJ: " + OSVersionMajor.ToString("00") + "       MAJ/MIN: " + OSVersionMajorMinor.ToString("00.00"));
	}
	
	private bool ValidateDevice()
	{
		if ( Ram < MinSpecs.Ram || (int)Cpu < (int)MinSpecs.CPU )
		{
			return false;
		}
		return true;
	}
	
	private void FindPlatformSpecs()
	{
		Device = DeviceSKU.Unknown;
		VerticalResolution = Screen.height;
		
		FindOS();
		
		if ( showDeviceSpecs )
		{
			ShowMaximumAnsiotropy();
		}
		Ram = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;

		Cpu = CPUPower.Low;
		Gpu = GPUType.Unknown;
		Device = DeviceSKU.Unknown;
		
		string DeviceModel = SystemInfo.deviceModel;
		
		if ( !string.IsNullOrEmpty(DeviceModel) )
		{			
			// Device first due to potential for variants
			
			if ( DeviceModel.Contains("Transformer") )
			{
                if ( DeviceModel.Contains("TF201") || DeviceModel.Contains("TF300")  )
				{
					Device = DeviceSKU.TransformerPrime;
				}
				else if ( DeviceModel.Contains("TF700") )
				{
					Device = DeviceSKU.TransformerInfinity;
				}
				else if ( DeviceModel.Contains("TF101") )
				{
					Device = DeviceSKU.Transformer;
				}
				else
				{
					Device = DeviceSKU.TransformerUnknown;
				}
			}
			else if ( DeviceModel.Contains("Nexus 7") )
			{
				Device = DeviceSKU.Nexus7;
			}
			else if ( DeviceModel.Contains ("samsung"))
			{
				if ( 
					DeviceModel.Contains("GT-I9000") || 
					DeviceModel.Contains("GT-I9008") || 
					DeviceModel.Contains("GT-I9088") || 
					DeviceModel.Contains("SC-02B") || 
					DeviceModel.Contains("SCH-I400") || 
					DeviceModel.Contains("SCH-I500") || 
					DeviceModel.Contains("SCH-I909") || 
					DeviceModel.Contains("SGH-I896") || 
					DeviceModel.Contains("SGH-I897") || 
					DeviceModel.Contains("SGH-T959") || 
					DeviceModel.Contains("SHW-M110") || 
					DeviceModel.Contains("SHW-M130") || 
					DeviceModel.Contains("SPH-D700") 
					) 
				{
                    Device = DeviceSKU.GalaxyS;
				}
				else if	(
					DeviceModel.Contains("GT-I9100") || 
					DeviceModel.Contains("GT-I9108") || 
					DeviceModel.Contains("GT-I9210") || 
					DeviceModel.Contains("ISW11SC") || 
					DeviceModel.Contains("SC-02C") || 
					DeviceModel.Contains("SCH-R760") || 
					DeviceModel.Contains("SGH-T989") || 
					DeviceModel.Contains("SGH-I727") || 
					DeviceModel.Contains("SGH-I757") || 
					DeviceModel.Contains("SGH-I777") || 
					DeviceModel.Contains("SGH-I927") || 
					DeviceModel.Contains("SGH-T989") || 
					DeviceModel.Contains("SHV-E110") || 
					DeviceModel.Contains("SHV-E120") || 
					DeviceModel.Contains("SHW-M250") || 
					DeviceModel.Contains("SPH-D710") 
					) 
				{
				    Device = DeviceSKU.GalaxyS2;
				}
				else if (
					DeviceModel.Contains("GT-I9300") ||
					DeviceModel.Contains("GT-I9305") ||
					DeviceModel.Contains("GT-I9308") ||
					DeviceModel.Contains("SCH-I535") ||
					DeviceModel.Contains("SCH-R530") ||
					DeviceModel.Contains("SGH-I747") ||
					DeviceModel.Contains("SGH-N064") ||
					DeviceModel.Contains("SGH-T999") ||
					DeviceModel.Contains("SHV-E210") ||
					DeviceModel.Contains("SPH-L710") 
					)
				{	
				    Device = DeviceSKU.GalaxyS3;
				}
				else if	(
					DeviceModel.Contains("I8190") 
					) 
				{
				    Device = DeviceSKU.GalaxyS3Mini;
				}
				else if ( DeviceModel.Contains("GT-I9250") || DeviceModel.Contains("Galaxy Nexus") )
				{
					Device = DeviceSKU.GalaxyNexus;
				}
				else
				{
					Device = DeviceSKU.SamsungUnknown;
				}
			}
			else if ( DeviceModel.Contains ("Amazon") )
			{
				if ( DeviceModel.Contains("KFJWI") || DeviceModel.Contains("KFJWA") || DeviceModel.Contains("KFTT") )
				{
					Device = DeviceSKU.KindleFireHD;
				}
				else if ( DeviceModel.Contains("Kindle Fire") )
				{
					Device = DeviceSKU.KindleFire;
				}
				else
				{
					Device = DeviceSKU.KindleUnknown;
				}
			}
			else if (DeviceModel.Contains("HTC"))
			{
				if ( DeviceModel.Contains("Flyer") ) 
				{
					Device = DeviceSKU.HTCFlyer;
				}
				else if ( DeviceModel.Contains("OneX") || DeviceModel.Contains("One X") || DeviceModel.Contains("Endeavor") || DeviceModel.Contains("Evita") || DeviceModel.Contains("Evitare") ) 
				{
					Device = DeviceSKU.HTCOneX;
				}
				else
				{
					Device = DeviceSKU.HTCUnknown;
				}
			}
			else if (DeviceModel.Contains("Sony Ericsson"))
			{
				if ( DeviceModel.Contains("R800x") )
				{
					Device = DeviceSKU.XperiaPlay;
				}
				else
				{
					Device = DeviceSKU.SonyUnknown;
				}
			}
			else if (DeviceModel.Contains("LG"))
			{
				if (
					DeviceModel.Contains("OptimusG") ||
					DeviceModel.Contains("Optimus G")
					)
				{
					if ( DeviceModel.Contains("Pro") )
					{
						Device = DeviceSKU.LGOptimiusGPro;
					}
					else
					{
						Device = DeviceSKU.LGOptimiusG;
					}
				}
				else
				{
					Device = DeviceSKU.LGUnknown;
				}
			}
		}
		
		string GraphicsDeviceName = SystemInfo.graphicsDeviceName;
		if ( !string.IsNullOrEmpty(GraphicsDeviceName) )
		{
			if ( GraphicsDeviceName.Contains("Tegra") )
			{
				switch ( SystemInfo.processorCount )
				{
				case 4:
					Gpu = GPUType.Tegra3;
					Cpu = CPUPower.HighQuad;
					break;
					
				case 2:
					Gpu = GPUType.Tegra2;
					Cpu = CPUPower.HighDual;
					break;
				}
			}
			else if ( GraphicsDeviceName.Contains("Adreno") )
			{
				if ( GraphicsDeviceName.Contains("205") )
				{
					Gpu = GPUType.Adreno205;
					if ( Device == DeviceSKU.HTCFlyer )
					{
						Cpu = CPUPower.High;
					}
					else
					{
						Cpu = CPUPower.Low;
					}
				}
				else if ( GraphicsDeviceName.Contains("220") )
				{
					Gpu = GPUType.Adreno220;
					Cpu = ( SystemInfo.processorCount == 2 ) ? PlatformQualitySettings.CPUPower.HighDual : PlatformQualitySettings.CPUPower.High;
				}
				else if ( GraphicsDeviceName.Contains("225") )
				{
					Gpu = GPUType.Adreno225;
					Cpu = ( SystemInfo.processorCount == 2 ) ? PlatformQualitySettings.CPUPower.HighDual : PlatformQualitySettings.CPUPower.HighQuad;
				}
				else if ( GraphicsDeviceName.Contains("320") )
				{
					Gpu = GPUType.Adreno320;
					Cpu = ( SystemInfo.processorCount == 2 ) ? PlatformQualitySettings.CPUPower.HighDual : PlatformQualitySettings.CPUPower.HighQuad;
				}
			}
			else if ( GraphicsDeviceName.Contains("SGX") )
			{
				if ( GraphicsDeviceName.Contains("540") )
				{
					Gpu = GPUType.SGX540;
					Cpu = ( SystemInfo.processorCount == 2 ) ? PlatformQualitySettings.CPUPower.HighDual : PlatformQualitySettings.CPUPower.Medium;
				}
				else if ( GraphicsDeviceName.Contains("544") )
				{
					Gpu = GPUType.SGX544;
					Cpu = ( SystemInfo.processorCount == 2 ) ? PlatformQualitySettings.CPUPower.HighDual : PlatformQualitySettings.CPUPower.HighQuad;
				}
			}
			else if ( GraphicsDeviceName.Contains("Mali") && GraphicsDeviceName.Contains("400") )
			{
				int ProcessorCount = SystemInfo.processorCount;
				if ( ProcessorCount == 1 )
				{
					// GT-I8190
					Gpu = GPUType.Mali400MP1;
					Cpu = CPUPower.Medium;
				}
				else if ( ProcessorCount == 2 )
				{
					if ( Device == DeviceSKU.GalaxyS || Device == DeviceSKU.GalaxyS3Mini )
					{
						Gpu = GPUType.Mali400MP1;
						Cpu = CPUPower.MediumDual;
					}
					else
					{
						Gpu = GPUType.Mali400MP4;
						Cpu = CPUPower.HighDual;
					}
				}
				else
				{
					Gpu = GPUType.Mali400MP4_2x;
					Cpu = CPUPower.HighQuad;
				}
			}
		}
				
		Debug.Log("CPU: " + CPU.ToString() + ";  GPU: " + GPU.ToString() + ";  Device: " + Device.ToString());	
	}
	
	private void SetGPUSettings()
	{
		int width = CustomWidth_Default;
		int height = CustomHeight_Default;
		int maxHeight = MaxAndroidHeight;
		bool bForce32Bit = Force32bitDisplay_Default;
		int aniso = ForcedAnisotropy_Default;
		int maxMeshLOD = MaximumMeshLOD_Default;		
		AnisotropicFiltering anisoMode = AnisotropicFiltering_Default;
		bool shouldEnableDynamicBatching = AllowDynamicBatching_Default;
		ShaderPrecision shaderPrec = PreferredShaderPrecision_Default;
		ShaderLOD globalShaderLOD = ShaderLOD_Default;
		MaxVertsForPlatform = MaxVertsForPlatform_Default;
		
		PostFXFrameBufferFormat = PostFXFrameBufferFormat_Default;
		AllowMSAA = AllowMSAA_Default;
		AllowDOF = AllowDOF_Default;
		AllowRefraction = AllowRefraction_Default;
		AllowScreenFX = AllowScreenFX_Default;
		AllowScreenCaptureFX = AllowScreenCaptureFX_Default;
		AllowWeaponTrails = AllowWeaponTrails_Default;
		AllowedCharacterShadowMode = AllowedCharacterShadowMode_Default;
		AllowPelvevels = AllowPelvevels_Default;
		AllowLightProbes = AllowLightProbes_Default;
		AllowedReflectionMode = AllowedReflectionMode_Default;
		AllowCharacterReflections = AllowCharacterReflections_Default;
		AllowFog = AllowFog_Default;
		AllowBlingFillrate = AllowBlingFillrate_Default;
		AllowDistanceFadeFarObjects = AllowDistanceFadeFarObjects_Default;
		AllowRenderTargetAtlasses = AllowRenderTargetAtlasses_Default;
		AllowFullFillrate = AllowFullFillrate_Default;
		LODBias = LODBias_Default;
		OffscreenRTScale = OffscreenRTScale_Default;
		
#if UNITY_EDITOR
		if ( EditorGPU != GPUType.Unknown )
		{
			Gpu = EditorGPU;
		}
#endif
		TiledRenderer = true;	// all iOS/Android powervr style chipsets are TR
		
		/****************************************************************/
		/* Per GPU config for MVP..
		/****************************************************************/
		switch ( Gpu )
		{
		// This switch should be backwards so everything falls back to the less powerful
		// GPU settings.
		case GPUType.Unknown:
		// PowerVR
		case GPUType.SGX530:
		case GPUType.SGX535:
		// Mali
		case GPUType.Mali400MP1:	
		// Qualcomm - slowest Adreno Chipset is Adreno 205 
		case GPUType.Adreno205:	
		// Nvidia
		case GPUType.Tegra2:
			{
				MaxVertsForPlatform	= 40000;
				AllowDOF = false;
				AllowRefraction = false;
				AllowScreenFX = false;
				AllowedCharacterShadowMode = CharacterShadowMode.Blob;
				AllowPelvevels = false;
				AllowBlingFillrate = false;
				AllowedReflectionMode = ReflectionMode.Off;
				AllowCharacterReflections = false;
				AllowFullFillrate = false;
				OffscreenRTScale = 0.5f;
				globalShaderLOD = ShaderLOD.Low;
				maxMeshLOD = 1;
				anisoMode = AnisotropicFiltering.Disable;
				maxHeight = 564;
				if ( Gpu == GPUType.SGX530 || Gpu == GPUType.Tegra2 )
				{
					AllowFog = false;
					OffscreenRTScale = 0.25f;
				}
				break;
			}
			
		// high end android Qualcomm chipsets
		case GPUType.Adreno220:
		case GPUType.Adreno225:
			{
				// The adreno chipsets claim to support ARGB1010102 rendering - but they lie - and it comes out
				// just shades of grey - maybe need a flush or something?
				PostFXFrameBufferFormat	= RenderTextureFormat.ARGB4444;	//ARGB32, RGB565, ARGB4444
				AllowDOF = false;
				AllowRefraction = false;
				AllowFullFillrate = false;
				AllowedCharacterShadowMode = CharacterShadowMode.Realtime;
				OffscreenRTScale = 0.5f;
				globalShaderLOD = ShaderLOD.High;
				anisoMode = AnisotropicFiltering.Disable;
				if ( Gpu == GPUType.Adreno220 )
				{
					AllowBlingFillrate = false;
				}
				maxHeight = 720;
				shaderPrec = ShaderPrecision.Half;
				break;
			}
		// mid range android chipsets
		case GPUType.Mali400MP4:
		case GPUType.Mali400MP4_2x:
			{
				AllowedCharacterShadowMode = CharacterShadowMode.Realtime;
				MaxVertsForPlatform	= 40000;
				AllowCharacterReflections = false;
				maxMeshLOD = 1;
				globalShaderLOD = ShaderLOD.High;
				AllowDOF = false;
				AllowedReflectionMode = ReflectionMode.InPlace;
				aniso = 2;
				AllowRefraction = false;
				if ( GPU == GPUType.Mali400MP4 )
				{
					AllowFullFillrate = false;
					AllowBlingFillrate = false;
					if ( VerticalResolution >= 720 )
					{
						aniso = -1;
					}
				}
				maxHeight = 720;
				shaderPrec = ShaderPrecision.Half;
				break;
			}
		case GPUType.SGX540:
		case GPUType.SGX544:
			{
				globalShaderLOD = ShaderLOD.High;
				AllowDOF = false;
				AllowRefraction = false;
				AllowedCharacterShadowMode = CharacterShadowMode.Realtime;
				AllowCharacterReflections = false;
				AllowBlingFillrate = false;
				if ( Gpu == GPUType.SGX540 )
				{
					AllowFullFillrate = false;
					AllowedReflectionMode = ReflectionMode.Off;
					OffscreenRTScale = 0.5f;
					maxHeight = 640;
				}
				else
				{
					maxHeight = 800;
				}
				if (DeviceModel == DeviceSKU.KindleFire || DeviceModel == DeviceSKU.KindleFireHD || DeviceModel == DeviceSKU.KindleUnknown)
				{
					AllowPelvevels = false;
					AllowedCharacterShadowMode = CharacterShadowMode.Blob;
					if ( DeviceModel != DeviceSKU.KindleFireHD )
					{
						AllowedReflectionMode = ReflectionMode.Off;
						OffscreenRTScale = 0.5f;
						maxHeight = 640;
					}
				}
				break;
			}
		// higher nvidia chipsets
		case GPUType.Tegra3:
			{
				AllowFullFillrate = false;
				AllowBlingFillrate = false;
				AllowScreenFX = false;
				AllowedCharacterShadowMode = CharacterShadowMode.Realtime;
				OffscreenRTScale = 0.5f;
				globalShaderLOD = ShaderLOD.High;
				anisoMode = AnisotropicFiltering.Disable;
				AllowCharacterReflections = false;
				maxHeight = 640;
				shouldEnableDynamicBatching	= false;	// A bug in Unity triggers native crashes with the Tegra3 lighting system.
				break;
			}
		// highest PowerVR chipsets + desktop
		case GPUType.Adreno320:
		case GPUType.SGX543MP2:
		case GPUType.SGX543MP3:
		case GPUType.SGX543MP4:
		case GPUType.SGX554MP4:
		case GPUType.Workstation:
			{
				if (	Device == DeviceSKU.iPad2 || Device == DeviceSKU.iPhone4S 
						|| Device == DeviceSKU.iTouch5 || Device == DeviceSKU.iPad4 || Device == DeviceSKU.iPhone5 
						|| GPU == GPUType.Workstation
						|| GPU == GPUType.Adreno320)
				{
					AllowMSAA = true;
					aniso = 2;
					
					if ( GPU == GPUType.Adreno320 )
					{
					    maxHeight = 800;
					}
				}
				else if ( Device == DeviceSKU.iPadMini || Device == DeviceSKU.iPad3 )
				{
					if ( Device == DeviceSKU.iPad3 )
					{
						AllowedCharacterShadowMode = CharacterShadowMode.Realtime;
						AllowFog = false;
						AllowFullFillrate = false;
						anisoMode = AnisotropicFiltering.Disable;
						globalShaderLOD = ShaderLOD.High;
					}
				}

				if ( IsRetinaHint )
				{
					PostFXFrameBufferFormat	= RenderTextureFormat.ARGB4444;	//ARGB32, RGB565, ARGB4444
				}
				
				shaderPrec = ShaderPrecision.Half;
				break;
			}
		}
		
		if ( Screen.height > maxHeight )
		{
			if ( height > maxHeight || height == CustomHeight_Default )
			{
				float vScaleFactor = (float)maxHeight / (float)Screen.height;
				width = (int)(Screen.width * vScaleFactor);  
				height = (int)(Screen.height * vScaleFactor);
			}
		}
		
		if ( VerticalResolution <= 600 )
		{
			OffscreenRTScale = Mathf.Min( OffscreenRTScale, 0.5f );
		}
		
		/****************************************************************/
		/* Apply our settings..
		***************************************************************/
	
		if ( bForce32Bit )
		{
			Handheld.use32BitDisplayBuffer = true;
		}
		
		if ( width > 0 && height > 0 )
		{
			Screen.SetResolution(width, height, true);
		}
		if ( IsTegra )
		{
			TiledRenderer = false;
		}

		// mip map atlas
		AllowRenderTargetAtlasses = false;
		
		int antiAliasing = 0;
		if ( AllowMSAA ) antiAliasing = 4;
		if ( AllowDOF || AllowRefraction ) antiAliasing = 0;
		if ( QualitySettings.antiAliasing != antiAliasing )
		{
			QualitySettings.antiAliasing = antiAliasing;
		}
		
		if ( QualitySettings.lodBias != LODBias )
		{
			QualitySettings.lodBias = LODBias;
		}
				
		if ( QualitySettings.maximumLODLevel != maxMeshLOD )
		{
			QualitySettings.maximumLODLevel = maxMeshLOD;
		}		
				
		if ( aniso > 1 )
		{
			anisoMode = AnisotropicFiltering.ForceEnable;
			Texture.SetGlobalAnisotropicFilteringLimits(aniso, aniso);
		}
		
		if ( QualitySettings.anisotropicFiltering != anisoMode )
		{
			QualitySettings.anisotropicFiltering = anisoMode;
		}
		
		if ( shouldEnableDynamicBatching != Graphics.enableDynamicBatching )
		{
			Graphics.enableDynamicBatching = shouldEnableDynamicBatching;
		}

		if ( Shader.globalMaximumLOD != (int)globalShaderLOD )
		{
			Shader.globalMaximumLOD = (int)globalShaderLOD;
		}
		
		// enable full lighting on gpu's that don't need the power saving..
		ShaderSetupHelper.EnableKeyword("FULL_FILLRATE", AllowFullFillrate ); 
		
		// and save on per pixel ops for gpu's that need to save more..
		ShaderSetupHelper.EnableKeyword("SAVE_FILLRATE", !AllowFullFillrate ); 
		
		// disable / enable effects..
		ShaderSetupHelper.EnableKeyword("ENCODE_DEPTH_IN_ALPHA", AllowDOF ); 
		ShaderSetupHelper.EnableKeyword("NO_DEPTH", !AllowDOF ); 
	}


	private void SetCPUSettings()
	{
		/****************************************************************/
		/* Per CPU config for MVP..
		/****************************************************************/
		MaxDCsForPlatform	= 120;
		BlendWeights nbw = NumBlendWeights_Default;
		AllowBlingCPU = AllowBlingCPU_Default;
		
		switch ( Cpu )
		{
		case CPUPower.Medium:
		case CPUPower.MediumDual:
		case CPUPower.Low:
			{
				nbw = BlendWeights.OneBone;
				AllowBlingCPU = false;
				MaxDCsForPlatform	= 60;
				AIUpdateInterval = AIUpdateInterval_Simple;
				break;
			}
		case CPUPower.HighQuad:
		case CPUPower.HighDual:
		case CPUPower.High:
			{
				if ( Gpu == GPUType.SGX540 || Gpu == GPUType.Mali400MP4 || Gpu == GPUType.Mali400MP4_2x || IsTegra )
				{
					AllowBlingCPU = false;
					if (IsTegra3)
					{
						MaxDCsForPlatform	= 250;
					}
				}
				break;
			}
		}
		
		int frameRateLimit = -1;
		if ( Device == DeviceSKU.iPad3 )
		{
			// 30 Hz max due to visible weirdness with layering / offsetting
			frameRateLimit = 30;
		}
		else
		{
			frameRateLimit = maxReleaseFPS;
		}

		Application.targetFrameRate = frameRateLimit;
		
		if ( QualitySettings.blendWeights != nbw )
		{
			QualitySettings.blendWeights = nbw;
		}		
	}	
	
	private void SetMemorySettings()
	{
		int masterTextureLimit = QualitySettings.masterTextureLimit;

		/****************************************************************/
		/* Handle memory related issues..
		/****************************************************************/

		if ( Ram < 512 || VerticalResolution <= 600 )
		{
			masterTextureLimit = 1;
		}

		if ( Ram <= 512 )
		{
			AllowScreenCaptureFX = false;
		}
		
		// Apply texture limit reduction.
		if ( masterTextureLimit != QualitySettings.masterTextureLimit && AllowTextureLimitReduction )
		{
			QualitySettings.masterTextureLimit = masterTextureLimit;
			Debug.LogWarning("***BE CAREFUL!*** Changing 'QualitySettings.masterTextureLimit' on Android if there are already textures loaded can be VERY SLOW!!! It is only advisable when PQS is initialised" +
							 " before any graphical scene is loaded, ie. in a full build when the IntroVideo is used.");
		}
	}
	
	private void SetMobileSettings()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void SetForScene()
	{
		/*****************************************************/
		/* Enable / Disable PostFX etc
		/******************************************************/
		if ( !AllowFog )
		{
			RenderSettings.fog = false;
		}

		/*****************************************************/
		/* Find and kill Off blings
		/*******************************************************/	
		if ( !AllowBlingCPU)
		{
			DisableObjectsWithTag("BlingCPU");
		}
			
		if ( !AllowBlingFillrate )
		{
			DisableObjectsWithTag("BlingFillrate");
		}
		
		System.GC.Collect();
	}
	
		#region Load Time Settings

	public void SetShadowMode(CharacterShadowMode mode)
	{
		AllowedCharacterShadowMode = mode;
		
		switch (mode)
		{
		case CharacterShadowMode.Off:
			SetRealtimeShadows(false);
			SetBlobShadows(false);
			break;
		case CharacterShadowMode.Blob:
			SetRealtimeShadows(false);
			SetBlobShadows(true);
			break;
		case CharacterShadowMode.Realtime:
		case CharacterShadowMode.RealtimeBlur:
			SetRealtimeShadows(true);
			SetBlobShadows(false);
			break;
		}
	}
	
	private void SetRealtimeShadows(bool on)
	{
		CharacterShadowCreator xTemp = FindObjectOfType(typeof(CharacterShadowCreator)) as CharacterShadowCreator;
		if (xTemp != null)
		{
			if (on)
				xTemp.TurnOn();
			else
				xTemp.TurnOff();
		}
	}
	
	private void SetBlobShadows(bool on)
	{
		BsBlobShadowController[] rTemp = FindObjectsOfType(typeof(BsBlobShadowController)) as BsBlobShadowController[];
		if (rTemp != null)
		{
			for (int i = 0; i < rTemp.Length; i++)
			{
				if (on)
					rTemp[i].TurnOn();
				else
					rTemp[i].TurnOff();
			}
		}
	}
	
	#endregion
}
