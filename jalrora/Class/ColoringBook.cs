using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace jalrora.Class
{
	/// <summary>
	/// One book folder in the catalog. The catalog's list file gives the order of the listed books;
	/// book folders not in it are unlisted. Each book's list file gives its pages in order.
	/// </summary>
	public class ColoringBook
	{
		/// <summary>
		/// Size of a cover, as the book tools' blank cover.
		/// </summary>
		private const int CoverSize = 480;

		private static List<ColoringBook> coloringBooks;

		private string name;
		private BitmapSource cover;
		private List<ColoringPage> pages;

		public ColoringBook(string name)
		{
			this.name = name;
		}

		public string Dir
		{
			get { return FileUtil.BookPath(name); }
		}

		public bool Exists
		{
			get { return Directory.Exists(Dir); }
		}

		private string CoverFileName
		{
			get { return Path.Combine(Dir, "cover.png"); }
		}

		public bool CoverExists
		{
			get { return File.Exists(CoverFileName); }
		}

		/// <summary>
		/// Null when the book has no cover.png.
		/// </summary>
		public BitmapSource Cover
		{
			get { return cover ?? (cover = CoverExists ? ImageUtil.SafeLoadImage(CoverFileName) : null); }
		}

		public void CoverChanged()
		{
			cover = null;
		}

		/// <summary>
		/// The pages named by the book's list, in order, not yet read.
		/// </summary>
		public List<ColoringPage> Pages
		{
			get { return pages ?? (pages = ReadList(FileUtil.PageListFileName(name)).Select(key => new ColoringPage(name, key)).ToList()); }
		}

		/// <summary>
		/// The page, read unless it is encrypted; null when the book has no such page.
		/// </summary>
		public ColoringPage GetColoringPage(string pageName)
		{
			if (!ReadList(FileUtil.PageListFileName(name)).Contains(pageName)) {
				return null;
			}
			var page = new ColoringPage(name, pageName);
			if (!page.IsEncrypted) {
				page.Read();
			}
			return page;
		}

		/// <summary>
		/// Moves the folder. A listed book keeps its place in the catalog list.
		/// </summary>
		public void Rename(string newName)
		{
			Directory.Move(Dir, FileUtil.BookPath(newName));
			List<string> names = ReadList(FileUtil.BookListFileName());
			int i = names.IndexOf(name);
			if (i >= 0) {
				names[i] = newName;
				SaveBookNameList(names);
			}
			name = newName;
			pages = null;
			cover = null;
		}

		/// <summary>
		/// The listed books, in list order.
		/// </summary>
		public static List<ColoringBook> ColoringBooks
		{
			get { return coloringBooks ?? (coloringBooks = GetBookNameList(true).Select(n => new ColoringBook(n)).ToList()); }
		}

		public static void BooksChanged()
		{
			coloringBooks = null;
		}

		private static List<string> ReadList(string filename)
		{
			if (!File.Exists(filename)) {
				return new List<string>();
			}
			return File.ReadAllLines(filename).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
		}

		/// <summary>
		/// True: the listed books whose folder exists, in order. False: every book, listed first.
		/// </summary>
		public static List<string> GetBookNameList(bool listedOnly)
		{
			List<string> names = ReadList(FileUtil.BookListFileName()).Where(n => Directory.Exists(FileUtil.BookPath(n))).ToList();
			if (!listedOnly) {
				names.AddRange(GetExcludedNameList());
			}
			return names;
		}

		/// <summary>
		/// The book folders not in the catalog list, by name.
		/// </summary>
		public static List<string> GetExcludedNameList()
		{
			if (!Directory.Exists(FileUtil.CatalogPath)) {
				return new List<string>();
			}
			List<string> listed = ReadList(FileUtil.BookListFileName());
			return Directory.GetDirectories(FileUtil.CatalogPath).Select(Path.GetFileName)
				.Where(n => !listed.Contains(n)).OrderBy(n => n).ToList();
		}

		public static void SaveBookNameList(List<string> names)
		{
			Directory.CreateDirectory(FileUtil.CatalogPath);
			File.WriteAllLines(FileUtil.BookListFileName(), names);
		}

		public static void AddToBookNameList(string bookName)
		{
			List<string> names = ReadList(FileUtil.BookListFileName());
			if (!names.Contains(bookName)) {
				names.Add(bookName);
				SaveBookNameList(names);
			}
		}

		public static void SavePageNameList(List<string> names, string bookName)
		{
			File.WriteAllLines(FileUtil.PageListFileName(bookName), names);
		}

		/// <summary>
		/// A cover made from the image, fitted and centred on white. It is also written to
		/// overrideName when that is not null.
		/// </summary>
		public static BitmapSource CreateCover(string sourceFile, string overrideName)
		{
			BitmapSource source = ImageUtil.SafeLoadImage(sourceFile);
			double scale = ImageUtil.ScaleToFit(source.PixelWidth, source.PixelHeight, CoverSize, CoverSize);
			double w = source.PixelWidth * scale;
			double h = source.PixelHeight * scale;
			BitmapSource newCover = ImageUtil.OnWhite(source, CoverSize, CoverSize, new Rect((CoverSize - w) / 2, (CoverSize - h) / 2, w, h));
			if (overrideName != null) {
				ImageUtil.SavePng(newCover, overrideName);
			}
			return newCover;
		}
	}
}
