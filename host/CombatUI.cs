// The start's combat GUIs, as GUI prefabs the GUI manager instantiates: the combat HUD and the
// quick-time event HUD with one symbol for each QTE gesture.
using System;
using UnityEngine;

namespace Host
{
	public static class CombatUI
	{
		// The QTE symbols, in GestureShape order (Symbol1 ...); the barrier glyphs follow them.
		public const int QTESymbolCount = (int)GestureShape.DemonBarrier1;

		public static void Register()
		{
			// Named as the pause menu knows it, to return to the world (a prefab takes its file's name).
			Persistent.AddGUI("GUI/CombatHUD", () => Persistent.BuildGUI(typeof(BsCombatHUD)));
			Persistent.AddGUI("GUI/" + typeof(BsQTEHUD).Name, BuildQTEHUD);
		}

		// The QTE HUD: a root with the occlusion plate, the timer, two cogs and the symbols; the
		// HUD parents the root to the UI camera when it starts.
		public static GameObject BuildQTEHUD()
		{
			GameObject go = Build.Object(typeof(BsQTEHUD).Name);
			go.AddComponent<UIPanel>();
			BsQTEHUD hud = go.AddComponent<BsQTEHUD>();
			hud.HUDRoot = Build.Object("QTEHUDRoot", go.transform);
			hud.OcclusionShape = Build.Child<MeshRenderer>("Occlusion", hud.HUDRoot.transform);
			hud.Timer = Build.Child<MeshRenderer>("Timer", hud.HUDRoot.transform);
			hud.Cogs = new Transform[] { Build.Object("CogLeft", hud.HUDRoot.transform).transform, Build.Object("CogRight", hud.HUDRoot.transform).transform };
			hud.FadeMaterials = new Material[] { new Material(Shader.Find("Transparent/Diffuse")) { name = "QTESymbolFade" } };
			hud.Symbols = new Transform[QTESymbolCount];
			for (int i = 0; i < QTESymbolCount; i++)
			{
				GameObject holder = Build.Object("SymbolHolder" + (i + 1), hud.HUDRoot.transform);
				QTEHUDSymbol symbol = Build.Child<QTEHUDSymbol>(((GestureShape)i).ToString(), holder.transform);
				symbol.gameObject.AddComponent<MeshRenderer>();
				hud.Symbols[i] = symbol.transform;
			}
			return go;
		}
	}
}
