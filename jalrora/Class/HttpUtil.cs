using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace jalrora.Class
{
	/// <summary>
	/// Talks to the site (catalog, download, credits, registration) at the address AppConfig
	/// gives.
	/// </summary>
	public static class HttpUtil
	{
		private static readonly HttpClient client = new HttpClient();

		/// <summary>
		/// Always ends in "/", so pages combine onto it.
		/// </summary>
		public static Uri siteUri = new Uri(AppConfig.Instance.SiteAddress.TrimEnd('/') + "/");

		/// <summary>
		/// Posts the values form-encoded to the page.
		/// </summary>
		public static Task<HttpResponseMessage> ServerPostRequest(Dictionary<string, string> values, string page)
		{
			return client.PostAsync(new Uri(siteUri, page), new FormUrlEncodedContent(values));
		}

		/// <summary>
		/// Gets the page with the values as its query. A status that is not success throws.
		/// </summary>
		public static async Task<Stream> ServerGetStream(Dictionary<string, string> values, string page)
		{
			string query = await new FormUrlEncodedContent(values).ReadAsStringAsync();
			HttpResponseMessage response = await client.GetAsync(new Uri(siteUri, page + "?" + query));
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync();
		}

		/// <summary>
		/// Opens the site's credits page for the user in the default browser.
		/// </summary>
		public static void GetCredits(int id, string uid)
		{
			var uri = new Uri(siteUri, "credits.php?id=" + id + "&uid=" + Uri.EscapeDataString(uid));
			Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
		}
	}
}
