/*
 * Wraps either a sound effect instance or a song played through the shared MediaPlayer, and ramps
 * its volume for fades. Fade sets the direction and duration and, for a fade in, starts playback
 * at zero volume; Update must then be called each frame to move the ramp along until it reaches
 * the end. Song operations are skipped while the game does not control the media player, and
 * IsPlaying for a song reports the player's state rather than this particular song's.
 */
using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{

    public class SoundEffectController
    {
        SoundEffect m_Effect;
        SoundEffectInstance m_Instance;

        Song m_Song;
        bool m_IsSong;
        bool m_LoopSong;

        double m_FadeTime;
        double m_FadeTimer;
        FadeDirection m_FadeDirection;

        public SoundEffectController(SoundEffect effect, bool loop)
        {
            m_Effect = effect;
            m_Instance = m_Effect.CreateInstance();
            m_Instance.IsLooped = loop;
        }

        public SoundEffectController(Song song, bool loop)
        {
            m_Song = song;
            m_IsSong = true;
            m_LoopSong = loop;
        }

        public bool IsSong
        {
            get { return m_IsSong; }
        }

        public bool IsPlaying
        {
            get
            {
                if (m_IsSong)
                    return MediaPlayer.State == MediaState.Playing;
                else
                    return m_Instance != null && m_Instance.State == SoundState.Playing;
            }
        }

        public float Volume
        {
            get
            {
                if (m_IsSong)
                    return MediaPlayer.GameHasControl ? MediaPlayer.Volume : 0;
                else
                    return m_Instance != null && !m_Instance.IsDisposed ? m_Instance.Volume : 0;
            }
        }

        public void Fade(FadeDirection direction, double fadeTime)
        {
            m_FadeDirection = direction;
            // The floor of 0.05 seconds keeps Update's divisor nonzero and its fade-active check
            // true, so a zero fade time still runs and ends at the final volume.
            m_FadeTime = Math.Max(0.05f, fadeTime);
            m_FadeTimer = 0;

            // Only a fade in touches playback; a fade out just lowers the volume through Update
            // and leaves the sound or song playing.
            if (direction == FadeDirection.In)
            {
                if (m_IsSong)
                {
                    try
                    {
                        if (MediaPlayer.GameHasControl)
                        {
                            MediaPlayer.Volume = 0;
                            MediaPlayer.Play(m_Song);
                            MediaPlayer.IsRepeating = m_LoopSong;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
                else
                {
                    try
                    {
                        m_Instance.Volume = 0;

                        if (m_Instance.State != SoundState.Playing)
                            m_Instance.Play();
                    }
                    catch (InstancePlayLimitException)
                    {
                        //We have already played as many instances as the framework will allow of this instance.
                    }
                }
            }
        }

        public void Stop()
        {
            if (m_IsSong)
            {
                if (MediaPlayer.GameHasControl)
                    MediaPlayer.Stop();
            }
            else
            {
                m_Instance.Stop();
            }
        }

        public void SetVolume(float volume)
        {
            if (m_IsSong)
            {
                if (MediaPlayer.GameHasControl)
                    MediaPlayer.Volume = volume;
            }
            else
            {
                // The given volume is scaled by the master ambient volume here, while song volumes
                // are set exactly as given.
                m_Instance.Volume = volume * AudioManager.MasterAmbientVolume;
            }
        }

        /// <summary>
        /// Only lowers a playing song's volume down to the master ambient volume; it never raises
        /// it.
        /// </summary>
        public void SetSongMasterVolume()
        {
            if (m_IsSong && MediaPlayer.GameHasControl &&
               MediaPlayer.State == MediaState.Playing &&
                AudioManager.MasterAmbientVolume < MediaPlayer.Volume)
            {
                    MediaPlayer.Volume = AudioManager.MasterAmbientVolume;
            }
        }

        public void Update(double elapsed)
        {
            if (m_FadeTime > 0)
            {
                m_FadeTimer += elapsed;
                // Fraction of the fade that is done, capped at one: a 2 second fade after 0.5
                // seconds gives 0.25, so a fade in sets 0.25 and a fade out sets 0.75.
                float amt = (float)Math.Min(1.0, m_FadeTimer / m_FadeTime);

                // Clearing the fade time stops later updates once this last volume has been set.
                if (amt == 1)
                    m_FadeTime = 0;

                // a sound effect's SetVolume applies the master ambient volume itself
                SetVolume(((m_FadeDirection == FadeDirection.Out ? 1 - amt : amt)) * (m_IsSong ? AudioManager.MasterAmbientVolume : 1));
            }
        }
    }
}
