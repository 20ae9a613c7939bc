// The start's developer scenes: "DevTools" holds the developers' tools as a test scene would
// (fly camera with hi-res screenshots, gesture test, input test, animation
// blender test, trace recorder), with the scene loader and the persistent prefab so it runs on its
// own; "LoadingScreenTest" holds a loading screen of its own (with the content client it reads its
// tips from) and its tester. The chapter holds
// the two tools that need a play scene: the notification bar test (notices show only where a
// scene controller runs) and the effect tester on an effect of its effect bank (Presentation).
using System;
using UnityEngine;

namespace Host
{
	public static class DevTools
	{
		public const string SceneName = "DevTools";
		public const string LoadingScreenScene = "LoadingScreenTest";
		public const GestureShape TestGesture = GestureShape.DemonBarrier1;
		public static readonly string[] BlendAnims = { "Idle", "Walk", "Run" };

		public static void Register()
		{
			Engine.RegisterScene(SceneName, BuildScene);
			Engine.RegisterScene(LoadingScreenScene, BuildLoadingScreenScene);
		}

		public static void BuildScene()
		{
			Boot.AddPersistentPrefabFactory();

			// The fly camera, which also takes the hi-res screenshots.
			GameObject camObject = Build.Object("DevCamera");
			camObject.tag = "MainCamera";
			camObject.transform.position = new Vector3(0f, 1f, -5f);
			Camera cam = camObject.AddComponent<Camera>();
			cam.fieldOfView = 60f;
			camObject.AddComponent<AudioListener>();
			camObject.AddComponent<FlyCam>();
			SyberioHiResScreenShots shots = camObject.AddComponent<SyberioHiResScreenShots>();
			shots.resWidth = 64;
			shots.resHeight = 48;

			Build.Child<GestureTest>("GestureTest", null).Gesture = TestGesture;

			InputTest input = Build.Child<InputTest>("InputTest", null);
			input.shownMouseTex = Texture("MouseUp");
			input.hiddenMouseTex = Texture("MouseDown");
			input.shownTouchTex = Texture("TouchUp");
			input.hiddenTouchTex = Texture("TouchDown");
			input.mousePosTex = Texture("MousePos");

			// A figure with three clips the blender test cycles through.
			GameObject figure = Build.Object("AnimBlenderTest");
			Animation anim = figure.AddComponent<Animation>();
			foreach (string name in BlendAnims)
			{
				AnimationClip clip = new AnimationClip();
				clip.name = name;
				clip.length = 1f;
				anim.AddClip(clip, name);
			}
			figure.AddComponent<AnimationBlender>();
			AnimBlenderTest blend = figure.AddComponent<AnimBlenderTest>();
			blend.anims = BlendAnims;
			blend.submit = true;
			blend.timeout = 0.5f;
			blend.blendTime = 0.25f;
			blend.loopAnim = true;

			// The trace recorder: a symbol quad facing the camera at the origin.
			TestClass trace = Build.Child<TestClass>("TraceRecorder", null);
			GameObject symbol = Build.Object("TraceSymbol");
			MeshFilter filter = symbol.AddComponent<MeshFilter>();
			Mesh quad = new Mesh();
			quad.name = "TraceQuad";
			quad.vertices = new Vector3[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f) };
			quad.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			quad.RecalculateBounds();
			filter.sharedMesh = quad;
			symbol.AddComponent<MeshRenderer>();
			trace.TraceSymbol = symbol;
		}

		// A loading screen with its panels, tip sprite and texts, the content client it reads its
		// tips from (with the quality settings the client reports), the localisation manager that
		// shows them in the locale, and the tester that pages its tips.
		public static void BuildLoadingScreenScene()
		{
			Build.Fill(Build.Child<PlatformQualitySettings>("PlatformQualitySettings", null), 2);
			SyberioCMSClient cms = Build.Child<SyberioCMSClient>("SyberioCMSClient", null);
			Build.Fill(cms, 2);
			Cms.Configure(cms);
			Build.Fill(Build.Child<SyberioLocalizationManager>("SyberioLocalizationManager", null), 2);
			// The camera sees the loading screen as the GUI camera does (orthographic, around it).
			Camera cam = Build.Child<Camera>("Camera", null);
			cam.gameObject.tag = "MainCamera";
			cam.orthographic = true;
			cam.orthographicSize = 1f;
			cam.nearClipPlane = -10f;
			GameObject go = Build.Object("LoadingScreen");
			BsLoadingScreen screen = go.AddComponent<BsLoadingScreen>();
			Build.Fill(screen, 2);
			screen.tipSprite = Hud.Sprite<SimpleSprite>("TipSprite", go.transform);
			screen.ChapterFade = Hud.Sprite<SimpleSprite>("ChapterFade", go.transform);
			screen.tipText = Hud.Text("TipText", go.transform, "");
			go.AddComponent<LoadingScreenTest>();
		}

		private static Texture2D Texture(string name)
		{
			Texture2D t = new Texture2D(32, 32);
			t.name = name;
			return t;
		}
	}
}
