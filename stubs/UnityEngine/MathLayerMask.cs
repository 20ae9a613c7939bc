// Stand-in for the Unity engine: LayerMask and the layer name table.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly string[] s_Names = CreateNames();

		int m_Mask;

		static string[] CreateNames()
		{
			string[] names = new string[32];
			for (int i = 0; i < 32; i++)
			{
				names[i] = "";
			}
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			return names;
		}

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask m = new LayerMask();
			m.m_Mask = intVal;
			return m;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= 32)
			{
				return "";
			}
			return s_Names[layer];
		}

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			for (int i = 0; i < 32; i++)
			{
				if (s_Names[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0)
				{
					mask |= 1 << l;
				}
			}
			return mask;
		}

		// Host: names a layer (the project's layer settings).
		public static void HostSetLayerName(int layer, string layerName)
		{
			if (layer >= 0 && layer < 32)
			{
				s_Names[layer] = layerName ?? "";
			}
		}
	}
}
