/*
 * Shows a coloring page in a scrollable, zoomable view and applies the paint tools to it. Paint is
 * kept in virtRTB, a bitmap at the page's own pixel size shown through bgImage, and the outline
 * image is drawn above it on screen. Mouse positions are divided by scale to get page pixels. Each
 * tool draws into virtDV, and EndChange renders that onto virtRTB and stores a snapshot in
 * history, which Undo and Redo replay through ReplacePaint. Brush strokes are previewed as a
 * screen-space polyline on liveCanvas until the mouse is released. LoadPage must run before
 * painting, since it sets the page size and creates virtRTB.
 */
using midavan.Class;
using midavan.Properties;
using jalrora.Class;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace midavan.Control
{
	public class Workspace : ScrollViewer
	{
		private readonly Canvas mainCanvas;
		private readonly Canvas paintCanvas;
		private readonly Image bgImage;
		private readonly Canvas liveCanvas;
		private readonly Image outlineImage;

		private const double SMALLEST_ZOOM = 0.5;
		private const double LARGEST_ZOOM = 16.0;

		/// <summary>
		/// Zoom steps relative to the fitted size. zoomIndex 1 selects 1, so a page first shows
		/// exactly fitted.
		/// </summary>
		private static readonly double[] zooms = { SMALLEST_ZOOM, 1, 2, 4, 8, LARGEST_ZOOM };

		private int zoomIndex = 1;
		/// <summary>
		/// Page size in pixels. It stays 0 until a page is loaded, and ResizeContent checks for
		/// that.
		/// </summary>
		private int wPage;
		private int hPage;
		private Rect pageRect;
		/// <summary>
		/// The viewport size less Padding, which scaleFit fits the page into.
		/// </summary>
		private double wAvail;
		private double hAvail;
		private double scaleFit;

		private double zoom = 1;
		/// <summary>
		/// Screen units per page pixel (zoom × scaleFit). wScaled and hScaled are the page's
		/// on-screen size.
		/// </summary>
		private double scale;
		private double wScaled;
		private double hScaled;

		private ColoringPage page;
		private Point firstPoint;
		/// <summary>
		/// Stroke points in page pixels. The first point opens the figure and is kept apart from
		/// the rest.
		/// </summary>
		private List<Point> virtPoints;

		private PaintMode mode;

		private Brush brush;
		private Pen pen;
		private readonly Brush washBrush;
		private Polyline liveLine;

		private readonly DrawingVisualAliased virtDV;
		private readonly StreamGeometry virtGeom;
		/// <summary>
		/// virtDV is redrawn for each change and then rendered onto virtRTB. Render adds to the
		/// existing bitmap content, so earlier paint stays under each new change.
		/// </summary>
		private RenderTargetBitmap virtRTB;

		private bool usingMask;
		/// <summary>
		/// liveMask clips the preview in screen units, and virtMask clips the committed drawing in
		/// page pixels. Both are placed at the current area's bounds.
		/// </summary>
		private readonly ImageBrush liveMask;
		private readonly ImageBrush virtMask;
		private ImageSource maskImageSource;
		private Rect maskBoundsRect;

		/// <summary>
		/// True only while a brush stroke holds mouse capture. Move and up events are ignored
		/// otherwise.
		/// </summary>
		private bool capturedPointer = false;

		private readonly ImageHistory history;
		public ImageHistory History
		{
			get => history;
		}

		/// <summary>
		/// These modes paint with the current color. They get a fresh brush on each press and
		/// advance the random color after each change.
		/// </summary>
		private bool ModeUsesColor
		{
			get
			{
				switch (mode)
				{
					case PaintMode.Fill:
					case PaintMode.RFill:
					case PaintMode.Brush:
					case PaintMode.MagicBrush:
						return true;
				}
				return false;
			}
		}

		public bool CanZoomIn
		{
			get => (page != null) && (zoomIndex < zooms.Length - 1);
		}

		public bool CanZoomOut
		{
			get => (page != null) && (zoomIndex > 0);
		}

		public Workspace()
		{
			// Hidden until LoadPage has a page to show.
			Visibility = Visibility.Hidden;
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			SizeChanged += Workspace_SizeChanged;
			FocusVisualStyle = null;
			Padding = new Thickness(4);

			mainCanvas = new Canvas { Background = Brushes.Beige };
			mainCanvas.MouseDown += MainCanvas_MouseDown;
			mainCanvas.MouseMove += MainCanvas_MouseMove;
			mainCanvas.MouseUp += MainCanvas_MouseUp;
			mainCanvas.LostMouseCapture += MainCanvas_LostMouseCapture;
			Content = mainCanvas;

			paintCanvas = new Canvas();
			mainCanvas.Children.Add(paintCanvas);

			bgImage = new Image();
			paintCanvas.Children.Add(bgImage);

			// Clipping keeps the preview stroke inside the page rectangle.
			liveCanvas = new Canvas { ClipToBounds = true };
			paintCanvas.Children.Add(liveCanvas);

			// Added to mainCanvas after paintCanvas, so the outline is drawn over both the paint
			// and the live stroke.
			outlineImage = new Image();
			mainCanvas.Children.Add(outlineImage);

			ColoringManager.ModeChanged += new RoutedPropertyChangedEventHandler<PaintMode>(ModeChanged);

			// Absolute viewport units let each mask be placed by a pixel rectangle through
			// Viewport.
			liveMask = new ImageBrush() { ViewportUnits = BrushMappingMode.Absolute };
			virtMask = new ImageBrush() { ViewportUnits = BrushMappingMode.Absolute };

			virtDV = new DrawingVisualAliased();
			virtGeom = new StreamGeometry();

			washBrush = new SolidColorBrush(Colors.White);

			history = new ImageHistory(Settings.Default.MaxUndo);
			Settings.Default.PropertyChanged += Settings_PropertyChanged;

			SetMask(null);
		}

		private void ModeChanged(object sender, RoutedPropertyChangedEventArgs<PaintMode> e)
		{
			mode = e.NewValue;
		}

		/// <summary>
		/// Order matters: the change is rendered first, the mask is then dropped so it does not
		/// clip the next drawing, and only then is the result stored for undo.
		/// </summary>
		private void EndChange()
		{
			virtRTB.Render(virtDV);
			virtDV.OpacityMask = null;
			history.SaveImage(virtRTB);
			if (ColoringManager.UseRandomColor && ModeUsesColor)
			{
				ColoringManager.DoNextRandomColor();
			}
		}

		private void SetMask(BitmapSource bmp)
		{
			usingMask = bmp != null;
			maskImageSource = bmp;
			liveMask.ImageSource = maskImageSource;
			// The live mask is only placed when there is one. A null mask removes clipping from
			// liveCanvas.
			if (usingMask)
			{
				ResizeMask();
			}
			liveCanvas.OpacityMask = usingMask ? liveMask : null;
		}

		private bool MaskAt(Point pt)
		{
			// Converts the screen point to page pixels. For example, at scale 2 the point (100,
			// 50) becomes (50, 25). When no area is found, any mask is cleared and false is
			// returned.
			PixelArea area = page.AreaNearPoint((int)(pt.X / scale), (int)(pt.Y / scale));
			if (area != null)
			{
				maskBoundsRect = area.Bounds;
				SetMask(area.Bmp);
				return true;
			}
			else
			{
				SetMask(null);
				return false;
			}
		}

		/// <summary>
		/// Draws the brush over the area's whole bounding rectangle; the area bitmap used as
		/// opacity mask leaves paint only inside the area.
		/// </summary>
		private void MaskFill(Brush br)
		{
			virtMask.ImageSource = maskImageSource;
			virtMask.Viewport = maskBoundsRect;
			virtDV.OpacityMask = virtMask;
			using (DrawingContext dc = virtDV.RenderOpen())
			{
				dc.DrawRectangle(br, null, maskBoundsRect);
			}
			EndChange();
		}

		private unsafe void FloodFillAt(Point pt)
		{
			int x = (int)(pt.X / scale);
			int y = (int)(pt.Y / scale);
			PixelArea area = page.AreaNearPoint(x, y);
			if (area == null)
			{
				return;
			}
			Rect bounds = area.Bounds;
			int w = (int)bounds.Width;
			int h = (int)bounds.Height;
			// Four bytes per pixel, read from virtRTB within the area's bounds only.
			int length = 4 * w * h;
			IntPtr pixels = Marshal.AllocHGlobal(length);
			int left = (int)bounds.Left;
			int top = (int)bounds.Top;
			virtRTB.CopyPixels(new Int32Rect(left, top, w, h), pixels, length, 4 * w);
			Color color = ColoringManager.Color;
			double opacity = ColoringManager.Opacity;
			if (opacity == 0.0)
			{
				Marshal.FreeHGlobal(pixels);
				return;
			}
			// The fill is the clicked pixel blended toward the color. For example, with opacity
			// 0.5, red 200 and color red 100, the result is 150. Alpha is forced opaque.
			double invOp = 1 - opacity;
			int* p = (int*)pixels.ToPointer();
			int* up = p + (y - top) * w + (x - left);
			int u = *up;
			// The int is read in little-endian order, so bytes 0 to 2 are blue, green and red.
			byte[] bytes = BitConverter.GetBytes(u);
			byte red = bytes[2];
			byte grn = bytes[1];
			byte blu = bytes[0];
			if (red == color.R && grn == color.G && blu == color.B)
			{
				Marshal.FreeHGlobal(pixels);
				return;
			}
			red = (byte)(invOp * red + opacity * color.R);
			grn = (byte)(invOp * grn + opacity * color.G);
			blu = (byte)(invOp * blu + opacity * color.B);
			int fill = unchecked((int)0xFF000000) | (red << 16) | (grn << 8) | blu;
			// Stopping here is required: if the fill equaled the starting value, filled pixels
			// would still match and be pushed again without end.
			if (fill == u)
			{
				Marshal.FreeHGlobal(pixels);
				return;
			}
			Sound.Play(Sound.Effect.Splash, false);
			// Four-way fill with an explicit stack. It spreads only to pixels exactly equal to the
			// start value and stays inside the bounds rectangle. Each matched pixel is
			// overwritten, so it is never matched twice.
			var stack = new Stack<Coord>();
			stack.Push(new Coord(x - left, y - top));
			while (stack.Count > 0)
			{
				Coord c = stack.Pop();
				int* fp = (int*)pixels.ToPointer() + c.Y * w + c.X;
				if (*fp == u)
				{
					*fp = fill;
					if (c.X - 1 >= 0)
					{
						stack.Push(new Coord(c.X - 1, c.Y));
					}
					if (c.X + 1 < w)
					{
						stack.Push(new Coord(c.X + 1, c.Y));
					}
					if (c.Y - 1 >= 0)
					{
						stack.Push(new Coord(c.X, c.Y - 1));
					}
					if (c.Y + 1 < h)
					{
						stack.Push(new Coord(c.X, c.Y + 1));
					}
				}
			}
			// Only the bounds rectangle is rebuilt and drawn back at its page position; the native
			// buffer is freed after it has been copied.
			BitmapSource bmp = BitmapSource.Create(w, h, 96, 96, PixelFormats.Pbgra32, null, pixels, length, 4 * w);
			using (DrawingContext virtDC = virtDV.RenderOpen())
			{
				virtDC.DrawImage(bmp, bounds);
			}
			Marshal.FreeHGlobal(pixels);
			EndChange();
		}

		private void FillAt(Point pt)
		{
			if (MaskAt(pt))
			{
				Sound.Play(Sound.Effect.Splash, false);
				MaskFill(brush);
			}
		}

		private void WashAt(Point pt)
		{
			if (MaskAt(pt))
			{
				Sound.Play(Sound.Effect.Wash, false);
				MaskFill(washBrush);
			}
		}

		private void WashAll()
		{
			Sound.Play(Sound.Effect.Wash, false);
			ClearColoredPage();
			EndChange();
		}

		private void DropperAt(Point pt)
		{
			int x = (int)(pt.X / scale);
			int y = (int)(pt.Y / scale);
			// Only page pixels that belong to an area can be sampled; clicks off the page or
			// outside every area do nothing.
			if (x < 0 || x >= wPage || y < 0 || y >= hPage || page.AreaAtPoint(x, y) == null)
			{
				return;
			}
			var crop = new CroppedBitmap(virtRTB, new Int32Rect(x, y, 1, 1));
			var pixel = new byte[4];
			crop.CopyPixels(pixel, 4, 0);
			// Bytes come in BGRA order, and the alpha byte is ignored.
			Color sample = Color.FromRgb(pixel[2], pixel[1], pixel[0]);
			ColoringManager.Color = sample;
			ColoringManager.SuckDrop(sample);
		}

		private void BrushStartAt(Point pt)
		{
			Sound.Play(Sound.Effect.Stroke, false);
			// The preview uses screen units, so its width is multiplied by scale. The committed
			// pen uses page pixels.
			liveLine = new Polyline
			{
				Stroke = brush,
				StrokeThickness = ColoringManager.BrushSize * scale,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round,
				StrokeLineJoin = PenLineJoin.Round
			};
			// The point is added twice so a click without movement still draws a round dot.
			liveLine.Points.Add(pt);
			liveLine.Points.Add(pt);
			firstPoint = new Point(pt.X / scale, pt.Y / scale);
			virtPoints = new List<Point>();
			liveCanvas.Children.Add(liveLine);
		}

		private void BrushContinueAt(Point pt)
		{
			liveLine.Points.Add(pt);
			virtPoints.Add(new Point(pt.X / scale, pt.Y / scale));
		}

		private void BrushFinishAt(Point pt)
		{
			liveLine.Points.Add(pt);
			virtPoints.Add(new Point(pt.X / scale, pt.Y / scale));
			// For the magic brush, the same area mask clips the committed stroke, now in page
			// pixels.
			if (usingMask)
			{
				virtMask.ImageSource = maskImageSource;
				virtMask.Viewport = maskBoundsRect;
				virtDV.OpacityMask = virtMask;
			}
			using (StreamGeometryContext sgc = virtGeom.Open())
			{
				sgc.BeginFigure(firstPoint, false, false);
				sgc.PolyLineTo(virtPoints, true, true);
			}
			using (DrawingContext dc = virtDV.RenderOpen())
			{
				dc.DrawGeometry(null, pen, virtGeom);
				// The outline is drawn again over the new stroke in the stored image, so paint
				// never covers the lines.
				dc.DrawImage(outlineImage.Source, pageRect);
			}
			liveCanvas.Children.Remove(liveLine);
			Sound.Stop(Sound.Effect.Stroke);
			EndChange();
		}

		private void MainCanvas_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Point pt = e.GetPosition((Canvas)sender);
			// The brush and pen are rebuilt on each press, so color, opacity and size changes
			// apply to the next action.
			if (ModeUsesColor)
			{
				UpdateBrushAndPen();
			}
			switch (mode)
			{
				// The magic brush starts only over an area, and the stroke stays clipped to it.
				// The plain brush clears any mask first.
				case PaintMode.MagicBrush:
					if (MaskAt(pt))
					{
						BrushStartAt(pt);
						// Capture lets moves and the release outside the canvas still reach it;
						// capturedPointer records whether capture succeeded.
						capturedPointer = ((UIElement)e.Source).CaptureMouse();
					}
					break;
				case PaintMode.Brush:
					SetMask(null);
					BrushStartAt(pt);
					capturedPointer = ((UIElement)e.Source).CaptureMouse();
					break;
				case PaintMode.Fill:
					FillAt(pt);
					break;
				case PaintMode.RFill:
					FloodFillAt(pt);
					break;
				case PaintMode.Dropper:
					DropperAt(pt);
					break;
				case PaintMode.Wash:
					// Shift+click washes the whole page; a plain click washes one area.
					if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
					{
						WashAll();
					}
					else
					{
						WashAt(pt);
					}
					break;
			}
		}

		private void MainCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (capturedPointer)
			{
				Point pt = e.GetPosition((Canvas)sender);
				BrushContinueAt(pt);
			}
		}

		private void MainCanvas_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (capturedPointer)
			{
				Point pt = e.GetPosition((Canvas)sender);
				// Cleared before the release, so the LostMouseCapture it raises does not finish
				// the stroke a second time.
				capturedPointer = false;
				BrushFinishAt(pt);
				((UIElement)e.Source).ReleaseMouseCapture();
			}
		}

		private void MainCanvas_LostMouseCapture(object sender, MouseEventArgs e)
		{
			((UIElement)e.Source).ReleaseMouseCapture();
			// Capture lost mid-stroke, such as when the window is deactivated, ends the stroke
			// where the pointer is, as a release would.
			if (capturedPointer)
			{
				capturedPointer = false;
				BrushFinishAt(e.GetPosition((Canvas)sender));
			}
		}

		private void UpdateBrushAndPen()
		{
			brush = new SolidColorBrush(ColoringManager.ColorWithOpacity);
			pen = new Pen(brush, ColoringManager.BrushSize)
			{
				StartLineCap = PenLineCap.Round,
				EndLineCap = PenLineCap.Round,
				LineJoin = PenLineJoin.Round
			};
		}

		/// <summary>
		/// Moves the screen mask to the area bounds times scale, so it follows every zoom change.
		/// </summary>
		private void ResizeMask()
		{
			liveMask.Viewport = new Rect(
				maskBoundsRect.X * scale,
				maskBoundsRect.Y * scale,
				maskBoundsRect.Width * scale,
				maskBoundsRect.Height * scale);
		}

		private Point MainCanvasCenter()
		{
			var pt = new Point(ScrollInfo.HorizontalOffset + wScaled / 2.0, ScrollInfo.VerticalOffset + hScaled / 2.0);
			return mainCanvas.TranslatePoint(pt, this);
		}

		/// <summary>
		/// Records the reference point before resizing. When the content is larger than the
		/// viewport, the scroll offsets are then moved by the distance that point shifted, so the
		/// view stays in place.
		/// </summary>
		private void UpdateScale()
		{
			Point oldCenter = MainCanvasCenter();

			// For example, with scaleFit 0.5 and zoom 2, scale is 1 and an 800-pixel-wide page
			// spans 800 units.
			scale = zoom * scaleFit;
			wScaled = wPage * scale;
			hScaled = hPage * scale;

			mainCanvas.Width = wScaled;
			mainCanvas.Height = hScaled;
			bgImage.Width = wScaled;
			bgImage.Height = hScaled;
			paintCanvas.Width = wScaled;
			paintCanvas.Height = hScaled;
			liveCanvas.Width = wScaled;
			liveCanvas.Height = hScaled;
			outlineImage.Width = wScaled;
			outlineImage.Height = hScaled;

			if ((wScaled > ActualWidth) || (hScaled > ActualHeight))
			{
				Point newCenter = MainCanvasCenter();
				ScrollInfo.SetHorizontalOffset(ScrollInfo.HorizontalOffset + newCenter.X - oldCenter.X);
				ScrollInfo.SetVerticalOffset(ScrollInfo.VerticalOffset + newCenter.Y - oldCenter.Y);
			}

			ResizeMask();
		}

		private void ResizeContent()
		{
			if (wPage == 0)
			{
				return;
			}
			// scaleFit comes from ImageUtil.ScaleToFit for the page and the available size. It is
			// recomputed whenever either one changes.
			scaleFit = ImageUtil.ScaleToFit(wPage, hPage, wAvail, hAvail);
			UpdateScale();
		}

		/// <summary>
		/// Does not touch history, so Undo and Redo can use it without adding entries.
		/// </summary>
		public void ReplacePaint(ImageSource source)
		{
			using (DrawingContext dc = virtDV.RenderOpen())
			{
				dc.DrawImage(source, pageRect);
			}
			virtRTB.Render(virtDV);
		}

		public void Undo()
		{
			// LoadPage and EndChange have already saved the page as shown.
			ImageSource past = history.Undo();
			if (past != null)
			{
				ReplacePaint(past);
				Sound.Play(Sound.Effect.Undo, false);
			}
		}

		public void Redo()
		{
			ImageSource future = history.Redo();
			if (future != null)
			{
				ReplacePaint(future);
				Sound.Play(Sound.Effect.Redo, false);
			}
		}

		private string KeepPageFilename()
		{
			string dir = FileUtil.UserWorkPath;
			string file = page.FileKey + ".png";
			return System.IO.Path.Combine(dir, file);
		}

		public void KeepColoredPage()
		{
			// virtRTB is null until the first LoadPage, so there is nothing to keep before then.
			if (!Settings.Default.SaveWork || virtRTB == null)
			{
				return;
			}

			ImageUtil.SavePng(virtRTB, KeepPageFilename());
		}

		/// <summary>
		/// Combines the paint and the outline at the requested pixel size. At 96 dpi, one unit
		/// equals one pixel.
		/// </summary>
		private BitmapSource RenderedImage(int wPixels, int hPixels)
		{
			var rtb = new RenderTargetBitmap(wPixels, hPixels, 96, 96, PixelFormats.Default);
			var dv = new DrawingVisual();
			using (DrawingContext dc = dv.RenderOpen())
			{
				dc.DrawImage(bgImage.Source, new Rect(0, 0, wPixels, hPixels));
				dc.DrawImage(outlineImage.Source, new Rect(0, 0, wPixels, hPixels));
			}
			rtb.Render(dv);
			return rtb;
		}

		public void PrintColoredPage()
		{
			PrintDialog pd = new PrintDialog();
			pd.MaxPage = 1;
			if (pd.ShowDialog() == true)
			{
				PrintCapabilities pcap = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);
				PageImageableArea area = pcap.PageImageableArea;
				double wPaper = (double)pcap.OrientedPageMediaWidth;
				double hPaper = (double)pcap.OrientedPageMediaHeight;
				double wArea = area.ExtentWidth;
				double hArea = area.ExtentHeight;
				// wFit is the page width when printed upright. hFit is the page width when printed
				// turned 90 degrees: its width runs along the paper height and its height must fit
				// the area's width. For example, a 1000×500 page on a 600×800 area gives wFit 600
				// and hFit 800, so the page is rotated and drawn 800×400.
				double pageShape = (double)wPage / hPage;
				double wFit = Math.Min(wArea, hArea * pageShape);
				double hFit = Math.Min(hArea, wArea * pageShape);
				bool rotate = hFit > wFit;
				double wSized = rotate ? hFit : wFit;
				double hSized = wSized / pageShape;
				BitmapSource bmp = RenderedImage(wPage, hPage);
				var dv = new DrawingVisual();
				using (DrawingContext ctx = dv.RenderOpen())
				{
					// Moves the origin to the paper center, so the image, optionally rotated, is
					// centered on the sheet.
					ctx.PushTransform(new TranslateTransform(wPaper / 2.0, hPaper / 2.0));
					if (rotate)
					{
						ctx.PushTransform(new RotateTransform(90.0));
					}
					ctx.DrawImage(bmp, new Rect(-wSized / 2.0, -hSized / 2.0, wSized, hSized));
				}
				var paginator = new ColoringPaginator(dv, new Size(wPaper, hPaper));
				pd.PrintDocument(paginator, page.FileKey);
			}
		}

		public void SaveColoredPage(string filename)
		{
			int imageSize = AppConfig.Instance.SaveSize;
			// SaveSize 0 keeps the native size; otherwise the width is capped and the image is
			// never enlarged. For example, a 2000×1500 page with SaveSize 1000 saves at 1000×750.
			double scale = (imageSize == 0) ? 1.0 : Math.Min(1.0, (double)imageSize / wPage);
			int wPixels = (int)Math.Round(wPage * scale);
			int hPixels = (int)Math.Round(hPage * scale);
			BitmapSource result = RenderedImage(wPixels, hPixels);
			ImageUtil.SavePng(result, filename);
		}

		public bool RestoreColoredPage()
		{
			string filename = KeepPageFilename();
			if (!Settings.Default.SaveWork || !File.Exists(filename))
			{
				return false;
			}
			using (Stream s = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// OnLoad decodes the frame before the stream is closed. The saved image is
				// stretched to fill pageRect.
				PngBitmapDecoder d = new PngBitmapDecoder(s, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
				using (DrawingContext dc = virtDV.RenderOpen())
				{
					dc.DrawImage(d.Frames[0], pageRect);
				}
			}
			virtRTB.Render(virtDV);
			return true;
		}

		/// <summary>
		/// Only fills virtDV. The caller must render it, as WashAll does through EndChange and
		/// LoadPage does directly.
		/// </summary>
		public void ClearColoredPage()
		{
			using (DrawingContext dc = virtDV.RenderOpen())
			{
				dc.DrawRectangle(Brushes.White, null, pageRect);
				dc.DrawImage(outlineImage.Source, pageRect);
			}
		}

		public void LoadPage(ColoringPage page)
		{
			// Must run first, while page and virtRTB still refer to the previous page.
			KeepColoredPage();
			history.Reset();
			this.page = page;
			page.Read();
			outlineImage.Source = page.Outline;
			wPage = page.Width;
			hPage = page.Height;
			pageRect = new Rect(0, 0, wPage, hPage);
			// A fresh bitmap at the page's size, which bgImage displays.
			virtRTB = new RenderTargetBitmap(wPage, hPage, 96, 96, PixelFormats.Default);
			bgImage.Source = virtRTB;
			if (!RestoreColoredPage())
			{
				ClearColoredPage();
				virtRTB.Render(virtDV);
			}
			Visibility = Visibility.Visible;
			ResizeContent();
			// The starting state is stored so the first Undo has something to return to.
			history.SaveImage(virtRTB);
		}

		private void Workspace_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// For example, a width of 808 with padding 4 on each side leaves 800.
			wAvail = e.NewSize.Width - Padding.Left - Padding.Right;
			hAvail = e.NewSize.Height - Padding.Top - Padding.Bottom;
			ResizeContent();
		}

		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "MaxUndo")
			{
				// A new undo limit applies to the existing history at once.
				history.MaxUndo = Settings.Default.MaxUndo;
			}
		}

		/// <summary>
		/// Steps through the zooms table. From index 1 (1×), ZoomIn moves to 2×, and it stops at
		/// 16×.
		/// </summary>
		public void ZoomIn()
		{
			if (CanZoomIn)
			{
				zoomIndex++;
				zoom = zooms[zoomIndex];
				UpdateScale();
			}
		}

		public void ZoomOut()
		{
			if (CanZoomOut)
			{
				zoomIndex--;
				zoom = zooms[zoomIndex];
				UpdateScale();
			}
		}
	}
}
