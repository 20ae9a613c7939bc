// The start's content client settings: where the game's content client finds its server (the
// stand-in in stubs/CmsServer) and the key both share, which the client holds in its two download
// buffers.
//   dotnet run --project stubs/CmsServer -- --packages stubs/CmsServer/packages --key local-content-key --port 8765
// starts a server where the host looks by default; `--cms ADDRESS` points the host elsewhere.
using System;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class Cms
	{
		public const string DefaultKey = "local-content-key";

		// The shared key as text; its UTF-8 bytes are the key (the server's --key takes the same text).
		public static string Key = DefaultKey;

		public static byte[] KeyBytes
		{
			get { return Encoding.UTF8.GetBytes(Key); }
		}

		// The client's serialized settings as the persistent prefab holds them: the server address
		// and the key, split over the two download buffers the client joins again.
		public static void Configure(SyberioCMSClient cms)
		{
			cms.ServerAddress = Boot.CmsServerAddress;
			byte[] key = KeyBytes;
			int half = key.Length / 2;
			cms.DownloadBuffer1 = new byte[half];
			cms.DownloadBuffer2 = new byte[key.Length - half];
			Array.Copy(key, 0, cms.DownloadBuffer1, 0, half);
			Array.Copy(key, half, cms.DownloadBuffer2, 0, key.Length - half);
		}
	}
}
