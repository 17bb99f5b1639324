/*
 * Groups several emitters so one particle effect can be placed, recoloured, started, advanced and
 * drawn as a unit. Trigger starts every emitter, plays the sound unless it is None, and may attach
 * a game object whose movement each frame is added to the active emitters as a trail offset.
 * Update must then run each frame: it advances active emitters and, once none remain active,
 * detaches the object and marks the set inactive.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    public class EmitterSet
    {
        private bool m_Active;
        private IBObject m_GameObject;

        private SoundEffectType m_SoundEffect;

        private ParticleEffect m_Effect;
        private List<Emitter> m_Emitters;

        private Vector2 m_Position;
        /// <summary>
        /// X and Y are passed as the bounds of the random factor that scales the attached object's
        /// last-frame movement.
        /// </summary>
        private Vector2 m_MoveTrail;

        public EmitterSet(ParticleEffect effect, SoundEffectType soundEffect, Vector2 moveTrail)
        {
            m_Effect = effect;
            m_Emitters = new List<Emitter>();

            m_SoundEffect = soundEffect;

            m_MoveTrail = moveTrail;
        }

        public bool Active
        {
            get { return m_Active; }
        }

        public ParticleEffect Effect
        {
            get { return m_Effect; }
        }

        public Vector2 Position
        {
            get { return m_Position; }

            // Every emitter is moved to the same point, so emitters added later keep their own
            // position until the next assignment.
            set
            {
                m_Position = value;

                for (int i = 0; i < m_Emitters.Count; i++)
                    m_Emitters[i].Position = m_Position;
            }
        }

        public void AddEmitter(Emitter emitter)
        {
            m_Emitters.Add(emitter);
        }

        public void Trigger()
        {
            Trigger(null);
        }

        public void Trigger(IBObject gameObject)
        {
            m_Active = true;
            for (int i = 0; i < m_Emitters.Count; i++)
                m_Emitters[i].Trigger();

            // The parameterless overload passes null, which detaches any object left from an
            // earlier trigger.
            m_GameObject = gameObject;

            if (m_SoundEffect != SoundEffectType.None)
                AudioManager.PlaySound(m_SoundEffect);
        }

        public void SetColours(Color startColor, Color endColor)
        {
            for(int i = 0; i < m_Emitters.Count; i++)
            {
                m_Emitters[i].StartColour = startColor;
                m_Emitters[i].EndColour = endColor; 
            }
        }

        public void Stop()
        {
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                    m_Emitters[i].Stop();
            }
        }

        public void Update(double elapsed)
        {
            int counter = 0;
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                {
                    if (m_GameObject != null)
                    {
                        // Example: if the object moved from (10,0) to (14,0) and the random factor
                        // is 0.5, each active emitter is offset by (2,0) this frame.
                        Vector2 offset = (m_GameObject.Position - m_GameObject.LastPosition) * RandomHelper.GetRandomFloat(m_MoveTrail.X, m_MoveTrail.Y);
                        m_Emitters[i].AddOffset(offset);
                    }

                    m_Emitters[i].Update(elapsed);
                    counter++;
                }
            }

            // The set is marked inactive only here, so after Stop it stays active until an Update
            // finds no active emitter.
            if (counter == 0)
            {
                m_GameObject = null;
                m_Active = false;
            }
        }

        public void Draw(SpriteBatch batch)
        {
            for (int i = 0; i < m_Emitters.Count; i++)
            {
                if (m_Emitters[i].Active)
                    m_Emitters[i].Draw(batch);
            }
        }
    }
}
