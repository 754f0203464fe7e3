using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Windows;
using WMP = System.Windows.Media.MediaPlayer;

namespace midavan.Class
{
    /// <summary>
    /// Handle sound playback
    /// </summary>
    public class Sound : WMP
    {
        /// <summary>
        /// There is one cached player per effect, created on first use by For.
        /// </summary>
        private static readonly Dictionary<Effect, Sound> sounds = new Dictionary<Effect, Sound>();
        private static readonly Dictionary<EffectType, double> volumes = new Dictionary<EffectType, double>();
        /// <summary>
        /// Sound effects and music listing
        /// </summary>
        public enum Effect
        {
            /// <summary>
            /// Mode Change
            /// </summary>
            ToolChange,
            /// <summary>
            /// Get paint
            /// </summary>
            GetPaint,
            /// <summary>
            /// Page Turn
            /// </summary>
            PageTurn,
            /// <summary>
            /// Stroke
            /// </summary>
            Stroke,
            /// <summary>
            /// Sucking dropper
            /// </summary>
            DropperIn,
            /// <summary>
            /// Releasing dropper
            /// </summary>
            DropperOut,
            /// <summary>
            /// Splash
            /// </summary>
            Splash,
            /// <summary>
            /// Wash
            /// </summary>
            Wash,
            /// <summary>
            /// Undo operation
            /// </summary>
            Undo,
            /// <summary>
            /// Redo operation
            /// </summary>
            Redo,
            /// <summary>
            /// Kea click
            /// </summary>
            Kea,
            /// <summary>
            /// Randomize (desaturate and colorburst)
            /// </summary>
            Random,
            /// <summary>
            /// Window opened
            /// </summary>
            WindowOpen,
            /// <summary>
            /// Window closed
            /// </summary>
            WindowClose,
            /// <summary>
            /// Background music
            /// </summary>
            Music,
        }
        /// <summary>
        /// Volume effect types
        /// </summary>
        public enum EffectType
        {
            /// <summary>
            /// Sound effects
            /// </summary>
            SFX,
            /// <summary>
            /// UI effects
            /// </summary>
            UI,
            /// <summary>
            /// Music
            /// </summary>
            Music
        }
        private bool loop;
        private bool playing;
        /// <summary>
        /// Make a new sound
        /// </summary>
        /// <param name="effect">Which effect it is</param>
        public Sound(Effect effect)
        {
            // The file name is the enum name in lower case; for example, DropperIn loads
            // Assets\audio\dropperin.mp3. Renaming a member changes which file is opened.
            string effectName = effect.ToString("G").ToLower();
            string path = $"Assets\\audio\\{effectName}.mp3";
            Open(new Uri(path, UriKind.Relative));
            // Volume is read from settings once, at creation. SetVolume updates cached players
            // afterwards.
            Volume = GetVolume(TypeOfEffect(effect));
            MediaEnded += Sound_MediaEnded;
        }
        /// <summary>
        /// Play sound, possibly looping
        /// </summary>
        /// <param name="loop">Loop?</param>
        public void Play(bool loop)
        {
            this.loop = loop;
            // Replaying a sound that is still going stops it and rewinds, so it restarts from the
            // beginning.
            if (playing)
            {
                base.Stop();
            }
            Position = TimeSpan.Zero;
            base.Play();
            playing = true;
        }
        /// <summary>
        /// Play sound
        /// </summary>
        public new void Play()
        {
            Play(false);
        }
        /// <summary>
        /// Sound or music has ended
        /// </summary>
        /// <param name="sender">Sound/Music object</param>
        /// <param name="e">Sound event data</param>
        private void Sound_MediaEnded(object sender, EventArgs e)
        {
            // Looping restarts from the start at every end, and playing stays true.
            if (loop)
            {
                Position = TimeSpan.Zero;
                base.Play();
            }
            else
            {
                playing = false;
            }
        }
        /// <summary>
        /// Get the EffectType of an Effect
        /// </summary>
        /// <param name="effect">Effect</param>
        /// <returns>Effect Type</returns>
        private static EffectType TypeOfEffect(Effect effect)
        {
            switch (effect)
            {
                // Kea, WindowOpen and WindowClose are UI sounds, Music is music, and every other
                // effect is SFX.
                case Effect.Kea:
                case Effect.WindowOpen:
                case Effect.WindowClose:
                    return EffectType.UI;
                case Effect.Music:
                    return EffectType.Music;
                default:
                    return EffectType.SFX;
            }
        }
        /// <summary>
        /// Get the volume of an effect type
        /// </summary>
        /// <param name="effectType">Type of effect</param>
        /// <returns>Volume</returns>
        public static double GetVolume(EffectType effectType)
        {
            switch (effectType)
            {
                case EffectType.Music:
                    return Properties.Settings.Default.MusicVolume;
                case EffectType.SFX:
                    return Properties.Settings.Default.SFXVolume;
                case EffectType.UI:
                    return Properties.Settings.Default.UIVolume;
                default:
                    return 1;
            }
        }
        /// <summary>
        /// Set the volume for an effect type
        /// </summary>
        /// <param name="effectType">Type of effect</param>
        /// <param name="value">Volume</param>
        public static void SetVolume(EffectType effectType, double value)
        {
            if (volumes.ContainsKey(effectType))
            {
                volumes[effectType] = value;
            } else
            {
                volumes.Add(effectType, value);
            }
            foreach (Effect e in Enum.GetValues(typeof(Effect)))
            {
                // For creates and opens every player of this type, even ones never played yet.
                if (TypeOfEffect(e) == effectType) For(e).Volume = value;
            }
        }
        /// <summary>
        /// Get sound for an effect
        /// </summary>
        /// <param name="effect">The effect</param>
        /// <returns>A Sound</returns>
        public static Sound For(Effect effect)
        {
            if (!sounds.TryGetValue(effect, out Sound result))
            {
                result = new Sound(effect);
                sounds.Add(effect, result);
            }
            return result;
        }
        /// <summary>
        /// Play sound for an effect
        /// </summary>
        /// <param name="effect">The effect</param>
        /// <param name="loop">Loop it?</param>
        public static void Play(Effect effect, bool loop = false)
        {
            For(effect).Play(loop);
        }
        /// <summary>
        /// Stop playing a sound for an effect
        /// </summary>
        /// <param name="effect">The effect</param>
        public static void Stop(Effect effect)
        {
            // This calls MediaPlayer.Stop, which leaves the playing flag set, so the next Play
            // stops once more before rewinding.
            For(effect).Stop();
        }
    }
    class SoundGenProvider : NAudio.Wave.WaveProvider16
    {
        /// <summary>
        /// This is the largest 16-bit sample. Amplitude must stay at or below it, so Volume is
        /// expected in 0..1.
        /// </summary>
        const short MAX_AMPLITUDE = 32767;
        #region params
        private double phaseAngle = 0d;
        private double previousPitch = 0d;
        private bool fadeIn = false;
        private bool fadeOut = false;
        private double maxAmp;
        private double changeAmp;
        #endregion
        /// <summary>
        /// Even handler for when no sound is playing
        /// </summary>
        public EventHandler GoneQuiet;
        private double volume;
        /// <summary>
        /// Volume
        /// </summary>
        public double Volume { get => volume; set => SetVolume(value); }
        /// <summary>
        /// Initializer for sound generator.
        /// </summary>
        public SoundGenProvider()
            : base(44100, 1) // 44.1kHz, mono (audio environment)
        {
            Volume = 1;
        }
        /// <summary>
        /// Chord of multiple sine waves for additional full sound
        /// </summary>
        public double[] Chord { set; get; }
        /// <summary>
        /// Pitch as a MIDI note number (69 is A4, 440 Hz)
        /// </summary>
        public double Pitch { set; get; }
        /// <summary>
        /// Amplitude of sine wave in audio level set by Volume
        /// </summary>
        public double Amplitude { set; get; }
        /// <summary>
        /// Read data for sounds regulated
        /// </summary>
        /// <param name="buffer">Buffer of coming sounds, etc.</param>
        /// <param name="offset">Offset into buffer to write to</param>
        /// <param name="sampleCount">Number of samples to read</param>
        /// <returns>Count of samples written to buffer</returns>
        public override int Read(short[] buffer, int offset, int sampleCount)
        {
            for (int sampleIndex = 0; sampleIndex < sampleCount; sampleIndex++)
            {
                double usepitch;
                if (Pitch != previousPitch)
                {
                    // Interpolate pitch over time
                    usepitch = (((sampleCount - sampleIndex - 1) * previousPitch) + Pitch) / (sampleCount - sampleIndex);
                    previousPitch = usepitch;
                }
                else
                {
                    // Singular pitch
                    usepitch = Pitch;
                }
                // Convert to Hertz
                double hertz = 440 * Math.Pow(2, (usepitch - 69) / 12.0);
                // sine wave to primary sample
                double delta = Math.Sin(phaseAngle);
                if (Chord != null) // Chordize
                {
                    foreach (double m in Chord)
                    {
                        delta += Math.Sin(phaseAngle * m);
                    }
                    // Dividing by the number of sines keeps the sum within -1..1, so samples stay
                    // within plus or minus Amplitude. Each chord entry multiplies the phase, so 2
                    // adds the octave above.
                    delta /= Chord.Length + 1;
                }
                // Write to buffer
                buffer[offset + sampleIndex] = (short)(Amplitude * delta);
                // Phase change for pitch
                phaseAngle += 2.0 * Math.PI * hertz / WaveFormat.SampleRate;
                // Wrapping keeps the phase small so that the sine stays precise over long play.
                if (phaseAngle > 2.0 * Math.PI) phaseAngle -= 2.0 * Math.PI;
                // Each sample moves Amplitude by changeAmp. Since changeAmp is 2 * maxAmp / 32767,
                // a full fade always takes about 16384 samples, roughly 0.37 s at 44.1 kHz,
                // whatever the volume. Fade-in takes priority, so a fade-out asked for during a
                // fade-in begins only after the fade-in finishes. The fade-in stops at maxAmp, so
                // the last step never overshoots the 16-bit range.
                if (fadeIn)
                {
                    Amplitude += changeAmp;
                    if (Amplitude >= maxAmp)
                    {
                        Amplitude = maxAmp;
                        fadeIn = false;
                    } 
                }
                else if (fadeOut)
                {
                    Amplitude -= changeAmp;
                    if (Amplitude <= 0)
                    {
                        fadeOut = false;
                        // GoneQuiet is what stops the output; Read itself never ends the stream.
                        GoneQuiet?.Invoke(this, new EventArgs());
                    }
                }
            }
            // This always reports the full count, so playback only ends through GoneQuiet.
            return sampleCount;
        }
        /// <summary>
        /// Set a new gradual amplitude
        /// </summary>
        /// <param name="value">Amplitude to gradually set</param>
        private void SetVolume(double value)
        {
            volume = value;
            maxAmp = Math.Round(MAX_AMPLITUDE * volume);
            changeAmp = 2 * maxAmp / MAX_AMPLITUDE;
            // While sounding steadily, Amplitude jumps straight to the new level. While silent or
            // fading it is left alone, so the next fade-in still starts from nothing.
            if (!fadeIn && !fadeOut && Amplitude > 0) Amplitude = MAX_AMPLITUDE * volume;
        }

        /// <summary>
        /// Grow Amplitude to full Amplitude
        /// </summary>
        public void FadeIn()
        { 
            this.fadeIn = true;
            // A fade-out still under way is dropped, so the sound stays on after the fade-in.
            this.fadeOut = false;
        }
        /// <summary>
        /// Fade out amplitude to off.
        /// </summary>
        public void FadeOut()
        {
            this.fadeOut = true;
        }
    }
    /// <summary>
    /// Process sounds and notes/tones through NAudio
    /// </summary>
    class SoundGen
    {
        private readonly WaveOut waveOut;
        private readonly SoundGenProvider osc;
        /// <summary>
        /// the Volume from the Sound Provider
        /// </summary>
        public double Volume
        {
            set => osc.Volume = value;
            get => osc.Volume;
        }
        /// <summary>
        /// Pitch set for Sound Provider
        /// </summary>
        public double Pitch
        {
            set => osc.Pitch = value;
            get => osc.Pitch;
        }
        /// <summary>
        /// Chord set for Sound Provider
        /// </summary>
        public double[] Chord
        {
            set => osc.Chord = value;
            get => osc.Chord;
        }
        /// <summary>
        /// Initiate sound wave
        /// </summary>
        public SoundGen()
        {
            waveOut = new WaveOut();
            osc = new SoundGenProvider
            {
                Amplitude = 0
            };
            osc.GoneQuiet += (sndr, args) =>
                {
                    // This stops the device once a fade-out reaches zero.
                    waveOut.Stop();
                };
            waveOut.Init(osc);
        }
        /// <summary>
        /// Fade in amplitude from nothing, and start sound
        /// </summary>
        public void FadeInPlay()
        {
            // Output starts first, then the amplitude ramps up from its current level.
            waveOut.Play();
            osc.FadeIn();
        }
        /// <summary>
        /// Fade out sound, leaving nothing
        /// </summary>
        public void FadeOutStop()
        {
            // Playback stops later, when the fade-out reaches zero and GoneQuiet fires.
            osc.FadeOut();
        }
    }
}
