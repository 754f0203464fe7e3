/*
 * Lets the user edit a color with hue, saturation and lightness sliders, starting from
 * ColoringManager.Color. Each slider change writes one component into the shared hsla value, and
 * Update then pushes hsla to all three sliders and the NewBox preview. Each slider's drag start,
 * movement and end events drive its own SliderSound. Only OKButton_Click writes the result back to
 * ColoringManager; the other buttons just close.
 */
using jalrora.Class;
using System.Windows;
using System.Windows.Media;

namespace midavan.Dialog {

	/// <summary>
	/// ColorPickerDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class ColorPickerDialog : BaseDialog {

		/// <summary>
		/// Working color shared by the sliders and the preview.
		/// </summary>
		private HSLA hsla;

		private Class.SliderSound ssH;
		private Class.SliderSound ssL;
		private Class.SliderSound ssS;

		public Color Color {
			get { return hsla.Color; }
			set { SetColor(value); }
		}

		public ColorPickerDialog() {
			InitializeComponent();
			// Created before Color is assigned, because SetColor writes into hsla.
			hsla = new HSLA(0, 0, 0, 0);
			Color = Class.ColoringManager.Color;

			ssH = new Class.SliderSound(Properties.Settings.Default.SliderVolume);
			// The lightness and saturation sounds differ only in the last array, 2 versus 0.5,
			// while the hue sound passes just the volume.
			ssL = new Class.SliderSound(Properties.Settings.Default.SliderVolume, 60, 12, new double[] { 2 });
			ssS = new Class.SliderSound(Properties.Settings.Default.SliderVolume, 60, 12, new double[] { 0.5 });
			HSlider.ValueChanged += HSlider_ValueChanged;
			SSlider.ValueChanged += SSlider_ValueChanged;
			LSlider.ValueChanged += LSlider_ValueChanged;
			HSlider.StartChange += Slider_StartChange;
			SSlider.StartChange += Slider_StartChange;
			LSlider.StartChange += Slider_StartChange;
			HSlider.Changing += Slider_Changing;
			SSlider.Changing += Slider_Changing;
			LSlider.Changing += Slider_Changing;
			HSlider.EndChange += Slider_EndChange;
			SSlider.EndChange += Slider_EndChange;
			LSlider.EndChange += Slider_EndChange;
		}

		private void Update() {
			HSlider.HSLA = hsla;
			SSlider.HSLA = hsla;
			LSlider.HSLA = hsla;
			NewBox.Color = hsla.Color;
		}

		/// <summary>
		/// Also sets OldBox, so OldBox keeps the color assigned here while NewBox follows later
		/// slider edits.
		/// </summary>
		private void SetColor(Color color) {
			hsla.Color = color;
			OldBox.Color = color;
			Update();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		/// <summary>
		/// Returns null for any other sender, but the handlers below are attached only to the three
		/// sliders.
		/// </summary>
		private Class.SliderSound SliderSoundOf(object sender) {
			if (sender == HSlider) return ssH;
			else if (sender == SSlider) return ssS;
			else if (sender == LSlider) return ssL;
			else return null;
		}

		private void Slider_StartChange(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SliderSoundOf(sender).StartMove(e.NewValue);
		}

		private void Slider_Changing(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SliderSoundOf(sender).Moving(e.NewValue);
		}

		private void Slider_EndChange(object sender, RoutedPropertyChangedEventArgs<double> e) {
			SliderSoundOf(sender).EndMove();
		}

		private void HSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			// The slider's double value is narrowed to float for the HSLA component.
			hsla.H = (float)(e.NewValue);
			Update();
		}

		private void SSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			hsla.S = (float)(e.NewValue);
			Update();
		}

		private void LSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			hsla.L = (float)(e.NewValue);
			Update();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e) {
			Class.ColoringManager.Color = hsla.Color;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}
