/*
 * Holds one particle owned by an Emitter, which supplies damping, gravity and the scale midpoint
 * through the parent reference. Activate resets the particle. Update then advances it by elapsed
 * time: it moves the particle, interpolates scale and colour over the particle's normalized age,
 * spins it through full turns, and returns false once the lifespan is used up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public class Particle
    {
        private Emitter m_Parent;                    // the emitter parent of this particle

        private bool m_Active;                      // is the object active
        private double m_Age;                        // the age of the particle (0 - 1)
        private double m_Life;
        /// <summary>
        /// Age is m_Life divided by this, clamped to 1, so with a positive elapsed time a zero
        /// lifespan ends the particle on its first update.
        /// </summary>
        private double m_Lifespan;

        private Vector2 m_Position;                  // position of the particle
        private float m_Rotation;                    // rotation of the particle
        private float m_RotationTime;                // the time it takes the particle to rotation 360degrees
        private float m_RotationTimer;
        private bool m_RotateCycle;                  // should the particle do a full 360 degree rotation

        private float m_StartScale;                  // scale of the object on spawn
        private float m_MiddleScale;                 // scale of the object half way through life
        private float m_EndScale;                    // scale of the object on death
        private float m_Scale;                       // the final scale of the object

        private Vector4 m_StartColour;              // color of the object on spawn
        private Vector4 m_EndColour;                // color of the object on death
        private Vector4 m_Colour;                  // final color

        private Vector2 m_Velocity;

        public Particle(Emitter parent)
        {
            m_Parent = parent;
        }

        public bool Active
        {
            get { return m_Active; }
        }

        public Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public float Rotation
        {
            get { return m_Rotation; }
        }

        public float Scale
        {
            get { return m_Scale; }
        }

        public Vector4 Colour
        {
            get { return m_Colour; }
        }

        // sets an absolute rotation value, in degrees,
        // and forces no rotation sequence
        public void SetStaticRotation(float absoluteRotation)
        {
            // Activate turns the cycle back on, so this only takes effect when called after
            // Activate.
            m_RotateCycle = false;
            m_Rotation = absoluteRotation;
        }

        public void Activate(Vector2 position, Vector4 startColour, Vector4 endColour, Vector2 initialVelocity, float startScale, float middleScale, float endScale, float rotationTime, double lifeSpan)
        {
            m_Position = position;
            m_StartColour = startColour;
            m_EndColour = endColour;
            m_Velocity = initialVelocity;

            m_StartScale = startScale;
            m_MiddleScale = middleScale;
            m_EndScale = endScale;

            m_RotationTime = rotationTime;

            m_Lifespan = lifeSpan;
            m_Rotation = 0;

            m_Life = 0;
            m_RotationTimer = 0;

            m_RotateCycle = true;

            m_Scale = startScale;
            m_Active = true;
        }

        public bool Update(double elapsed)
        {
            m_Life += elapsed;
            m_Age = Math.Min(1.0d, m_Life / m_Lifespan);

            if (m_Parent.DampingCoefficient > 0)
            {
                // Damping pushes each axis toward zero by a fixed amount per second, using that
                // axis's sign; coefficient 2, elapsed 0.5 and velocity (3,-1) give (2,0).
                var dampingForce = m_Parent.DampingCoefficient * (float)elapsed;
                var xDampingForce = dampingForce * -Math.Sign(m_Velocity.X);
                var yDampingForce = dampingForce * -Math.Sign(m_Velocity.Y);

                m_Velocity.X += xDampingForce;
                m_Velocity.Y += yDampingForce;
            }

            // Movement uses the velocity from before gravity is added, so gravity shows from the
            // next update.
            m_Position += m_Velocity * (float)elapsed;
            m_Velocity += m_Parent.GravityDirectionalForce * (float)elapsed;

            #region scale
            // With a positive midpoint, scale runs linearly from start to middle before it and
            // from middle to end after it; start 1, middle 3, end 0, midpoint 0.5 at age 0.75 give
            // 3 + (0 - 3) * (0.25 / 0.5) = 1.5. Otherwise the middle scale is ignored.
            if (m_Parent.MiddlePosition > 0)
            {
                if (m_Age < m_Parent.MiddlePosition)
                    m_Scale = m_StartScale + ((m_MiddleScale - m_StartScale) * ((float)m_Age / m_Parent.MiddlePosition));
                else
                    m_Scale = m_MiddleScale + ((m_EndScale - m_MiddleScale) * (((float)m_Age - m_Parent.MiddlePosition) / (1.0f - m_Parent.MiddlePosition)));
            }
            else
                m_Scale = MathHelper.Lerp(m_StartScale, m_EndScale, (float)m_Age);
            #endregion

            #region colour
            m_Colour.X = MathHelper.Lerp(m_StartColour.X, m_EndColour.X, (float)m_Age);
            m_Colour.Y = MathHelper.Lerp(m_StartColour.Y, m_EndColour.Y, (float)m_Age);
            m_Colour.Z = MathHelper.Lerp(m_StartColour.Z, m_EndColour.Z, (float)m_Age);
            m_Colour.W = MathHelper.Lerp(m_StartColour.W, m_EndColour.W, (float)m_Age);
            #endregion

            #region rotation
            // The angle climbs from 0 to 360 degrees over m_RotationTime and is stored in radians;
            // the timer restarts after a full turn, dropping any overshoot.
            if (m_RotateCycle)
            {
                m_RotationTimer += (float)elapsed;
                float progress = Math.Min(1.0f, m_RotationTimer / m_RotationTime);

                float completeRotation = 360 * progress;
                m_Rotation = MathHelper.ToRadians(completeRotation);

                if (progress == 1.0f)
                    m_RotationTimer = 0;
            }
            #endregion

            // Because of the Math.Min clamp, the age equals exactly 1 once life reaches or passes
            // the lifespan.
            if (m_Age == 1.0d)
                m_Active = false;

            return m_Active;
        }
    }
}
