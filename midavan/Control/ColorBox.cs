/*
 * Shows a color swatch: the box is filled with Color and has a thick rounded border shaded in two
 * tones, a lighter and a darker variant of that color, split along a diagonal. Up sets which tone
 * takes which half, so the box looks raised or sunken. Setting either property rebuilds the
 * brushes right away.
 */
using jalrora.Class;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace midavan.Control
{
	public class ColorBox : Border
	{
		private LinearGradientBrush borderBrush;

		public Color Color
		{
			get => color;
			set => SetColor(value);
		}

		public bool Up
		{
			get => up;
			set => SetUp(value);
		}

		private Color color = Colors.Silver;
		private bool up = true;

		public ColorBox()
		{
			BorderThickness = new Thickness(4);
			CornerRadius = new CornerRadius(8);
			Loaded += ColorBox_Loaded;
		}

		private void ColorBox_Loaded(object sender, RoutedEventArgs e)
		{
			// Hands these size properties to UnitManager once the control is loaded.
			UnitManager.RegisterProperties(this,
				WidthProperty,
				HeightProperty,
				BorderThicknessProperty,
				CornerRadiusProperty
			);
		}

		private void MakeBorderBrush()
		{
			ColorMath.LightAndDark(Color, out Color lightColor, out Color darkColor);
			// Up puts the lighter tone at the gradient's start; false swaps the tones so the bevel
			// looks pressed in.
			Color bevelStart = up ? lightColor : darkColor;
			Color bevelEnd = up ? darkColor : lightColor;
			var myGradientStopCollection = new GradientStopCollection
			{
				new GradientStop(bevelStart, 0.0),
				new GradientStop(bevelStart, 0.45),
				new GradientStop(bevelEnd, 0.55),
				new GradientStop(bevelEnd, 1.0)
			};
			// The stops make a short blend between 0.45 and 0.55 of a horizontal gradient. Skewing
			// it by -45 degrees about the center tilts that seam into a diagonal.
			borderBrush = new LinearGradientBrush(myGradientStopCollection)
			{
				StartPoint = new Point(0.0, 0.0),
				EndPoint = new Point(1.0, 0.0),
				RelativeTransform = new SkewTransform(-45, 0, 0.5, 0.5)
			};
			Background = new SolidColorBrush(color);
		}

		private void SetColor(Color color)
		{
			this.color = color;
			MakeBorderBrush();
			ResetBorder();
		}

		private void SetUp(bool up)
		{
			this.up = up;
			MakeBorderBrush();
			ResetBorder();
		}

		/// <summary>
		/// Public so callers can put the bevel brush back after assigning some other BorderBrush.
		/// </summary>
		public void ResetBorder()
		{
			BorderBrush = borderBrush;
		}
	}
}
