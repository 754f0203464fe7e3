using System;
using System.Linq;

namespace midavan.Class
{
    /// <summary>
    /// Makes a dragging sound
    /// </summary>
    public class SliderSound
    {
        private readonly SoundGen sg;
        private double pitchK1, pitchK2, volK1, volK2;
        private readonly double basePitch, rangePitch, min, max, baseVol;
        private readonly bool changeVol;
        /// <summary>
        /// Init for simple dragging sound
        /// </summary>
        /// <param name="baseVol">Typical volume during dragging</param>
        /// <param name="basePitch">Typical note pitch</param>
        /// <param name="rangePitch">Range of tonal values</param>
        /// <param name="chord">Amplitude multiples of chord</param>
        /// <param name="min">Minimum value of scale</param>
        /// <param name="max">Maximum value of scale</param>
        /// <param name="changeVol">Make the volume follow value scale too</param>
        public SliderSound(double baseVol, 
            double basePitch = 60, 
            double rangePitch = 12, 
            double[] chord = null, 
            double min = 0, 
            double max = 1, 
            bool changeVol = false)
        {
            // Each SliderSound owns its own output device and oscillator. A null chord plays a
            // single sine.
            sg = new SoundGen()
            {
                Chord = chord
            };
            this.baseVol = baseVol;
            this.sg.Volume = baseVol;
            this.basePitch = basePitch;
            this.rangePitch = rangePitch;
            this.min = min;
            this.max = max;
            this.changeVol = changeVol;
            PreCalc();
        }
        /// <summary>
        /// Precalculate pitch and volume
        /// </summary>
        private void PreCalc()
        {
            // max must differ from min, or every factor below divides by zero.
            double range = max - min;
            // This is a linear map from min..max: pitch = basePitch + rangePitch * (value - min) /
            // range. With the defaults, value 0 gives note 60 and value 1 gives 72, an octave
            // higher.
            this.pitchK1 = basePitch - rangePitch * min / range;
            this.pitchK2 = rangePitch / range;
            // Volume runs from 0 at min to baseVol at max.
            this.volK1 = baseVol * ( - min / range);
            this.volK2 = baseVol / range;
        }
        /// <summary>
        /// Get pitch from value
        /// </summary>
        /// <param name="value">Value along scale</param>
        /// <returns>Pitch value</returns>
        private double PitchOf(double value)
        {
            return pitchK1 + pitchK2 * value;
        }
        /// <summary>
        /// Volume from value
        /// </summary>
        /// <param name="value">Value along scale</param>
        /// <returns>Volume value</returns>
        private double VolumeOf(double value)
        {
            return volK1 + volK2 * value;
        }
        /// <summary>
        /// Change sound, etc., to match a new scale value
        /// </summary>
        /// <param name="value">Value along scale</param>
        private void SetValue(double value)
        {
            sg.Pitch = PitchOf(value);
            // Without changeVol the volume stays at baseVol.
            if (changeVol)
            {
                sg.Volume = VolumeOf(value);
            }
        }
        /// <summary>
        /// Begin sound for a movement at a point in the scale
        /// </summary>
        /// <param name="value">Value against scale</param>
        public void StartMove(double value)
        {
            // Pitch and volume are set before playback starts so the first samples already use
            // them.
            SetValue(value);
            sg.FadeInPlay();
        }
        /// <summary>
        /// Continue moving through values
        /// </summary>
        /// <param name="value">Value along scale</param>
        public void Moving(double value)
        {
            SetValue(value);
        }
        /// <summary>
        /// End a moving sound
        /// </summary>
        public void EndMove()
        {
            sg.FadeOutStop();
        }
    }
}
