/*
 * Plays one layer of background audio by switching at random between several songs or sound
 * effects, each wrapped in a SoundEffectController. Activate silences and stops every controller
 * and starts the first sound. After that, each Update adds elapsed time and, once a randomly drawn
 * interval has passed, crossfades from the current controller to a different one. Setting
 * StoppingSounds freezes that timer and stops the current controller once its volume reaches zero.
 * Every controller still receives Update on every frame while the layer is active.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace IonBall
{
    public class SoundLayer
    {
        /// <summary>
        /// Until Activate sets this, Update returns at once and no controller advances.
        /// </summary>
        private bool m_Active;

        private List<SoundEffectController> m_Controllers;
        /// <summary>
        /// Index of the controller currently faded in; it starts at 0.
        /// </summary>
        private int m_ControllerIndex;

        private bool m_Looping;

        /// <summary>
        /// Bounds for the random wait, in the same units as Update's elapsed value, between one
        /// switch and the next.
        /// </summary>
        private double m_MinTime, m_MaxTime;
        private double m_StartTime;
        /// <summary>
        /// m_Time is the wait chosen for the current sound and m_Timer is the time accumulated
        /// since then.
        /// </summary>
        private double m_Time, m_Timer;

        private bool m_StoppingSounds;
        private bool m_UsingMediaPlayer;

        public bool StoppingSounds { set { m_StoppingSounds = value; } }

        public bool UsingMediaPlayer { get { return m_UsingMediaPlayer; } }

        /// <summary>
        /// Constructor for a sound layer with songs
        /// </summary>
        public SoundLayer(bool looping, double minTime, double maxTime, double startTime, params Song[] songs)
            : this(looping, minTime, maxTime, startTime)
        {
            m_Controllers = new List<SoundEffectController>(songs.Length);
            for (int i = 0; i < songs.Length; ++i)
            {
                m_Controllers.Add(new SoundEffectController(songs[i], m_Looping));
            }
            m_UsingMediaPlayer = true;
        }

        /// <summary>
        /// Constructor for a sound layer with sound effects
        /// </summary>
        public SoundLayer(bool looping, double minTime, double maxTime, double startTime, params SoundEffect[] effects)
            : this(looping, minTime, maxTime, startTime)
        {
            m_Controllers = new List<SoundEffectController>(effects.Length);
            for (int i = 0; i < effects.Length; ++i)
            {
                m_Controllers.Add(new SoundEffectController(effects[i], m_Looping));
            }
         
            m_UsingMediaPlayer = false;
        }

        /// <summary>
        /// Sets only the timing fields; the public constructors chain here first, so m_Looping is
        /// already set when they build their controllers.
        /// </summary>
        internal SoundLayer(bool looping, double minTime, double maxTime, double startTime)
        {
            m_Looping = looping;
            m_MinTime = minTime;
            m_MaxTime = maxTime;
            m_StartTime = startTime;
        }

        private void PlayNextSound()
        {
            if (m_Controllers.Count > 1)
            {
                // Pick another sound to play
                int next = RandomHelper.GetRandomInt(m_Controllers.Count - 1) + 1;
                int index = 0;
                for (int i = 0; i < m_Controllers.Count; ++i)
                {
                    if (m_ControllerIndex != i)
                        ++index;

                    if (index == next)
                    {
                        next = i;
                        break;
                    }
                }

                // Start the new one and fade out the old
                m_Controllers[m_ControllerIndex].Fade(FadeDirection.Out, 3.0);
                m_Controllers[next].Fade(FadeDirection.In, 3.0);
                m_ControllerIndex = next;
            }
            else
            {
                // Only 1 sound, start it if not playing
                if (!m_Controllers[0].IsPlaying || m_Controllers[0].Volume == 0.0f)
                {
                    m_Controllers[0].Fade(FadeDirection.In, 0.0);
                }
            }

            // Reset timer and get time until next song
            m_Time = RandomHelper.GetRandomFloat((float)m_MinTime, (float)m_MaxTime);
            m_Timer = 0;
        }

        /// <summary>
        /// Sets the volume of the layer, all songs will be set to that volume on the fly
        /// </summary>
        public void SetVolume(float volume, bool limit)
        {
            // With limit set, the volume acts as a ceiling: only louder controllers are lowered
            // and quieter ones stay as they are.
            for (int i = 0; i < m_Controllers.Count; ++i)
            {
                if (limit)
                {
                    if (m_Controllers[i].Volume > volume)
                        m_Controllers[i].SetVolume(volume);
                }
                else
                    m_Controllers[i].SetVolume(volume);
            }
        }

        public void SetSongsMasterVolume()
        {
            for (int i = 0; i < m_Controllers.Count; ++i)
            {
                m_Controllers[i].SetSongMasterVolume();
            }
        }

        public void Activate()
        {
            m_Active = true;
            m_StoppingSounds = false;
            for (int i = 0; i < m_Controllers.Count; ++i)
            {
                m_Controllers[i].SetVolume(0.0f);
                m_Controllers[i].Stop();
            }

            // Activate has just zeroed and stopped every controller, so this call always starts a
            // sound.
            PlayNextSound();
            // This overrides the random wait that PlayNextSound drew, so the first switch comes
            // after the fixed start time.
            m_Time = m_StartTime;
        }

        public void Update(double elapsed)
        {
            if (!m_Active)
                return;

            if (!m_StoppingSounds)
            {
                m_Timer += elapsed;

                if (m_Timer >= m_Time)
                    PlayNextSound();
            }
            else
            {
                // While stopping, the current sound is stopped only after its fade has brought its
                // volume to exactly zero.
                if (m_Controllers[m_ControllerIndex].Volume == 0.0f)
                    m_Controllers[m_ControllerIndex].Stop();
            }

            for (int i = 0; i < m_Controllers.Count; ++i)
            {
                m_Controllers[i].Update(elapsed);
            }
        }
    }
}
