/*
 * Keeps pools of emitter sets keyed by effect, so several instances of the same effect can play at
 * once. Sets are registered with AddEmitterSet; Trigger then either starts the first idle set in
 * an effect's pool or drives one set chosen by index. Update advances every set in every pool each
 * frame. Draw renders all pools except one excluded effect, so that effect can be drawn separately
 * with DrawBackgroundEmitter without being drawn twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IonBall.Engine;

namespace IonBall
{
    public class ParticleSystem
    {
        /// <summary>
        /// Each list is a pool for one effect; the list order gives the indices used by Trigger,
        /// Stop and SetColours.
        /// </summary>
        Dictionary<ParticleEffect, List<EmitterSet>> m_EmitterSets;
        

        public ParticleSystem()
        {
            m_EmitterSets = new Dictionary<ParticleEffect, List<EmitterSet>>();               
        }

        public void AddEmitterSet(ParticleEffect effect, SoundEffectType soundEffect, params Emitter[] emitters)
        {
            // Passes Vector2.One as the trail value when the caller gives none.
            AddEmitterSet(effect, soundEffect, Vector2.One, emitters);
        }

        public void AddEmitterSet(ParticleEffect effect, SoundEffectType soundEffect, Vector2 moveTrail, params Emitter[] emitters)
        {
            EmitterSet newSet = new EmitterSet(effect, soundEffect, moveTrail);
            int i;
            for (i = 0; i < emitters.Length; i++)
            {
                newSet.AddEmitter(emitters[i]);
            }

            // Repeated calls for the same effect append to its pool and do not replace it, so each
            // call adds one more set that can run at once.
            if (m_EmitterSets.ContainsKey(effect))
            {
                m_EmitterSets[effect].Add(newSet);
            }
            else
            {
                List<EmitterSet> temp = new List<EmitterSet>();
                temp.Add(newSet);
                m_EmitterSets.Add(effect, temp);
            }
        }

        public void Trigger(ParticleEffect effect, Vector2 position)
        {
            Trigger(effect, position, null);
        }

        public void Trigger(ParticleEffect effect, Vector2 position, IBObject gameObject)
        {
            // An emitterIndex of -1 selects the pooled mode, where the first idle set is used.
            Trigger(effect, position, gameObject, -1);
        }

        public void Trigger(ParticleEffect effect, Vector2 position, int emitterIndex)
        {
            Trigger(effect, position, null, emitterIndex);
        }

        public void Trigger(ParticleEffect effect, Vector2 position, IBObject gameObject, int emitterIndex)
        {
            // An effect with no registered sets is ignored without error.
            if (m_EmitterSets.ContainsKey(effect))
            {

                // With an explicit index, an index past the pool's end throws, an idle set is
                // moved and started, and a running set is only moved, so repeated calls can drag
                // an ongoing effect along.
                if (emitterIndex >= 0)
                {
                    if (m_EmitterSets[effect].Count <= emitterIndex)
                    {
                        throw new Exception("Particle emitter does not contain the specified emitterIndex, index out of range");
                    }
                    if (!m_EmitterSets[effect][emitterIndex].Active)
                    {
                        m_EmitterSets[effect][emitterIndex].Position = position;
                        m_EmitterSets[effect][emitterIndex].Trigger(gameObject);
                    }
                    else
                    {
                        m_EmitterSets[effect][emitterIndex].Position = position;
                    }
                }
                else
                {
                    // Starts only the first idle set; if every set in the pool is running, the
                    // trigger is dropped.
                    for (int i = 0; i < m_EmitterSets[effect].Count; i++)
                    {
                        if (!m_EmitterSets[effect][i].Active)
                        {
                            m_EmitterSets[effect][i].Position = position;
                            m_EmitterSets[effect][i].Trigger(gameObject);
                            break;
                        }
                    }
                }


            }
        }

        public void Stop(ParticleEffect effect)
        {
            if (m_EmitterSets.ContainsKey(effect))
            {
                for (int i = 0; i < m_EmitterSets[effect].Count; i++)
                {
                    if (m_EmitterSets[effect][i].Active)
                    {
                        m_EmitterSets[effect][i].Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Stop(effect), this indexes the dictionary and list directly, so an unregistered
        /// effect or an out-of-range index throws.
        /// </summary>
        public void Stop(ParticleEffect effect, int index)
        {
            if (m_EmitterSets[effect][index].Active)
            {
                m_EmitterSets[effect][index].Stop();
            }
        }

        public void SetColours(ParticleEffect effect, int index, Color startColor, Color endColor)
        {
            m_EmitterSets[effect][index].SetColours(startColor, endColor);
        }

        public void Update(double elapsed)
        {
            foreach (KeyValuePair<ParticleEffect, List<EmitterSet>> kvp in m_EmitterSets)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].Update(elapsed);
                }
            }
        }

        public void DrawBackgroundEmitter(SpriteBatch batch, ParticleEffect effect)
        {
            // Throws KeyNotFoundException if no sets were registered for the effect.
            List<EmitterSet> tempSet = m_EmitterSets[effect];
            for (int i = 0; i < tempSet.Count; i++)
            {
                tempSet[i].Draw(batch);
            }
        }

        public void Draw(SpriteBatch batch)
        {
            // ParticleEffect.Null is passed as the excluded key, so every registered pool is drawn
            // unless one was added under Null.
            Draw(batch, ParticleEffect.Null);
        }

        public void Draw(SpriteBatch batch, ParticleEffect excludeSet)
        {
            foreach (KeyValuePair<ParticleEffect, List<EmitterSet>> kvp in m_EmitterSets)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    // The excluded pool is skipped here and can be drawn at another point with
                    // DrawBackgroundEmitter.
                    if (kvp.Key != excludeSet)
                    {
                        kvp.Value[i].Draw(batch);
                    }
                }
            }
        }
    }
}
