using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using jalrora.Class;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/// <summary>
	/// The site stand-in started on a loopback port, with HttpUtil pointed at it.
	/// </summary>
	public class SiteFixture : System.IDisposable
	{
		private readonly WebApplication app;

		public SiteFixture()
		{
			// Port 0 makes the OS choose a free port. The listener is stopped at once so the site
			// can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			app = Site.Create(port, Path.Combine(System.AppContext.BaseDirectory, "catalog"));
			// Waiting here means siteUri is only set once the server is listening.
			app.StartAsync().Wait();
			HttpUtil.siteUri = new System.Uri($"http://127.0.0.1:{port}/");
		}

		public void Dispose() => app.StopAsync().Wait();
	}

	public class SiteTests : IClassFixture<SiteFixture>
	{
		public SiteTests(SiteFixture site) { }

		private static Dictionary<string, string> User(Dictionary<string, string> more)
		{
			var values = new Dictionary<string, string> { { "id", "7" }, { "uid", "test-uid" } };
			foreach (var pair in more) values.Add(pair.Key, pair.Value);
			return values;
		}

		private static async Task<string> Post(string m)
		{
			HttpResponseMessage response = await HttpUtil.ServerPostRequest(User(new() { { "m", m } }), "svr.php");
			Assert.True(response.IsSuccessStatusCode);
			return await response.Content.ReadAsStringAsync();
		}

		private static Task<Stream> DownloadBook(string bookId, string bookName)
		{
			return HttpUtil.ServerGetStream(User(new() { { "bookId", bookId }, { "bookName", bookName } }), "dl.php");
		}

		[Fact]
		public async Task CatalogListsEachBookOnItsOwnLineAndBalanceIsZero()
		{
			string[] lines = (await Post("cat")).Split('\n');
			Assert.Equal(new[] { "1|Garden", "2|Zoo" }, lines.Select(l => string.Join("|", l.Split('|').Take(2))));
			// The owned-date field is last, so a trailing empty field still counts as the sixth.
			Assert.All(lines, l => Assert.Equal(6, l.Split('|').Length));
			Assert.Equal("0", lines[0].Split('|')[4]);
			Assert.Equal("", lines[0].Split('|')[5]);
			Assert.Equal("0", await Post("bal"));
		}

		[Fact]
		public async Task FreeBookDownloadsAsZipOfItsFiles()
		{
			using var zip = new ZipArchive(await DownloadBook("1", "Garden"));
			var names = zip.Entries.Select(e => e.FullName).ToList();
			Assert.Contains("cover.png", names);
			Assert.Contains("list.txt", names);
			// Download leaves pages.jpg and cover-sm.jpg out of the zip, but it includes list.txt.
			Assert.DoesNotContain("pages.jpg", names);
		}

		[Fact]
		public async Task PricedBookDownloadIsRefused()
		{
			// Zoo has a price, is not owned, and the balance is 0, so the site answers 402. The
			// test expects HttpUtil to raise that as an HttpRequestException.
			await Assert.ThrowsAsync<HttpRequestException>(() => DownloadBook("2", "Zoo"));
		}
	}
}
