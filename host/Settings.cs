// The start's settings: what the persistent prefab's game object holds for the save files
// (compression and encryption flags, the key material the save keys are built from), the post
// effects manager whose depth-of-field choice is saved with the player, and the settings menu (the
// pause menu's Options page, GUI prefab "GUI/BsSettingsMenu").
using System;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class Settings
	{
		public const string MenuPath = "GUI/BsSettingsMenu";

		// BsGame's serialized save options; the game writes plain JSON unless these ask for more.
		public static bool CompressSaves;
		public static bool EncryptSaves;

		// The key material the game builds its save keys from (SyberioGame.CameraHash followed by
		// CountersData, shifted by the device id).
		public static byte[] CameraHash = Encoding.UTF8.GetBytes("host-camera-hash");
		public static byte[] CountersData = Encoding.UTF8.GetBytes("host-counters-data");

		// The languages the menu offers, as the menu's toggles name them.
		public static readonly string[] Languages = { "English", "Français", "Italiano", "Deutsch", "日本語", "한국어", "Español" };

		public static void Register()
		{
			Persistent.AddGUI(MenuPath, BuildMenu);
		}

		public static void ConfigureGame(BsGame game)
		{
			game.CameraHash = (byte[])CameraHash.Clone();
			game.CountersData = (byte[])CountersData.Clone();
			Chapter.SetPrivate(game, "compressPlayerState", CompressSaves);
			Chapter.SetPrivate(game, "encryptPlayerState", EncryptSaves);
		}

		// The persistent prefab's post effects manager (its settings are saved with the player's).
		public static void AddToPersistent(GameObject root)
		{
			SyberioPostFXManager postFx = Build.Child<SyberioPostFXManager>("SyberioPostFXManager", root.transform);
			Build.Fill(postFx, 0);
		}

		// ---------------------------------------------------------------- the settings menu

		// The Options page: volume sliders, the option rows of the scroll list (each a label and a
		// toggle), the language toggles and the clear-data, quit and feedback buttons. Labels are
		// localized texts holding #KEY# markers.
		public static GameObject BuildMenu()
		{
			GameObject root = Build.Object("SettingsMenu");
			root.AddComponent<UIPanel>();
			AudioSource click = root.AddComponent<AudioSource>();
			click.playOnAwake = false;
			click.clip = (AudioClip)Resources.Load("Audio/GUI/OptionClick", typeof(AudioClip));
			SyberioAudioSource audio = root.AddComponent<SyberioAudioSource>();
			audio.AudioSource = click;
			BsSettingsMenu menu = root.AddComponent<BsSettingsMenu>();
			menu.ChildPanels = new UIPanel[0];
			Transform t = root.transform;
			Label("Heading", t, "#OPTIONS_HEADING#", 0f, 0.9f);

			// The sliders and the option rows (a toggle high each, six at most) sit under the pause
			// menu's page buttons and its RETURN button, which reach down to y 0.425.
			menu.sliderMusicVolume = Slider("MusicSlider", t, "#OPTIONS_MUSIC_VOLUME#", 0.3f);
			menu.sliderSFXVolume = Slider("SfxSlider", t, "#OPTIONS_SFX_VOLUME#", 0.15f);
			menu.sliderCutsceneVolume = Slider("CutsceneSlider", t, "#OPTIONS_CUTSCENE_VOLUME#", 0f);

			menu.scrollOptions = Build.Child<UIScrollList>("OptionsList", t);
			menu.scrollOptions.orientation = UIScrollList.ORIENTATION.VERTICAL;
			menu.scrollOptions.viewableArea = new Vector2(4f, 0.6f);
			menu.scrollOptions.transform.localPosition = new Vector3(0f, -0.4f, 0f);
			// The rows start under the menu; the menu's Start moves them into the list.
			menu.contInvert = Row("InvertRow", t, "#OPTIONS_INVERT_Y#", out menu.tglInvert);
			menu.contNavArrow = Row("NavArrowRow", t, "#OPTIONS_NAV_ARROW#", out menu.tglNav);
			menu.contSubs = Row("SubtitlesRow", t, "#OPTIONS_SUBTITLES#", out menu.tglSubs);
			menu.contDof = Row("DofRow", t, "#OPTIONS_DOF#", out menu.tglDof);
			menu.contStorm = Row("StormRow", t, "#OPTIONS_STORM#", out menu.tglStorm);
			menu.cont2h = Row("TwoHandRow", t, "#OPTIONS_TWO_HAND#", out menu.tgl2h);
			UIStateToggleBtn unused;
			menu.contLookSensitivity = Row("LookSensitivityRow", t, "#OPTIONS_LOOK_SENSITIVITY#", out unused);

			GameObject languages = Build.Object("Languages", t);
			languages.transform.localPosition = new Vector3(0f, -0.8f, 0f);
			Label("LanguageLabel", languages.transform, "#OPTIONS_LANGUAGE#", -1f, 0f);
			UIStateToggleBtn[] toggles = new UIStateToggleBtn[Languages.Length];
			for (int i = 0; i < Languages.Length; i++)
			{
				toggles[i] = Toggle("Language" + i, languages.transform, 0.3f * i - 0.6f, 0f);
				Text("Label", toggles[i].transform, Languages[i]);
			}
			menu.tglEn = toggles[0];
			menu.tglFr = toggles[1];
			menu.tglIt = toggles[2];
			menu.tglDe = toggles[3];
			menu.tglJp = toggles[4];
			menu.tglKr = toggles[5];
			menu.tglEs = toggles[6];

			// The bottom row, on the screen under the language toggles. The menu slides the feedback
			// button to local x -0.216 in its group, which puts it at x 0.5, right of Quit.
			menu.btnClearData = Button("ClearDataButton", t, "#OPTIONS_CLEAR_DATA#", -0.5f, -0.92f);
			menu.btnQuit = Button("QuitButton", t, "#OPTIONS_QUIT#", 0f, -0.92f);
			GameObject feedback = Build.Object("Feedback", t);
			feedback.transform.localPosition = new Vector3(0.716f, 0f, 0f);
			menu.btnFeedback = Button("FeedbackButton", feedback.transform, "#OPTIONS_FEEDBACK#", -0.216f, -0.92f);
			return root;
		}

		// A localized label: its text is the serialized #KEY# source the component keeps.
		private static SyberioLocalizedSpriteText Label(string name, Transform parent, string key, float x, float y)
		{
			GameObject go = Build.Object(name, parent);
			go.transform.localPosition = new Vector3(x, y, 0f);
			go.AddComponent<MeshRenderer>();
			SyberioLocalizedSpriteText label = go.AddComponent<SyberioLocalizedSpriteText>();
			label.characterSize = 0.05f;
			label.text = key;
			return label;
		}

		private static SpriteText Text(string name, Transform parent, string text)
		{
			GameObject go = Build.Object(name, parent);
			go.AddComponent<MeshRenderer>();
			SpriteText label = go.AddComponent<SpriteText>();
			label.characterSize = 0.05f;
			label.text = text;
			return label;
		}

		private static UISlider Slider(string name, Transform parent, string key, float y)
		{
			Label(name + "Label", parent, key, -1f, y);
			UISlider slider = Build.Child<UISlider>(name, parent);
			slider.transform.localPosition = new Vector3(0.3f, y, 0f);
			slider.width = 1f;
			slider.height = 0.1f;
			BoxCollider box = slider.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(1f, 0.1f, 0.01f);
			return slider;
		}

		private static UIStateToggleBtn Toggle(string name, Transform parent, float x, float y)
		{
			UIStateToggleBtn toggle = Build.Child<UIStateToggleBtn>(name, parent);
			toggle.transform.localPosition = new Vector3(x, y, 0f);
			toggle.width = 0.2f;
			toggle.height = 0.1f;
			BoxCollider box = toggle.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(0.2f, 0.1f, 0.01f);
			return toggle;
		}

		// An option row for the scroll list: its label and its on/off toggle.
		private static UIListItemContainer Row(string name, Transform parent, string key, out UIStateToggleBtn toggle)
		{
			UIListItemContainer row = Build.Child<UIListItemContainer>(name, parent);
			Label("Label", row.transform, key, -1f, 0f);
			toggle = Toggle("Toggle", row.transform, 0.8f, 0f);
			return row;
		}

		private static UIButton3D Button(string name, Transform parent, string key, float x, float y)
		{
			UIButton3D button = Build.Child<UIButton3D>(name, parent);
			button.transform.localPosition = new Vector3(x, y, 0f);
			BoxCollider box = button.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(0.4f, 0.12f, 0.01f);
			Label("Label", button.transform, key, 0f, 0f);
			return button;
		}
	}
}
