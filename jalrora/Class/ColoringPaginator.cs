/*
 * Presents one visual as a one-page document of a caller-chosen size for WPF printing. GetPage
 * ignores pageNumber and returns the same visual every time, so PageCount must stay 1.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace jalrora.Class
{
	public class ColoringPaginator : DocumentPaginator
	{
		private Size pageSize;
		private readonly Visual visual;

		public override bool IsPageCountValid { get { return true; } }

		public override int PageCount { get { return 1; } }

		public override Size PageSize { get { return pageSize; } set { pageSize = value; } }

		public override IDocumentPaginatorSource Source { get { return null; } }

		public ColoringPaginator(Visual visual, Size pageSize)
		{
			this.visual = visual;
			this.pageSize = pageSize;
		}

		public override DocumentPage GetPage(int pageNumber)
		{
			return new DocumentPage(visual, pageSize, Rect.Empty, Rect.Empty);
		}
	}
}
