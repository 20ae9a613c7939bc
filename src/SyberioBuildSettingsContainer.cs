/*
 * Holds per-product build settings on a component so they can be edited and stored with a scene or
 * prefab: prefabs to include, product identity, service configuration, script defines, the scene
 * list, Android signing and TapJoy values.
 */
using UnityEngine;

public class SyberioBuildSettingsContainer : MonoBehaviour {
	[System.Serializable]
	public class SyberioBuildSettings {
		[System.Serializable]
		public class SceneInfo {
			public string Name;
			public bool Enabled = false;
		}
		[System.Serializable]
		public class AndroidSigning {
			public bool sign = false;
			public string keystoreName;
			public string keystorePassword;
			public string keyAlias;
			public string keyPassword;
		}
		[System.Serializable]
		public class TapJoySettings {
			public SyberioTapJoyManager ManagerPrefab;
			public string AppId;
			public string SecretKey;
			public string[] CurrencyIds;
		}

		public SyberioGame GamePrefab = null;
		public string ProductName;
		public string Version;
		public string Identifier;
		public string AESKey;
		public SyberioDebugMenu DebugMenuPrefab = null;
		public bool AllowDebug;
		public SyberioCMSClient CMSClientPrefab = null;
		public string CMSServerAddress = null;
		public string CMSProductId = null;
		public string[] CMSProductLabels = null;
		public SyberioIAPManager IAPManagerPrefab = null;
		public string GooglePlayPublicKey = null;
		/// <summary>
		/// Script define symbols.
		/// </summary>
		public string[] Defines = null;
		public SceneInfo[] Scenes = null;
		public bool DevelopmentBuild = false;
		public AndroidSigning androidSigning;
		public TapJoySettings TapJoy;
	};

	/// <summary>
	/// Created inline, so a newly added component never has null settings.
	/// </summary>
	public SyberioBuildSettings BuildSettings = new SyberioBuildSettings();
}
