/*
 * Edits the stored sound settings for music, effects, the slider sound and interface sounds, and
 * one decision at close settles their fate: OK saves them, while Cancel or the close button
 * reloads the saved values and drops every change made here. Each channel has a slider that sets
 * the live volume and a mute/unmute pair that writes 0 or 0.5 into the settings. One update method
 * per channel swaps which button of the pair is visible. The ready flag keeps slider handlers from
 * playing preview sounds until loading completes, and again once closing begins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using midavan.Class;
using midavan.Control;

namespace midavan.Dialog
{
	/// <summary>
	/// Interaction logic for SettingsDialog.xaml
	/// </summary>
	public partial class SettingsDialog : BaseDialog
	{
		/// <summary>
		/// False until Loaded has registered the grid and synced the mute buttons, and again from
		/// closing on; while false, slider changes play no preview or slider sound.
		/// </summary>
		private bool ready;
		/// <summary>
		/// True between the slider's thumb drag start and drag completion, so value changes in
		/// between count as one continuous move.
		/// </summary>
		private bool dragging;
		/// <summary>
		/// Gives audible feedback for moves of the slider-volume slider; built once with fixed
		/// parameters and driven only by that slider's handlers.
		/// </summary>
		private readonly SliderSound ssSlider;
		private bool saveChanges;

		public SettingsDialog()
		{
			InitializeComponent();
			ready = false;
			saveChanges = false;
			this.Loaded += new RoutedEventHandler(SettingsDialog_Loaded);

			ssSlider = new SliderSound(1, 66, 0, new double[] { 2 }, 0, 1, true);
		}

		private void SettingsDialog_Loaded(object sender, EventArgs e)
		{
			jalrora.Class.UnitManager.RegisterGrid(MainGrid);
			jalrora.Class.UnitManager.RegisterProperties(cboUndo, FontSizeProperty);
			jalrora.Class.UnitManager.RegisterProperties(chkSave, LayoutTransformProperty);
			jalrora.Class.UnitManager.RegisterProperties(chkHints, LayoutTransformProperty);
			jalrora.Class.UnitManager.RegisterProperties(chkSimpleCursor, LayoutTransformProperty);

			UpdateMuteMusic();
			UpdateMuteSFX();
			UpdateMuteSlider();
			UpdateMuteUI();
			ready = true;
		}

		private void UpdateMuteMusic()
		{
			bool mute = Properties.Settings.Default.MusicVolume <= 0;

			// A volume of 0 or less counts as muted: for example, 0 shows only the unmute button
			// and 0.5 only the mute button; Hidden keeps each button's layout space while it is
			// swapped out.
			MuteMusicButton.Visibility = mute ? Visibility.Hidden : Visibility.Visible;
			UnmuteMusicButton.Visibility = mute ? Visibility.Visible : Visibility.Hidden;
		}

		private void UpdateMuteSFX()
		{
			bool mute = Properties.Settings.Default.SFXVolume <= 0;

			MuteSFXButton.Visibility = mute ? Visibility.Hidden : Visibility.Visible;
			UnmuteSFXButton.Visibility = mute ? Visibility.Visible : Visibility.Hidden;
		}

		private void UpdateMuteSlider()
		{
			bool mute = Properties.Settings.Default.SliderVolume <= 0;

			MuteSliderButton.Visibility = mute ? Visibility.Hidden : Visibility.Visible;
			UnmuteSliderButton.Visibility = mute ? Visibility.Visible : Visibility.Hidden;
		}

		private void UpdateMuteUI()
		{
			bool mute = Properties.Settings.Default.UIVolume <= 0;

			MuteUIButton.Visibility = mute ? Visibility.Hidden : Visibility.Visible;
			UnmuteUIButton.Visibility = mute ? Visibility.Visible : Visibility.Hidden;
		}

		private void MuteMusicButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.MusicVolume = 0;
			UpdateMuteMusic();
		}

		private void UnmuteMusicButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.MusicVolume = 0.5;
			UpdateMuteMusic();
		}

		private void MusicSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Sound.SetVolume(Sound.EffectType.Music, e.NewValue);
			UpdateMuteMusic();
		}

		private void SliderSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (ready)
			{
				if (dragging)
				{
					ssSlider.Moving(e.NewValue);
				}
				else
				{
					// A change without a thumb drag, such as a track click or an arrow key, is
					// played as a complete move from start to end in one step.
					ssSlider.StartMove(e.NewValue);
					ssSlider.EndMove();
				}
			}

			UpdateMuteSlider();
		}

		private void SliderSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			ssSlider.StartMove(SliderSlider.Value);
			dragging = true;
		}

		private void SliderSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			ssSlider.EndMove();
			dragging = false;
		}

		private void MuteSFXButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.SFXVolume = 0;
			UpdateMuteSFX();
		}

		private void UnmuteSFXButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.SFXVolume = 0.5;
			UpdateMuteSFX();
		}

		private void SFXSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Sound.SetVolume(Sound.EffectType.SFX, e.NewValue);

			if (ready)
			{
				Sound.Play(Sound.Effect.Redo);
			}

			UpdateMuteSFX();
		}

		private void MuteSliderButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.SliderVolume = 0;
			UpdateMuteSlider();
		}

		private void UnmuteSliderButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.SliderVolume = 0.5;
			UpdateMuteSlider();
		}

		private void MuteUIButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.UIVolume = 0;
			UpdateMuteUI();
		}

		private void UnmuteUIButton_Click(object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.UIVolume = 0.5;
			UpdateMuteUI();
		}

		private void UISlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Sound.SetVolume(Sound.EffectType.UI, e.NewValue);

			if (ready)
			{
				Sound.Play(Sound.Effect.WindowOpen);
			}

			UpdateMuteUI();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			saveChanges = true;
			Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		protected override void BaseDialog_Closed(object sender, EventArgs e)
		{
			// Cleared before saving or reloading so that value changes arriving during close play
			// no sound.
			ready = false;

			if (saveChanges)
			{
				Properties.Settings.Default.Save();
			}
			else
			{
				// Reload discards every setting changed while the dialog was open, including the
				// mute and unmute clicks, and returns to the last saved state.
				Properties.Settings.Default.Reload();
			}

			base.BaseDialog_Closed(sender, e);
		}
	}
}
