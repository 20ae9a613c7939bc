/*
 * Tests the game's content-server client against a real local server. Each test starts a
 * `LocalServer` first, so the game it boots talks to that server, and then drives a `GameRun` and
 * checks two sides. One side is the order of requests the server logged, through `Actions`. The
 * other is the game state that follows from them: packages, gold, receipts and hack flags. Two
 * tests reuse one data folder across two runs, so the second boot sees what the first one cached
 * or saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CmsTests
	{
		// A content server on a free loopback port serving a packages folder of the test's own, with
		// the host pointed at it; everything is put back when disposed.
		private sealed class LocalServer : IDisposable
		{
			public readonly CmsServer Server;
			public readonly string Packages;
			private readonly string oldAddress;

			public LocalServer()
			{
				// A fresh folder name per instance lets tests nest two servers, or run side by
				// side, without sharing package files.
				Packages = Path.Combine(Path.GetTempPath(), "cms-packages-" + Guid.NewGuid().ToString("N"));
				Directory.CreateDirectory(Packages);
				Server = new CmsServer(Packages, Cms.KeyBytes);
				Server.Start();
				// The old address is kept so `Dispose` can put it back. A second `LocalServer`
				// built inside a first one saves the first one's address.
				oldAddress = Boot.CmsServerAddress;
				Boot.CmsServerAddress = Server.BaseAddress;
			}

			// A package folder with one file, at a version newer than the built-in package list's.
			public void AddPackage(string name, string file, string text, string version = "1.1")
			{
				Directory.CreateDirectory(Path.Combine(Packages, name));
				File.WriteAllText(Path.Combine(Packages, name, file), text);
				// The version sits in a `.json` beside the folder, not inside it, so the server
				// sees the package folder and its metadata as separate files.
				File.WriteAllText(Path.Combine(Packages, name + ".json"), "{\"Version\": \"" + version + "\"}");
			}

			public List<string> Actions
			{
				// Requests come back in the order the server logged them, which lets tests compare
				// prefixes with `Take`.
				get { return Server.Requests.Select(r => r.Action).ToList(); }
			}

			public void Dispose()
			{
				// The address is restored before the server stops, so nothing started after
				// disposal is pointed at a dead port by this instance.
				Boot.CmsServerAddress = oldAddress;
				Server.Dispose();
				Directory.Delete(Packages, true);
			}
		}

		private static string Resource(string path)
		{
			return File.ReadAllText(Path.Combine(Engine.ResourcesRoot, path));
		}

		// The gameplay settings as shipped, with the gold count the game takes for hacked changed.
		private static string SettingsWithReasonableGold(int gold)
		{
			string settings = Resource("Settings/gameplaySettings.txt");
			string changed = System.Text.RegularExpressions.Regex.Replace(settings, "\"ReasonableGold\"\\s*:\\s*\\d+", "\"ReasonableGold\": " + gold);
			// This fails the test when the regex matched nothing, rather than serving unchanged
			// settings and passing for the wrong reason.
			Assert.NotEqual(settings, changed);
			return changed;
		}

		private static string ReadAll(Stream stream)
		{
			// Disposing the reader also closes the stream it was handed.
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		private static void WaitForSync(GameRun run)
		{
			// This keeps running frames until the client exists, is idle and the main menu is up,
			// and fails after 5 seconds. The extra half second lets work that follows the sync
			// land before the asserts.
			Assert.True(Engine.RunUntil(() => SyberioCMSClient.InstanceExists && !SyberioCMSClient.Instance.IsBusy && BsMainMenu.InstanceExists, 5f, Program.FrameTime));
			run.Wait(0.5f);
		}

		private static SyberioSerializableDictionary<string, DateTime> PendingReceipts()
		{
			// This reads a non-public field by reflection. If it is renamed, `GetField` returns
			// null and the cast below throws instead of returning an empty list.
			FieldInfo field = typeof(BSPlayerStats).GetField("serializableStats", BindingFlags.Instance | BindingFlags.NonPublic);
			return ((BSPlayerStats.SerializableData)field.GetValue(BSPlayerStats.Instance)).nonValidatedIapReceipts;
		}

		[Fact]
		public void J6_SyncDownloadsPackagesThatAreServedBeforeResources()
		{
			using (LocalServer local = new LocalServer())
			{
				// If the shipped file doesn't contain exactly `"StartingGold": 1000`, `Replace`
				// changes nothing and the 2500 assert below fails.
				local.AddPackage("Settings", "gameplaySettings.txt", SettingsWithReasonableGold(1234).Replace("\"StartingGold\": 1000", "\"StartingGold\": 2500"));
				List<SyberioCMSClient.State> states = new List<SyberioCMSClient.State>();
				using (GameRun run = new GameRun())
				{
					// The main menu's persistent prefab holds the client.
					Assert.True(Engine.RunUntil(() => SyberioCMSClient.InstanceExists, 2f, Program.FrameTime));
					// The handler is added only once the client exists, so states it passed
					// through before this line are not in the list.
					SyberioCMSClient.Instance.OnStateChange += state => states.Add(state);
					WaitForSync(run);
					SyberioCMSClient cms = SyberioCMSClient.Instance;
					Assert.Equal(SyberioCMSClient.State.UpToDate, cms.CurrentState);
					Assert.Equal(new[] { "hS", "fPL", "fP" }, local.Actions.Take(3));
					Assert.Equal(new[]
					{
						SyberioCMSClient.State.FetchPackageList, SyberioCMSClient.State.Invalid, SyberioCMSClient.State.ValidatePackages,
						SyberioCMSClient.State.FetchPackage, SyberioCMSClient.State.ValidatePackages,
						SyberioCMSClient.State.UpToDate,
					}, states);

					// The package lies unzipped in the client's data folder and is read before the
					// Resources file; a file no package holds still comes from Resources.
					Assert.True(File.Exists(Path.Combine(SyberioCMSClient.DataPath, "Settings", "gameplaySettings.txt")));
					Assert.Equal(1234, BsGame.Instance.GameplaySettings.MiscSettings.ReasonableGold);
					// A new player's purse is the served settings' (the stats wait for the sync).
					Assert.Equal(2500, BSPlayerStats.Instance.Gold);
					Assert.Equal(Resource("Settings/chapterRankSettings.txt"), ReadAll(cms.GetCachedFile("Settings", "chapterRankSettings.txt", "Settings/chapterRankSettings")));

					Exception ex;
					// The sync result is also written to disk, and `Load` reads back that saved
					// record.
					SyberioCMSClient.SerializableData record = SyberioCMSClient.SerializableData.Load(out ex);
					Assert.Null(ex);
					Assert.Equal(SyberioCMSClient.State.UpToDate, record.LastSyncResult);
				}
			}
		}

		[Fact]
		public void J6_OfflineStartServesThePackagesOfTheLastSync()
		{
			// Both runs use this data folder, so the second one finds the packages the first one
			// downloaded.
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-cms-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (LocalServer local = new LocalServer())
				{
					local.AddPackage("Settings", "gameplaySettings.txt", SettingsWithReasonableGold(4321));
					local.AddPackage("Localization", "strings.en.txt", Resource("Localization/strings.en.txt").Replace("\"Music\"", "\"Server music\""));
					using (GameRun run = new GameRun(dataDir: dir))
					{
						WaitForSync(run);
						Assert.Equal(SyberioCMSClient.State.UpToDate, SyberioCMSClient.Instance.CurrentState);
					}
				}

				// The server is gone: the handshake fails and the cached packages are unpacked again,
				// before the strings are reloaded on the state change.
				using (GameRun run = new GameRun(dataDir: dir))
				{
					WaitForSync(run);
					Assert.Equal(SyberioCMSClient.State.Error, SyberioCMSClient.Instance.CurrentState);
					Assert.Equal(4321, BsGame.Instance.GameplaySettings.MiscSettings.ReasonableGold);
					Assert.Equal("Server music", SyberioLocalizationManager.SLocalizeString("#OPTIONS_MUSIC_VOLUME#"));
					Exception ex;
					Assert.Equal(SyberioCMSClient.State.Error, SyberioCMSClient.SerializableData.Load(out ex).LastSyncResult);
				}
			}
			finally
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		[Fact]
		public void J6_HandshakeRedirectIsFollowed()
		{
			// `first` is built second, so the game's address points at it. Disposal runs in
			// reverse: `first` restores `target`'s address, then `target` restores the original
			// one.
			using (LocalServer target = new LocalServer())
			using (LocalServer first = new LocalServer())
			{
				target.AddPackage("Settings", "gameplaySettings.txt", SettingsWithReasonableGold(777));
				first.Server.RedirectAddress = target.Server.BaseAddress;
				using (GameRun run = new GameRun())
				{
					WaitForSync(run);
					Assert.Equal(SyberioCMSClient.State.UpToDate, SyberioCMSClient.Instance.CurrentState);
					// Only the handshake reaches `first`. Every later request must have gone to
					// the redirect target.
					Assert.Equal(new[] { "hS" }, first.Actions);
					Assert.Equal(777, BsGame.Instance.GameplaySettings.MiscSettings.ReasonableGold);
				}
			}
		}

		[Fact]
		public void J6_EarnedOffersAreRedeemedAfterTheSync()
		{
			using (LocalServer local = new LocalServer())
			{
				// By the asserts below, the 300 must show up as gold and the 2 as spirit stones.
				local.Server.AddEarnedCurrency(0, 300);
				local.Server.AddEarnedCurrency(1, 2);
				using (GameRun run = new GameRun())
				{
					// The purse is read after the stats load but before the sync, so the
					// difference is exactly what the redemption added.
					Assert.True(Engine.RunUntil(() => BSPlayerStats.InstanceExists && BSPlayerStats.Instance.Initialized, 5f, Program.FrameTime));
					int gold = BSPlayerStats.Instance.Gold;
					int stones = BSPlayerStats.Instance.SpiritStones;
					WaitForSync(run);
					Assert.Contains("gEO", local.Actions);
					Assert.Equal(gold + 300, BSPlayerStats.Instance.Gold);
					Assert.Equal(stones + 2, BSPlayerStats.Instance.SpiritStones);
					Assert.True(local.Server.PendingOffers(SyberioUtils.DeviceId).IsEmpty);
				}
			}
		}

		// A purchase saved before the sync is sent for validation once the client is free: a valid
		// receipt leaves the pending list, an invalid one marks the install as hacked and reports it.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void J6_PendingReceiptIsValidatedAfterTheSync(bool accepted)
		{
			string dir = Path.Combine(Path.GetTempPath(), "game-tests-cms-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (GameRun run = new GameRun(dataDir: dir))
				{
					run.Wait(1f);
					// Each `WaitForTasks` lets the queued disk writes finish inside this run, so
					// the next run in the same folder reads the saved profile and the pending
					// receipt.
					BSPlayerStats.Instance.Save(true);
					BsGame.Instance.AsyncDiskQueue.WaitForTasks();
					BSPlayerStats.Instance.QueueSaveCurrency(BsIAP.Gold, 500, "{\"productId\":\"gold_small\",\"orderId\":\"order-1\"}", "receipt-signature");
					BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				}
				// The server starts only after the purchase is stored, so the receipt can first be
				// checked during the second run's sync.
				using (LocalServer local = new LocalServer())
				{
					if (accepted)
					{
						// Without this call the server rejects the receipt, which is the case
						// `accepted == false` tests.
						local.Server.AcceptReceipt("{\"productId\":\"gold_small\",\"orderId\":\"order-1\"}", "receipt-signature");
					}
					using (GameRun run = new GameRun(dataDir: dir))
					{
						WaitForSync(run);
						Assert.Contains("vGPS", local.Actions);
						// Pending receipts are keyed by signature, not by the receipt text.
						Assert.Equal(!accepted, PendingReceipts().ContainsKey("receipt-signature"));
						Assert.Equal(!accepted, BSPlayerStats.Instance.IsHacked);
						Assert.Equal(!accepted, local.Server.HackReports.Any(r => r.DeviceUniqueId == SyberioUtils.DeviceId));
					}
				}
			}
			finally
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		// More gold than the settings call reasonable is reported as a hack after the sync, and the
		// server then answers later handshakes with IsHacked.
		[Fact]
		public void J6_UnreasonableGoldIsReportedAsHack()
		{
			using (LocalServer local = new LocalServer())
			{
				// The new player's starting purse is above 100, so the first check after the sync
				// counts as unreasonable.
				local.AddPackage("Settings", "gameplaySettings.txt", SettingsWithReasonableGold(100));
				using (GameRun run = new GameRun())
				{
					WaitForSync(run);
					Assert.True(BSPlayerStats.Instance.Gold > 100);
					Assert.Contains("rH", local.Actions);
					Assert.True(BSPlayerStats.Instance.IsHacked);
					Assert.True(local.Server.IsDeviceHacked(SyberioUtils.DeviceId));
				}
			}
		}

		[Fact]
		public void J6_SaveDataUploadReachesTheServer()
		{
			// The server is set up before the run so the booted game uses its address. Disposal
			// stops the run first.
			using (LocalServer local = new LocalServer())
			using (GameRun run = new GameRun())
			{
				WaitForSync(run);
				// Saving and flushing first makes sure `PlayerStats.json` exists on disk to go
				// into the archive.
				BSPlayerStats.Instance.Save(true);
				BsGame.Instance.AsyncDiskQueue.WaitForTasks();
				SyberioCMSClient.Instance.UploadAllSaveData("support.zip");
				run.Wait(0.5f);
				// `Single` also asserts that exactly one upload arrived.
				CmsUploadedFile upload = local.Server.UploadedFiles.Single();
				Assert.Equal("support.zip", upload.FileName);
				using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(upload.StoredPath))
				{
					// `EndsWith` allows the entry to sit under a folder path inside the zip.
					Assert.Contains(zip.EntryFileNames, name => name.EndsWith("PlayerStats.json"));
				}
			}
		}
	}
}
