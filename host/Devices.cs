// The start's devices: what the engine stand-in reports for a named device (graphics device name,
// processor count, model), chosen with --device before boot. The names are the graphics chips the
// game's PlatformQualitySettings tells apart; each model is one that its device list knows.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class Devices
	{
		private static readonly Dictionary<string, string[]> known = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Tegra3", new[] { "NVIDIA Tegra 3", "4", "asus Nexus 7" } },
			{ "Tegra2", new[] { "NVIDIA Tegra 2", "2", "asus Transformer TF101" } },
			{ "Adreno205", new[] { "Adreno (TM) 205", "1", "Sony Ericsson R800x" } },
			{ "Adreno220", new[] { "Adreno (TM) 220", "2", "samsung SGH-I727" } },
			{ "Adreno225", new[] { "Adreno (TM) 225", "2", "samsung SGH-I747" } },
			{ "Adreno320", new[] { "Adreno (TM) 320", "4", "LGE Optimus G" } },
			{ "SGX540", new[] { "PowerVR SGX 540", "1", "samsung GT-I9000" } },
			{ "SGX544", new[] { "PowerVR SGX 544MP", "2", "Amazon KFJWI" } },
			{ "Mali400MP1", new[] { "Mali-400 MP", "1", "samsung GT-I8190" } },
			{ "Mali400MP4", new[] { "Mali-400 MP", "2", "samsung GT-I9100" } },
			{ "Mali400MP4_2x", new[] { "Mali-400 MP", "4", "samsung GT-I9300" } },
		};

		public static IEnumerable<string> Names
		{
			get { return known.Keys; }
		}

		// Sets what the engine reports for the named device; false for a name not in the list.
		public static bool Use(string name)
		{
			string[] device;
			if (name == null || !known.TryGetValue(name, out device))
			{
				return false;
			}
			SystemInfo.graphicsDeviceName = device[0];
			SystemInfo.processorCount = int.Parse(device[1]);
			SystemInfo.deviceModel = device[2];
			return true;
		}
	}
}
