/*
 * Lets the user reorder coloring books and move them between a listed and an unlisted panel by
 * dragging their cover thumbnails, whose Tag holds the book name. MouseDown captures the mouse and
 * records the source panel and index; MouseMove moves the image live to the panel position under
 * the pointer and sets thumbsChanged; MouseUp releases capture. Save writes the listed order
 * through ColoringBook.SaveBookNameList, and CanLeave offers to save unsaved changes before
 * navigation.
 */
using jalrora.Class;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace kcb5tools.Pages
{
	/// <summary>
	/// Interaction logic for CatalogPage.xaml
	/// </summary>
    public partial class CatalogPage : BasePage
	{
		/// <summary>
		/// True only while a thumbnail holds mouse capture; MouseMove ignores events otherwise.
		/// </summary>
		bool draggingThumb = false;
		int dragIndex;
		/// <summary>
		/// Position where the dragged image was last inserted, compared in MouseMove so it is not
		/// moved again to the same spot.
		/// </summary>
		int currentDragIndex;
		/// <summary>
		/// Panel currently holding the dragged image; updated whenever the image crosses to the
		/// other panel.
		/// </summary>
		WrapPanel dragSource;
		/// <summary>
		/// Set by any move and cleared only by Save.
		/// </summary>
		bool thumbsChanged;

		public CatalogPage()
		{
			InitializeComponent();
			// Listed books come from GetBookNameList(true), unlisted ones from
			// GetExcludedNameList.
			AddThumbs(ColoringBook.GetBookNameList(true), ThumbsPanel);
			AddThumbs(ColoringBook.GetExcludedNameList(), UnlistedThumbsPanel);
		}

		void AddThumbs (IEnumerable<string> bookNames, WrapPanel panel)
		{
			foreach (string name in bookNames)
			{
				var book = new ColoringBook(name);
				// Books without a cover get no thumbnail and appear in neither panel; SaveListFile
				// keeps the listed ones listed.
				if (book.CoverExists)
				{
					Image thumb = new Image {
						Width = 120,
						Height = 120,
						Margin = new Thickness(4),
						Stretch = Stretch.Uniform,
						Cursor = Cursors.Hand,
						Tag = name,
						ToolTip = name
					};

					thumb.MouseDown += Thumb_MouseDown;
					thumb.MouseMove += Thumb_MouseMove;
					thumb.MouseUp += Thumb_MouseUp;
					RenderOptions.SetBitmapScalingMode(thumb, BitmapScalingMode.HighQuality);
					thumb.Source = book.Cover;
					panel.Children.Add(thumb);
				}
			}
		}

		/// <summary>
		/// Asks only when changes are unsaved. Yes saves and leaves, No discards and leaves, Cancel
		/// or dismissing the box stays.
		/// </summary>
		public override bool CanLeave()
		{
			if (thumbsChanged)
			{
				MessageBoxResult m = MessageBox.Show("Changes have been made.\n\nDo you want to save your changes before continuing?", "Save changes?", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
				switch (m)
				{
					case MessageBoxResult.Yes:
					{
						if (Save())
						{
							MessageBox.Show("Your changes have been saved.", "Changes Saved");
							return true;
						}

						return false;
					}

					case MessageBoxResult.No:
					{
						return true;
					}

					case MessageBoxResult.Cancel:
					{
						break;
					}

					default:
					break;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Positions are relative to the panel. Each child's box is grown 4 pixels per side to
		/// cover its margin, and the first box containing pt gives the index. A point in the panel
		/// but on no thumbnail returns Count, meaning the end; a point outside returns -1. Example:
		/// with 3 thumbnails, empty space at the lower right yields 3.
		/// </summary>
		int PointToThumbIndex (Point pt, WrapPanel panel)
		{
			var children = panel.Children;
			for (var i = 0; i < children.Count; i++)
			{
				var thumb = (Image)children[i];
				Point childPoint = thumb.TransformToAncestor(panel).Transform(new Point(0, 0));
				var rect = new Rect(childPoint, thumb.RenderSize);
				rect.Inflate(4, 4);
				if (rect.Contains(pt))
				{
					return i;
				}
			}
			if (pt.X >= 0 && pt.X < panel.ActualWidth && pt.Y >= 0 && pt.Y < panel.ActualHeight)
				return children.Count;

			return -1;
		}
		
		void Thumb_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var image = (Image)sender;
			// CaptureMouse can fail, leaving no drag; on success this image keeps receiving moves
			// and the release even when the pointer leaves it.
			draggingThumb = image.CaptureMouse();
			if (draggingThumb)
			{
				image.Cursor = Cursors.SizeAll;
				dragSource = (WrapPanel) image.Parent;
				dragIndex = dragSource.Children.IndexOf(image);
				currentDragIndex = dragIndex;
				image.Opacity = 0.6;
			}
		}

		void Thumb_MouseMove(object sender, MouseEventArgs e)
		{
			if (draggingThumb)
			{
				Point pt = e.GetPosition(ThumbsPanel);
				var listedIndex = PointToThumbIndex(pt, ThumbsPanel);
				Point unlistedPt = e.GetPosition(UnlistedThumbsPanel);
				var unlistedIndex = PointToThumbIndex(unlistedPt, UnlistedThumbsPanel);
				int newIndex;
				WrapPanel newPanel;
				// The listed panel is checked first, so it wins if both panels report a position.
				if (listedIndex >= 0)
				{
					newPanel = ThumbsPanel;
					newIndex = listedIndex;
				}
				else if (unlistedIndex >= 0)
				{
					newPanel = UnlistedThumbsPanel;
					newIndex = unlistedIndex;
				}
				else
				{
					return;
				}

				// Nothing moves while the pointer stays on the same slot, including over the
				// dragged image itself.
				if (newPanel != dragSource || newIndex != currentDragIndex)
				{
					var image = (Image)sender;
					dragSource.Children.Remove(image);
					// Clamping handles an end position counted before removal: with 3 thumbnails
					// in the panel, index 3 becomes 2 once the image is removed, the last slot.
					newPanel.Children.Insert(Math.Min(newPanel.Children.Count, newIndex), image);
					currentDragIndex = newIndex;
					dragSource = newPanel;
					thumbsChanged = true;
				}
			}		
		}

		void Thumb_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var image = (Image)sender;
			// Opacity and cursor are reset even if no drag began.
			image.Opacity = 1;
			image.ReleaseMouseCapture();
			draggingThumb = false;
			image.Cursor = Cursors.Hand;
		}

		void SaveListFile ()
		{
			// The listed panel is written in order; unlisted books are those left out. A listed book
			// with a thumbnail in neither panel, such as one without a cover, stays listed after
			// the others.
			var names = new List<string>();
			foreach (Image image in ThumbsPanel.Children)
			{
				names.Add(image.Tag.ToString());
			}
			var unlisted = UnlistedThumbsPanel.Children.Cast<Image>().Select(image => image.Tag.ToString()).ToList();
			// Appended names keep their order from GetBookNameList.
			names.AddRange(ColoringBook.GetBookNameList(true).Where(name => !names.Contains(name) && !unlisted.Contains(name)));
			ColoringBook.SaveBookNameList(names);
		}

		void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			if (Save())
			{
				MessageBox.Show("Your changes have been saved.\n\nYou can close this page, or continue editing.", "Changes Saved");
			}
		}

		/// <summary>
		/// Writes only when something changed, yet returns true either way, so callers show the
		/// saved message even when nothing was written.
		/// </summary>
		bool Save()
		{
			if (thumbsChanged)
			{
				SaveListFile();
				thumbsChanged = false;
			}

			return true;
		}
	}
}
