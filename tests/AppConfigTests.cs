/*
 * AppConfig.Save is expected to write config.xml in the app data folder in a form that
 * XmlSerializer reads back, and Reload is expected to bring back the saved values. Each test
 * changes the shared AppConfig.Instance and the real file. Because xUnit builds a new instance for
 * every test, each test snapshots the file when it starts, and Dispose puts the snapshot back or
 * deletes the file, so one test's file does not carry into the next.
 */
using System.IO;
using System.Xml.Serialization;
using jalrora.Class;
using Xunit;

namespace tests
{
	public class AppConfigTests : System.IDisposable
	{
		private static readonly string ConfigFile = FileUtil.AppDataFileName("config.xml");

		// The shared config.xml as it was before the test, put back afterwards; null when there was none.
		private readonly byte[] saved = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;

		public void Dispose()
		{
			if (saved == null) File.Delete(ConfigFile);
			else File.WriteAllBytes(ConfigFile, saved);
		}

		private static AppConfig ReadBack()
		{
			using var stream = File.OpenRead(ConfigFile);
			return (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(stream);
		}

		[Fact]
		public void SaveWritesTheFieldsTheOtherProgramReads()
		{
			AppConfig.Instance.AllowPrint = Allow.Password;
			AppConfig.Instance.SaveSize = 2048;
			AppConfig.Instance.Password = "secret";
			AppConfig.Instance.SiteAddress = "http://127.0.0.1:5081/";
			AppConfig.Save();

			AppConfig read = ReadBack();
			Assert.Equal(Allow.Password, read.AllowPrint);
			Assert.Equal(2048, read.SaveSize);
			Assert.Equal("secret", read.Password);
			Assert.Equal("http://127.0.0.1:5081/", read.SiteAddress);
		}

		[Fact]
		public void YesAndPrintAreOneValueWrittenAsPrint()
		{
			AppConfig.Instance.AllowPrint = Allow.Yes;
			AppConfig.Save();

			// The raw text is checked because setting Yes and reading back Print only passes if
			// the two compare equal, so the written name is the only place the difference shows.
			Assert.Contains("<AllowPrint>Print</AllowPrint>", File.ReadAllText(ConfigFile));
			Assert.Equal(Allow.Print, ReadBack().AllowPrint);
		}

		[Fact]
		public void ReloadDropsChangesThatWereNotSaved()
		{
			AppConfig.Instance.SaveSize = 1024;
			AppConfig.Save();
			AppConfig.Instance.SaveSize = 2048;
			// Reload reads the file again, so the 1024 that Save wrote replaces the 2048 that was
			// never saved.
			AppConfig.Reload();

			Assert.Equal(1024, AppConfig.Instance.SaveSize);
		}
	}
}
