/*
 * Resolves the program's folders: shared data under the common application-data folder, user files
 * under My Pictures, and bundled files next to the executable. The user and app-data properties
 * create their folder on each read through MakePath, while catalog and book paths are only
 * combined, not created.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace jalrora.Class
{
	public static class FileUtil
	{
		private const string ListName = "list.txt";

		public static string AppDataPath
		{
			get {
				string f = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				return MakePath(Path.Combine(f, "Prilavel Software", "Prilavel Coloring Book"));
			}
		}

		public static string UserPath
		{
			get { return MakePath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Prilavel Coloring Book")); }
		}
		public static string UserWorkPath
		{
			get { return MakePath(Path.Combine(UserPath, "work")); }
		}
		public static string UserSavePath
		{
			get { return MakePath(Path.Combine(UserPath, "save")); }
		}

		private static string GetLocalPath([CallerFilePath] string callerFilename = null)
		{
			return Path.Combine(Path.GetDirectoryName(callerFilename), "..");
		}

		public static string SourcePath
		{
			get {
				string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string testPath = Path.Combine(path, "Assets");
				// Uses the executable's folder when it has an Assets subfolder; otherwise it uses
				// the folder above the one that held this source file at build time.
				if (Directory.Exists(testPath)) {
					return path;
				}
				else {
					return GetLocalPath();
				}
			}
		}

		public static string CatalogPath
		{
			get { return Path.Combine(AppDataPath, "catalog"); }
		}

		public static string BookPath(string name)
		{
			return Path.Combine(CatalogPath, name);
		}
		public static string PageListFileName(string name)
		{
			return Path.Combine(BookPath(name), ListName);
		}
		public static string BookListFileName()
		{
			return Path.Combine(CatalogPath, ListName);
		}

		private static string MakePath(string path)
		{
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}
			return path;
		}
		public static string AppDataFileName(string relName)
		{
			return Path.Combine(AppDataPath, relName);
		}
		public static string SourceFileName(string relName)
		{
			return Path.Combine(SourcePath, relName);
		}

		/// <summary>
		/// Directory.Exists ignores case on Windows, so the name is looked up again to get its
		/// stored spelling and compared with ordinal ==; "Catalog" on disk does not match
		/// "catalog".
		/// </summary>
		public static bool DirExistsMatchCase(string path)
		{
			if (!Directory.Exists(path)) {
				return false;
			}
			var dirname = Path.GetFileName(path);
			var dirlist = Directory.GetDirectories(Path.GetDirectoryName(path), dirname);
			var dirname2 = Path.GetFileName(dirlist[0]);
			return dirname == dirname2;
		}
	}
}
