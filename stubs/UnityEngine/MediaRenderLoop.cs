// Stand-in for the Unity engine: the render step of a frame. Nothing is drawn; the scripts get the
// calls a render gives them, in Unity's order: for each live camera by depth (Camera.current set)
// OnPreCull and OnPreRender on the camera's object, OnWillRenderObject on each object with a visible
// renderer in the camera's culling mask, OnPostRender on the camera's object; then OnGUI once.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class RenderLoop
	{
		internal static void Render()
		{
			Camera[] cameras = Camera.allCameras;
			GameObject[] live = GameObject.AllLive.ToArray();
			try
			{
				foreach (Camera cam in cameras)
				{
					if (cam.m_Destroyed || !cam.enabled || cam.m_GameObject is null || !cam.m_GameObject.activeInHierarchy)
					{
						continue;
					}
					Camera.SetupCurrent(cam);
					Send(cam.m_GameObject, "OnPreCull");
					Send(cam.m_GameObject, "OnPreRender");
					foreach (GameObject go in live)
					{
						if (!go.m_Destroyed && go.IsRunning && (cam.cullingMask & (1 << go.layer)) != 0 && HasVisibleRenderer(go))
						{
							Send(go, "OnWillRenderObject");
						}
					}
					Send(cam.m_GameObject, "OnPostRender");
				}
			}
			finally
			{
				Camera.SetupCurrent(null);
			}
			// The labels of this frame's GUI pass replace the last frame's.
			GUI.HostLabels.Clear();
			foreach (GameObject go in live)
			{
				if (!go.m_Destroyed && go.IsRunning)
				{
					Send(go, "OnGUI");
				}
			}
		}

		static bool HasVisibleRenderer(GameObject go)
		{
			foreach (Component c in go.m_Components)
			{
				Renderer r = c as Renderer;
				if (!(r is null) && !r.m_Destroyed && r.isVisible)
				{
					return true;
				}
			}
			return false;
		}

		// Calls the no-argument method of that name on the enabled scripts of an active object.
		static void Send(GameObject go, string name)
		{
			if (go.m_Destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb is null || mb.m_Destroyed || !mb.enabled || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (MethodInfo m in Messages.Methods(mb.GetType(), name))
				{
					if (m.GetParameters().Length == 0)
					{
						Messages.Call(mb, m, null);
						break;
					}
				}
			}
		}
	}
}
