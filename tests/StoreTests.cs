using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Evrerel;
using Evrerel.Network;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class StoreTests
	{
		static string TempDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), "storetests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static void StepUntil(Func<bool> done)
		{
			for (int i = 0; i < 1000 && !done(); i++)
			{
				Engine.Step();
				Thread.Sleep(2);
			}
			Assert.True(done());
		}

		// Fetches url to path through the loader as a store entry does; returns the last progress.
		static long Fetch(string url, string path, List<RemoteFile.LoadStatus> results)
		{
			long progress = -1;
			RemoteFileLoader.RemoteFileAdded += Register;
			RemoteFileLoader.Instance.CreateRemoteFile(url, path);
			RemoteFileLoader.RemoteFileAdded -= Register;
			RemoteFileLoader.Instance.StartFileProcessing(path, "Item");
			StepUntil(() => results.Count > 0);
			return progress;

			void Register(string local)
			{
				RemoteFileLoader.Instance.RegisterDelegates("Item", local, (bytes, p) => progress = bytes, (status, p) => results.Add(status));
			}
		}

		[Fact]
		public void BillingAnswersUnpaidAndOnlyATestGrantReportsAPurchase()
		{
			Engine.Reset();
			var purchases = new List<string>();
			string[] restored = null;
			string price = null;
			Billing.BillingPurchaseResult onPurchase = (id, result) => purchases.Add(id + " " + result);
			Billing.BillingRestoredItems onRestore = ids => restored = ids;
			Billing.BillingItemUpdated onDetails = (id, p) => price = p;
			Billing.Instance.onPurchaseResult += onPurchase;
			Billing.Instance.onRestoredItems += onRestore;
			Billing.Instance.onBillingItemUpdated += onDetails;

			Billing.Instance.getItemDetail("slw.hdmars");
			Billing.Instance.purchaseItem("slw.hdmars");
			Billing.Instance.restoreItems();
			GooglePlayBilling.GrantPurchase("slw.satellites");

			Billing.Instance.onPurchaseResult -= onPurchase;
			Billing.Instance.onRestoredItems -= onRestore;
			Billing.Instance.onBillingItemUpdated -= onDetails;
			Assert.Equal(new[] { "slw.hdmars BillingUnavailable", "slw.satellites Purchased" }, purchases);
			Assert.Empty(restored);
			Assert.Equal(GooglePlayBilling.Price, price);
		}

		[Fact]
		public void ContentDownloadsFromTheLocalServerFolderResumesAndUnzips()
		{
			Engine.Reset();
			var server = TempDir();
			var storage = TempDir();
			var zip = Path.Combine(server, "Mars.zip");
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(archive.CreateEntry("Mars/surface.txt").Open()))
				writer.Write(new string('x', 200000));
			var local = Path.Combine(storage, "Mars.zip");
			var bytes = File.ReadAllBytes(zip);
			File.WriteAllBytes(local, bytes.Take(1000).ToArray());

			var results = new List<RemoteFile.LoadStatus>();
			long progress = Fetch(new Uri(zip).AbsoluteUri, local, results);
			Assert.Equal(RemoteFile.LoadStatus.Complete, results.Single());
			Assert.Equal(bytes.Length, progress);
			Assert.Equal(bytes, File.ReadAllBytes(local));

			bool extracted = false;
			ThreadedExtractor.Extract(local, Path.Combine(storage, "HDmars"), ThreadedExtractor.ExtractMode.FolderMode, () => extracted = true);
			StepUntil(() => extracted);
			Assert.Equal(200000, new FileInfo(Path.Combine(storage, "HDmars", "Mars", "surface.txt")).Length);
		}

		[Fact]
		public void MissingContentInterruptsAndABadZipNeverReportsExtracted()
		{
			Engine.Reset();
			var dir = TempDir();
			var results = new List<RemoteFile.LoadStatus>();
			Fetch(new Uri(Path.Combine(dir, "absent.zip")).AbsoluteUri, Path.Combine(dir, "local.zip"), results);
			Assert.Equal(RemoteFile.LoadStatus.Interrupted, results.Single());
			Assert.False(RemoteFileLoader.Instance.IsLoadingAnyFile("Item"));

			File.WriteAllText(Path.Combine(dir, "bad.zip"), "not a zip");
			bool extracted = false;
			ThreadedExtractor.Extract(Path.Combine(dir, "bad.zip"), Path.Combine(dir, "out"), ThreadedExtractor.ExtractMode.FolderMode, () => extracted = true);
			Engine.Run(30);
			Assert.False(extracted);
		}

		[Fact]
		public void StorePrefsRefreshOnlyWhenTheServerCopyIsNewer()
		{
			Engine.Reset();
			var dir = TempDir();
			var remote = Path.Combine(dir, "store_prefs.json");
			var local = Path.Combine(dir, "store_prefs.json_t");
			File.WriteAllText(remote, "{\"Tabs\":[]}");
			var statuses = new List<DownloadFile.DownloadStatus>();
			Action<DownloadFile.DownloadStatus> done = statuses.Add;

			DownloadFile.LoadWithDate(new Uri(remote), local, done, false);
			StepUntil(() => statuses.Count == 1);
			DownloadFile.LoadWithDate(new Uri(remote), local, done, false);
			StepUntil(() => statuses.Count == 2);
			DownloadFile.LoadWithDate(new Uri(Path.Combine(dir, "absent.json")), local, done, false);
			StepUntil(() => statuses.Count == 3);

			Assert.Equal(new[] { DownloadFile.DownloadStatus.Success, DownloadFile.DownloadStatus.NotModified, DownloadFile.DownloadStatus.Error }, statuses);
			Assert.Equal("{\"Tabs\":[]}", File.ReadAllText(local));
		}

		// An inappID missing from the catalogue counts as owned, so every gated id must be listed;
		// AppOfTheDay and the subscribe unlock would make items free.
		[Fact]
		public void ShippedCatalogueListsEveryGatedIdAndNothingUnlocksForFree()
		{
			var store = Path.Combine(Application.streamingAssetsPath, "Store");
			var entries = JsonDocument.Parse(File.ReadAllText(Path.Combine(store, TuneStore.StoreFileName))).RootElement.GetProperty("StoreEntries");
			var ids = entries.EnumerateArray().Select(e => e.GetProperty("inappID").GetString()).ToList();
			var gated = new[] { "FullVersion", "Satellites", "HDearth", "HDmars", "HDmoon", "HDvenus" }
				.Concat(Enumerable.Range(1, 8).Select(n => "Movie0" + n)).Concat(Enumerable.Range(0, 6).Select(n => "Scene0" + n));
			Assert.Empty(gated.Except(ids));
			Assert.All(entries.EnumerateArray(), e => Assert.True(e.GetProperty("storeIDs").GetArrayLength() > 0));

			var prefs = File.ReadAllText(Path.Combine(store, TuneStore.StorePrefsName));
			Assert.DoesNotContain("AppOfTheDay", prefs);
			Assert.DoesNotContain("subscribe", prefs + File.ReadAllText(Path.Combine(store, TuneStore.StoreFileName)));
		}
	}
}
