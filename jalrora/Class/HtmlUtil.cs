/*
 * Loads an HTML page from a folder under SourcePath and rewrites bare links: href="help.html"
 * becomes href="./help.html", and src="a.png" becomes src="dir/a.png". A missing file yields an
 * empty string.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace jalrora.Class
{
	public static class HtmlUtil
	{
		private static readonly Regex regexLink = new Regex("href\\s*=\\s*\"([\\w_\\-]+\\.html)\"");
		private const string replaceLink = "href=\"./$1\"";

		private static readonly Regex regexImgSrc = new Regex("src\\s*=\\s*\"([\\w_\\-]+\\.png)\"");

		public static string LoadFile(string dir, string filename)
		{
			string fn = FileUtil.SourceFileName(dir + "/" + filename);
			if (File.Exists(fn)) {
				string s = File.ReadAllText(fn);
				s = regexLink.Replace(s, replaceLink);
				s = regexImgSrc.Replace(s, "src=\"" + dir + "/$1\"");
				return s;
			}
			else {
				return "";
			}
		}
	}
}
