using Microsoft.Xna.Framework;

namespace IonBall
{
    /// <summary>
    /// Sets off a particle effect again and again, at random times and at random points of an area,
    /// from Activate until Deactivate.
    /// </summary>
    public class EmitterSetTrigger
    {
        /// <summary>
        /// Effects are set off only while m_Active is true, and m_Source is the object they are
        /// attached to.
        /// </summary>
        private ParticleSystem m_ParticleSystem;
        private ParticleEffect m_Effect;
        private double m_MinTime;
        private double m_MaxTime;

        private bool m_Active;
        private IBObject m_Source;
        private Rectangle m_Area;
        private double m_Timer;
        private double m_NextTime;

        /// <summary>
        /// Creates the trigger.
        /// </summary>
        /// <param name="particleSystem">The particle system holding the effect's emitter sets</param>
        /// <param name="minTime">Shortest time in seconds between two triggers</param>
        /// <param name="maxTime">Longest time in seconds between two triggers</param>
        /// <param name="effect">The effect to set off</param>
        public EmitterSetTrigger(ParticleSystem particleSystem, double minTime, double maxTime, ParticleEffect effect)
        {
            m_ParticleSystem = particleSystem;
            m_MinTime = minTime;
            m_MaxTime = maxTime;
            m_Effect = effect;
        }

        /// <summary>
        /// Starts setting off the effect, the first time at once.
        /// </summary>
        /// <param name="source">The object the effects belong to; they move with it</param>
        /// <param name="index">Not used: each trigger takes the first free emitter set of the effect, so that its effects overlap</param>
        /// <param name="area">Screen area the effects appear in</param>
        public void Activate(IBObject source, int index, Rectangle area)
        {
            m_Source = source;
            m_Area = area;
            m_Timer = 0.0;
            // With the timer and the next time both at zero, the first Update after Activate
            // always triggers, even if elapsed is zero.
            m_NextTime = 0.0;
            m_Active = true;
        }

        /// <summary>
        /// Stops setting off the effect; effects already running play out.
        /// </summary>
        public void Deactivate()
        {
            m_Active = false;
            m_Source = null;
        }

        /// <summary>
        /// Sets off at most one effect per call, even when elapsed spans several intervals.
        /// </summary>
        public void Update(double elapsed)
        {
            if (m_Active == false)
            {
                return;
            }

            m_Timer += elapsed;
            if (m_Timer >= m_NextTime)
            {
                // Each point is offset from the area's top-left by a random amount between zero
                // and the area's width and height.
                Vector2 position = new Vector2(m_Area.X + RandomHelper.GetRandomFloat(0.0f, m_Area.Width),
                                               m_Area.Y + RandomHelper.GetRandomFloat(0.0f, m_Area.Height));
                m_ParticleSystem.Trigger(m_Effect, position, m_Source);

                // The timer resets to zero rather than subtracting the interval, so any overshoot
                // is dropped.
                m_Timer = 0.0;
                // The next interval is drawn between minTime and maxTime each time, so the gaps
                // vary.
                m_NextTime = RandomHelper.GetRandomFloat((float)m_MinTime, (float)m_MaxTime);
            }
        }
    }
}
