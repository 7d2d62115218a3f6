using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Fart
{
    /// <summary>
    /// Plays the tune's notes as the player hits them, from one sample.
    /// </summary>
    public class TunePlayer
    {
        private SoundEffect sample;

        public void LoadContent()
        {
            sample = FartGame.TheGame.Content.Load<SoundEffect>("Content/Sounds/Note");
        }

        /// <summary>
        /// note is in semitones from the sample's own pitch. The round's speed raises it as a
        /// faster tape would; the sound plays at most an octave away either way.
        /// </summary>
        public void PlayNote(int note, int volume, float speed)
        {
            if (FartGame.SOUND_OFF)
            {
                return;
            }

            float pitch = note / 12.0f + (float)Math.Log(speed, 2);
            sample.Play(volume, MathHelper.Clamp(pitch, -1.0f, 1.0f), 0.0f);
        }
    }
}
