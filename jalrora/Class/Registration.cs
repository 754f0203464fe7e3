using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace jalrora.Class
{
	/// <summary>
	/// The user's registration, kept in the current user's registry and made through the site.
	/// Only the site's answers mark a user registered.
	/// </summary>
	public static class Registration
	{
		private const string KeyName = @"Software\Prilavel Software\Prilavel Coloring Book";

		public static RegState RegistrationState()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName)) {
				if (!(key?.GetValue("id") is int id) || id <= 0) {
					return RegState.NoReg;
				}
				return key.GetValue("activated") is int activated && activated != 0 ? RegState.Registered : RegState.RegStarted;
			}
		}

		public static void GetValuesFromRegistry(out string uid, out int id, out string name, out string email, out string bday, out bool sub)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName)) {
				uid = key?.GetValue("uid") as string ?? "";
				id = key?.GetValue("id") is int i ? i : 0;
				name = key?.GetValue("name") as string ?? "";
				email = key?.GetValue("email") as string ?? "";
				bday = key?.GetValue("bday") as string ?? "";
				sub = key?.GetValue("sub") is int s && s != 0;
			}
		}

		/// <summary>
		/// The site's plain-text reply, or null when it cannot be reached or refuses.
		/// </summary>
		private static async Task<string> Ask(Dictionary<string, string> values)
		{
			try {
				HttpResponseMessage response = await HttpUtil.ServerPostRequest(values, "svr.php");
				return response.IsSuccessStatusCode ? (await response.Content.ReadAsStringAsync()).Trim() : null;
			}
			catch (HttpRequestException) {
				return null;
			}
		}

		/// <summary>
		/// Registers, or updates the details of, the user. Returns the id, or 0 on failure. A new
		/// registration then awaits activation.
		/// </summary>
		public static async Task<int> UpdateReg(int id, string uid, string name, string email, string bday, bool sub)
		{
			string reply = await Ask(new Dictionary<string, string> {
				{ "m", "reg" }, { "id", id.ToString() }, { "uid", uid }, { "name", name },
				{ "email", email }, { "bday", bday }, { "sub", sub ? "1" : "0" },
			});
			if (!int.TryParse(reply, out int newId) || newId <= 0) {
				return 0;
			}
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName)) {
				if (newId != id) {
					key.SetValue("activated", 0);
				}
				key.SetValue("id", newId);
				key.SetValue("uid", uid);
				key.SetValue("name", name);
				key.SetValue("email", email);
				key.SetValue("bday", bday);
				key.SetValue("sub", sub ? 1 : 0);
			}
			return newId;
		}

		public static async Task<bool> Activate(int id, string uid, string code)
		{
			string reply = await Ask(new Dictionary<string, string> {
				{ "m", "act" }, { "id", id.ToString() }, { "uid", uid }, { "code", code },
			});
			if (reply != "OK") {
				return false;
			}
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName)) {
				key.SetValue("activated", 1);
			}
			return true;
		}

		public static async Task<bool> ResendActivation()
		{
			GetValuesFromRegistry(out string uid, out int id, out _, out _, out _, out _);
			string reply = await Ask(new Dictionary<string, string> {
				{ "m", "resend" }, { "id", id.ToString() }, { "uid", uid },
			});
			return reply == "OK";
		}

		/// <summary>
		/// Forgets the registration, so it can be started again.
		/// </summary>
		public static void ResetActivation()
		{
			Registry.CurrentUser.DeleteSubKeyTree(KeyName, false);
		}

		/// <summary>
		/// True when registered; with activatedOnly, only once activated.
		/// </summary>
		public static bool GetIdAndUid(out int id, out string uid, bool activatedOnly)
		{
			GetValuesFromRegistry(out uid, out id, out _, out _, out _, out _);
			RegState state = RegistrationState();
			return activatedOnly ? state == RegState.Registered : state != RegState.NoReg;
		}
	}
}
