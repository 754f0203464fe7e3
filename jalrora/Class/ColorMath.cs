/*
 * Converts between WPF Color, with byte channels 0..255, and HSLA, with hue, saturation, lightness
 * and alpha all on 0..1. On top of that it builds lighter and darker shades, a hue-aware mix of
 * two colours, and random colours. All these operations work on HSLA values and turn back into a
 * Color only at the end, through HslaToColor.
 */
using System;
using System.Windows.Media;

namespace jalrora.Class
{
	public class HSLA
	{
		public double H { get; set; }
		public double S { get; set; }
		public double L { get; set; }
		public double A { get; set; }

		/// <summary>
		/// Each read converts the current parts afresh; a write converts once and overwrites all
		/// four parts, alpha included.
		/// </summary>
		public Color Color
		{
			get {
				return ColorMath.HslaToColor(this);
			}
			set {
				HSLA hsla = ColorMath.ColorToHsla(value);
				H = hsla.H;
				S = hsla.S;
				L = hsla.L;
				A = hsla.A;
			}
		}

		public HSLA(double h, double s=1.0, double l=0.5, double a=1.0)
		{
			H = h;
			S = s;
			L = l;
			A = a;
		}

		public HSLA Lighten(double amount)
		{
			// L moves toward 1 by the fraction amount, on a copy: L 0.4 with amount 0.5 gives 0.4
			// + 0.6 * 0.5 = 0.7.
			HSLA lighter = (HSLA)MemberwiseClone();
			lighter.L = L + (1 - L) * amount;
			return lighter;
		}
		public HSLA Darken(double amount)
		{
			HSLA darker = (HSLA)MemberwiseClone();
			// L moves toward 0 by the fraction amount: L 0.4 with amount 0.5 gives 0.2.
			darker.L = L - (L * amount);
			return darker;
		}

		public void Deconstruct(out double h, out double s, out double l, out double a)
		{
			h = H;
			s = S;
			l = L;
			a = A;
		}
	}

	public static class ColorMath
	{
		/// <summary>
		/// A two-stretch linear hue remap: Unmap sends hue h1 to k1 and h2 to k2, and Map reverses
		/// it.
		/// </summary>
		private struct HueMap
		{
			public double h1, k1, dh1, dk1;
			public double h2, k2, dh2, dk2;
		};

		private const double KC_DULLING = 1.0;
		private const double KC_CLOSENESS = 0.5;
		private const double KC_COMPLEMENT = 0.8;

		/// <summary>
		/// t is shifted by one turn at most, so it must lie in -1..2.
		/// </summary>
		private static double HueToRgbDouble(double p, double q, double t)
		{
			if (t < 0.0) {
				t++;
			}
			if (t > 1.0) {
				t--;
			}
			if (t < 1.0 / 6.0) {
				return p + (q - p) * 6 * t;
			}
			if (t < 1.0 / 2.0) {
				return q;
			}
			if (t < 2.0 / 3.0) {
				return p + (q - p) * (2.0 / 3.0 - t) * 6;
			}
			return p;
		}

		private static byte HueToRgb(double p, double q, double t)
		{
			return (byte)Math.Round(HueToRgbDouble(p, q, t) * 255.0);
		}
		public static Color HslaToColor(double h, double s=1.0, double l=0.5, double a=1.0)
		{
			return HslaToColor(new HSLA(h, s, l, a));
		}
		public static Color HslaToColor(HSLA hsla)
		{
			// Example: h 0, s 1, l 0.5 gives q 1 and p 0; red samples t 1/3 and gets 255, while
			// green samples t 0 and blue t 2/3, and both get 0.
			Color c = new Color();// Scale: 0..1
			if (hsla.S == 0.0) {
				c.R = (byte)Math.Round(255.0 * hsla.L);
				c.G = c.R;
				c.B = c.R;
			}
			else {
				double q, p;
				if (hsla.L < 0.5) {
					q = hsla.L * (1 + hsla.S);
				}
				else {
					q = hsla.L + hsla.S - hsla.L * hsla.S;
				}
				p = 2 * hsla.L - q;
				c.R = HueToRgb(p, q, hsla.H + 1.0 / 3.0);
				c.G = HueToRgb(p, q, hsla.H);
				c.B = HueToRgb(p, q, hsla.H - 1.0 / 3.0);
			}
			c.A = (byte)Math.Round(hsla.A * 255.0);  // 0..255
			return c;
		}
		/// <summary>
		/// Example: pure blue gives l 0.5, s 1 and h = (0 - 0) / 1 + 4 = 4 sixths, so 2/3.
		/// </summary>
		public static HSLA ColorToHsla(Color color)
		{
			double r = color.R / 255.0;
			double g = color.G / 255.0;
			double b = color.B / 255.0;
			double max = Math.Max(Math.Max(r, g), b);
			double min = Math.Min(Math.Min(r, g), b);
			double d = max - min;
			double s, l;
			double h;
			double l2 = max + min;
			l = l2 / 2.0;

			if (d == 0.0) {
				s = 0;
				h = 0;  // No chroma
			}
			else {  // Chromatic data
				if (l > 0.5) {
					s = d / (2 - l2);
				}
				else {
					s = d / l2;
				}

				if (r == max) {
					h = (g - b) / d;
				}
				else {
					if (g == max) {
						h = (b - r) / d + 2.0;
					}
					else {
						h = (r - g) / d + 4.0;
					}
				}
				if (h < 0) {
					h += 6;
				}
				h /= 6.0;
			}

			return new HSLA(h, s, l, color.A / 255.0);
		}

		public static void LightAndDark(Color color, out Color lightColor, out Color darkColor)
		{
			var hsla = ColorToHsla(color);
			var lighter = hsla.Lighten(0.5);
			var darker = hsla.Darken(0.5);
			lightColor = lighter.Color;
			darkColor = darker.Color;
		}

		/// <summary>
		/// Takes the shorter way round the circle: hues 0.9 and 0.1 give dh 0.2, so ratio 0.25
		/// yields 0.95. A grey's hue is meaningless, so the other hue is used.
		/// </summary>
		private static double HAverage(HSLA hsla1, HSLA hsla2, double ratio)
		{
			if (hsla1.S == 0) { return hsla2.H; }
			if (hsla2.S == 0) { return hsla1.H; }

			double dh = hsla2.H - hsla1.H;
			if (dh <= -0.5) {
				dh += 1.0;
			}
			else if (dh > 0.5) {
				dh -= 1.0;
			}

			double h = hsla1.H + ratio * dh;
			if (h < 0.0) {
				h += 1.0;
			}
			else if (h > 1.0) {
				h -= 1.0;
			}
			return h;
		}

		private static double SAverage(HSLA hsla1, HSLA hsla2, double ratio)
		{
			// At full lightness every saturation is white, so that colour's saturation is ignored.
			if (hsla1.L == 1.0) { return hsla2.S; }
			if (hsla2.L == 1.0) { return hsla1.S; }

			return hsla1.S + (hsla2.S - hsla1.S) * ratio;
		}

		private static double LAverage(HSLA hsla1, HSLA hsla2, double ratio)
		{
			return hsla1.L + (hsla2.L - hsla1.L) * ratio;
		}

		private static HSLA HSLAverage(HSLA hsla1, HSLA hsla2, double ratio)
		{
			// Alpha is not passed, so it takes the default 1.0 and every mix comes out opaque.
			return new HSLA(HAverage(hsla1, hsla2, ratio), SAverage(hsla1, hsla2, ratio), LAverage(hsla1, hsla2, ratio));
		}

		/// <summary>
		/// When the two hues are far apart, the result loses saturation, most at ratio 0.5, so
		/// opposite colours meet in grey.
		/// </summary>
		public static Color Mix(Color color1, Color color2, double ratio)
		{
			HueMap hueMap;
			hueMap.h1 = 0.0; hueMap.k1 = 0.0;
			hueMap.dh1 = hueMap.h1 - 0.0;
			hueMap.dk1 = hueMap.k1 - 0.0;
			hueMap.h2 = 0.0; hueMap.k2 = 0.0;
			hueMap.dh2 = hueMap.h2 - hueMap.h1;
			hueMap.dk2 = hueMap.k2 - hueMap.k1;

			HSLA hsla1 = ColorToHsla(color1);
			HSLA hsla2 = ColorToHsla(color2);

			if ((hsla1.S < 0.0 && hsla2.S >= 0.0) || (hsla1.L < 0 && hsla2.L >= 0) || (hsla1.L > 0.0 && hsla2.L <= 0.0)) {
				hsla1.H = hsla2.H;
			}
			else if ((hsla2.S < 0.0 && hsla1.S >= 0.0) || (hsla2.L < 0.0 && hsla1.L >= 0.0) || (hsla2.L > 230.0 && hsla1.L <= 0.0)) {
				hsla2.H = hsla1.H;
			}

			Unmap(hsla1, ref hueMap);
			Unmap(hsla2, ref hueMap);

			HSLA hsla = HSLAverage(hsla1, hsla2, ratio);
			// Hue gap doubled to a 0..1 scale where 1 means opposite hues, whichever hue is lower.
			// A grey has no real hue, as in HAverage, so it leaves no gap.
			double deltaH = (hsla1.S == 0 || hsla2.S == 0) ? 0 : Math.Abs(hsla1.H - hsla2.H) * 2;
			if (deltaH > 1.0) deltaH = 2.0 - deltaH;
			// Example: hues 0.0 and 0.3 give a gap of 0.6, which is rescaled to 0.2; at ratio
			// 0.25, ratioH is 0.5, so saturation is scaled by 0.9.
			if (deltaH > KC_CLOSENESS) {
				deltaH = (deltaH - KC_CLOSENESS) / (1.0 - KC_CLOSENESS);
				double ratioH = ratio * 2.0;
				if (ratioH > 1.0) ratioH = 2.0 - ratioH;
				hsla.S *= 1 - (KC_DULLING * ratioH * deltaH);

				//  If colors are complements, select color according to ratio
				if (deltaH > KC_COMPLEMENT) {
					// Near-opposite hues get no in-between hue: the result takes the hue of the
					// colour that ratio is nearer to.
					if (ratio < 0.5) { hsla.H = hsla1.H; }
					else { hsla.H = hsla2.H; }
				}
			}
			Map(hsla, ref hueMap);

			return hsla.Color;
		}

		private static readonly Random random = new Random();

		private static readonly double[] hues = new double[] { 0, 1.0 / 12.0, 1.0 / 6.0, 2.0 / 6.0, 1.0 / 2.0, 4.0 / 6.0, 3.0 / 4.0, 5.0 / 6.0, 1 };
		private static readonly double[] sats = new double[] { 0.3, 0.6, 0.8, 0.9, 0.95, 1 };
		private static readonly double[] lights = new double[] { 0.25, 0.40, 0.45, 0.50, 0.55, 0.65, 0.8 };

		private static double RandWithinSet(double[] values)
		{
			int cnt = values.Length;
			// Next(cnt - 1) returns 0..cnt-2, so values[i + 1] stays in range; a table needs at
			// least two entries.
			int i = random.Next(cnt - 1);
			double ratio = random.NextDouble();
			return values[i] + ratio * (values[i + 1] - values[i]);
		}

		public static Color RandomColor()
		{
			return new HSLA(RandWithinSet(hues), RandWithinSet(sats), RandWithinSet(lights)).Color;
		}

		static void Unmap(HSLA hsla, ref HueMap a)
		{
			// Each stretch leaves out its end point, so a stretch of no width is never divided by.
			// Mix's map holds only zeros, so every hue passes through unchanged.
			if (hsla.H < a.h1) {
				hsla.H = hsla.H * a.dk1 / a.dh1;
			}
			else if (hsla.H < a.h2) {
				hsla.H = a.k1 + ((hsla.H - a.h1) * a.dk2 / a.dh2);
			}
		}

		static void Map(HSLA hsla, ref HueMap a)
		{
			if (hsla.H < a.k1) {
				hsla.H = hsla.H * a.dh1 / a.dk1;
			}
			else if (hsla.H < a.k2) {
				hsla.H = a.h1 + ((hsla.H - a.k1) * a.dh2 / a.dk2);
			}
		}
	}

}
