using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
	/// <summary>
	/// Manages a list of particles for a particle spawner.
	/// </summary>
	public class Emitter
	{
		// Some things that are checked to handle the state of the emitter (Is it doing stuff, is it fading out, what particles have been
		// assigned to the emitter, and which ones haven't.
		private bool m_Active;
		private bool m_Deactivating;
		private Texture2D m_Texture;
		private Rectangle m_DrawRegion;
		private Vector2 m_Origin;
		private bool m_Continuous;
		private List<Particle> m_Particles;
		private Queue<Particle> m_InactiveParticles;
		/// <summary>
		/// Additive blending by default; this is passed to Begin in Draw.
		/// </summary>
		private BlendState m_BlendMode = BlendState.Additive;

		// Configuration for the emitter: Number of particles, rate of spawning, where they spawn, and with what.
		private int m_MaxParticles;
		private int m_SpawnRate;
		private float m_MinDegrees;
		/// <summary>
		/// The default spawn arc of 0 to 359 degrees covers nearly a full circle.
		/// </summary>
		private float m_MaxDegrees = 359f;
		private Vector2 m_Projection = Vector2.Zero;
		private float m_DampingCoefficient;
		private Vector2 m_Position;
		private Vector2 m_GravityDirectionalForce;
		private double m_ParticleLifespan;
		private Color m_StartColour;
		private Color m_EndColour;
		private float m_StartScale;
		private float m_MiddleScale;
		private float m_MiddlePosition = 0.5f;
		private float m_EndScale;
		private Vector2 m_Direction; // Not set by inspector - Calculated in the generation process, used by particles.
		private float m_ImpulseForce;
		private float m_RotationTime;
		private bool m_StaticRotation;

		// Variance vars
		private Vector2 m_RotationVariant = new Vector2(0.85f, 1.15f);
		/// <summary>
		/// Each variant is a (min, max) multiplier range; the default 0.85 to 1.15 varies the base
		/// value by up to 15% either way.
		/// </summary>
		private Vector2 m_LifespanVariant = new Vector2(0.85f, 1.15f);
		private Vector2 m_ColorVariant = new Vector2(0.85f, 1.15f);
		private Vector2 m_SizeVariant = new Vector2(0.85f, 1.15f);
		private Vector2 m_ImpulseVariant = new Vector2(0.85f, 1.15f);

		// Some variables about the actual spawning
		private double m_SpawnTime;
		/// <summary>
		/// Time accumulated since the last spawn burst, compared with m_SpawnTime.
		/// </summary>
		private double m_SpawnTimer;

		/// <summary>
		/// Constructs a new emitter with a designated texture and budget.
		/// </summary>
		/// <param name="texture">The texture processed from the PNG in the Content project.</param>
		/// <param name="textureIndex">The index of the 128x128 cell within the texture, laid out in rows of three.</param>
		/// <param name="budget">The maximum amount of particles that will ever exist at the same time, with these stats, in this Emitter object.</param>
		public Emitter(Texture2D texture, int textureIndex, int budget)
		{
			m_Texture = texture;

			// Cells are 128 pixels square, three per row. Index 4 gives column 1, row 1, which is
			// (128, 128). The texture must be at least 384 pixels wide.
			m_DrawRegion = new Rectangle(128 * (textureIndex % 3), 128 * (textureIndex / 3), 128, 128);

			// Allocate a particle pool.
			m_Particles = new List<Particle>(budget);
			// Every particle is allocated up front, so the budget caps how many particles can be
			// live at once.
			m_InactiveParticles = new Queue<Particle>(budget);

			// Create all particles.
			for (int i = 0; i < budget; i++)
			{
				Particle particle = new Particle(this);
				m_Particles.Add(particle);
				m_InactiveParticles.Enqueue(particle);
			}

			m_MaxParticles = budget;
			// Rotation and scale pivot on the cell centre, (64, 64).
			m_Origin = new Vector2(m_DrawRegion.Width / 2, m_DrawRegion.Height / 2);
		}

		/// <summary>
		/// Returns whether this emitter is currently doing something
		/// </summary>
		public bool Active
		{
			get { return m_Active; }
		}

		#region Configurable
		public BlendState BlendMode
		{
			get { return m_BlendMode; }
			set { m_BlendMode = value; }
		}

		public bool Continuous
		{
			get { return m_Continuous; }
			set { m_Continuous = value; }
		}

		public int SpawnRate
		{
			get { return m_SpawnRate; }
			set { m_SpawnRate = value; }
		}

		public float MinDegrees
		{
			get { return m_MinDegrees; }
			set { m_MinDegrees = value; }
		}

		public float MaxDegrees
		{
			get { return m_MaxDegrees; }
			set { m_MaxDegrees = value; }
		}

		public Vector2 Projection
		{
			get { return m_Projection; }
			set { m_Projection = value; }
		}

		public float DampingCoefficient
		{
			get { return m_DampingCoefficient; }
			set { m_DampingCoefficient = value; }
		}

		public Vector2 Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public Vector2 GravityDirectionalForce
		{
			get { return m_GravityDirectionalForce; }
			set { m_GravityDirectionalForce = value; }
		}

		public double ParticleLifespan
		{
			get { return m_ParticleLifespan; }
			set { m_ParticleLifespan = value; }
		}

		public Color StartColour
		{
			get { return m_StartColour; }
			set { m_StartColour = value; }
		}

		public Color EndColour
		{
			get { return m_EndColour; }
			set { m_EndColour = value; }
		}

		public float StartScale
		{
			get { return m_StartScale; }
			set { m_StartScale = value; }
		}

		public float MiddleScale
		{
			get { return m_MiddleScale; }
			set { m_MiddleScale = value; }
		}

		public float MiddlePosition
		{
			get { return m_MiddlePosition; }
			set { m_MiddlePosition = value; }
		}

		public float EndScale
		{
			get { return m_EndScale; }
			set { m_EndScale = value; }
		}

		public float ImpulseForce
		{
			get { return m_ImpulseForce; }
			set { m_ImpulseForce = value; }
		}

		public float RotationTime
		{
			get { return m_RotationTime; }
			set { m_RotationTime = value; }
		}

		public bool StaticRotation
		{
			get { return m_StaticRotation; }
			set { m_StaticRotation = value; }
		}

		public double SpawnTime
		{
			get { return m_SpawnTime; }
			set { m_SpawnTime = value; }
		}

		public Vector2 SizeVariant
		{
			get { return m_SizeVariant; }
			set { m_SizeVariant = value; }
		}

		public Vector2 ImpulseVariant
		{
			get { return m_ImpulseVariant; }
			set { m_ImpulseVariant = value; }
		}
		#endregion

		/// <summary>
		/// Sets the direction and returns the rotation in radians.
		/// </summary>
		private float SetDirection()
		{
			m_Direction = Vector2.Zero;
			// Degrees are converted to radians. A 90 degree angle gives the direction (0, 1),
			// which points down in screen space.
			float rotation = MathHelper.ToRadians(RandomHelper.GetRandomFloat(m_MinDegrees, m_MaxDegrees));

			m_Direction.X = (float)Math.Cos(rotation);
			m_Direction.Y = (float)Math.Sin(rotation);

			return rotation;
		}

		/// <summary>
		/// Chooses a colour in the form of a random variation of a base colour between set ranges.
		/// </summary>
		/// <param name="baseColor">The base colour.</param>
		/// <returns>The sampled result.</returns>
		private Vector4 GetColourSample(Color baseColor)
		{
			Vector4 col = baseColor.ToVector4();
			float scale = RandomHelper.GetRandomFloat(m_ColorVariant.X, m_ColorVariant.Y);

			// Only RGB is varied; alpha keeps the base value. Clamping keeps results in range: 0.9
			// * 1.15 = 1.035 becomes 1.
			col.X = MathHelper.Clamp(col.X * scale, 0f, 1f);
			col.Y = MathHelper.Clamp(col.Y * scale, 0f, 1f);
			col.Z = MathHelper.Clamp(col.Z * scale, 0f, 1f);

			return col;
		}

		/// <summary>
		/// Calculates the start position for a particle.
		/// </summary>
		private Vector2 GetStartPosition()
		{
			Vector2 position = m_Position;

			// This is a component-wise product. Projection (20, 20) with direction (0.6, 0.8)
			// spawns 12 right and 16 down of the emitter.
			position += m_Direction * m_Projection;

			return position;
		}

		/// <summary>
		/// Choses the lifespan of a particle using variation.
		/// </summary>
		private double GetLifespan()
		{
			return m_ParticleLifespan * RandomHelper.GetRandomFloat(m_LifespanVariant.X, m_LifespanVariant.Y);
		}

		/// <summary>
		/// Sets the properties of an inactive particle so it becomes active, if there are any inactive particles.
		/// </summary>
		/// <returns>Whether there are any inactive particles to be had, and thus, if the first stage of the particle's state building was competed.</returns>
		private bool SpawnParticle()
		{
			// An empty pool means the budget is used up; callers stop their spawn loop on false.
			if (m_InactiveParticles.Count == 0)
			{
				return false;
			}

			Particle particle = m_InactiveParticles.Dequeue();

			// Must run before GetStartPosition and the impulse calculation, because both read the
			// m_Direction it sets.
			float rotation = SetDirection();

			// Start, middle and end scale are each sampled separately, so the three sizes vary
			// independently.
			particle.Activate(
				GetStartPosition(),
				GetColourSample(m_StartColour),
				GetColourSample(m_EndColour),
				m_Direction * (m_ImpulseForce * RandomHelper.GetRandomFloat(m_ImpulseVariant.X, m_ImpulseVariant.Y)),
				m_StartScale * RandomHelper.GetRandomFloat(m_SizeVariant.X, m_SizeVariant.Y),
				m_MiddleScale * RandomHelper.GetRandomFloat(m_SizeVariant.X, m_SizeVariant.Y),
				m_EndScale * RandomHelper.GetRandomFloat(m_SizeVariant.X, m_SizeVariant.Y),
				m_RotationTime * RandomHelper.GetRandomFloat(m_RotationVariant.X, m_RotationVariant.Y),
				GetLifespan()
				);

			if (m_StaticRotation)
			{
				// A static rotation keeps the particle facing its spawn angle.
				particle.SetStaticRotation(rotation);
			}

			return true;
		}

		/// <summary>
		/// Shifts all active particles visually and mathematically.
		/// </summary>
		/// <param name="offset">The change in position.</param>
		public void AddOffset(Vector2 offset)
		{
			for (int i = 0; i < m_Particles.Count; i++)
			{
				if (m_Particles[i].Active)
				{
					m_Particles[i].Position += offset;
				}
			}
		}

		/// <summary>
		/// Triggers the emitter, spawning the inactive particles, as necessary.
		/// </summary>
		public void Trigger()
		{
			// A SpawnTime of zero means a one-shot burst that fills as much of the budget as the
			// pool allows.
			if (m_SpawnTime == 0)
			{
				for (int i = 0; i < m_MaxParticles; i++)
				{
					if (!SpawnParticle())
					{
						break;
					}
				}
			}

			// Resetting the timer makes the first continuous burst wait a full SpawnTime.
			m_SpawnTimer = 0;
			m_Active = true;
			m_Deactivating = false;
		}

		/// <summary>
		/// Triggers the emitter to stop spawning new particles, and starts fading out.
		/// </summary>
		public void Stop()
		{
			// Live particles are not removed; Active stays true until they all expire.
			m_Deactivating = true;
		}

		/// <summary>
		/// Updates the emitter.
		/// </summary>
		public void Update(double elapsed)
		{
			int activeCount = 0;
			for (int i = 0; i < m_Particles.Count; i++)
			{
				if (m_Particles[i].Active)
				{
					// A false return from Particle.Update sends the particle back to the pool.
					if(!m_Particles[i].Update(elapsed))
					{
						m_InactiveParticles.Enqueue(m_Particles[i]);
					}
					else
					{
						activeCount++;
					}
				}
			}

			// While continuous and not stopping, the emitter stays active even with no live
			// particles.
			if (m_Continuous && !m_Deactivating)
			{
				m_SpawnTimer += elapsed;

				// At most one burst per Update, and the leftover time is dropped. With SpawnTime
				// 0.1 and elapsed 0.25, only one burst happens.
				if (m_SpawnTimer >= m_SpawnTime)
				{
					for (int i = 0; i < m_SpawnRate; i++)
					{
						if (!SpawnParticle())
						{
							break;
						}
					}

					m_SpawnTimer = 0;
				}
			}
			// Don't deactivate until all particles have expired.
			else if (activeCount == 0)
			{
				m_Active = false;
			}
		}

		/// <summary>
		/// Draws the active particles.
		/// </summary>
		public void Draw(SpriteBatch batch)
		{
			// Draw opens and closes its own batch, so it must not be called between another Begin
			// and End on the same SpriteBatch.
			batch.Begin(SpriteSortMode.Texture, m_BlendMode);

			for (int i = 0; i < m_Particles.Count; i++)
			{
				Particle particle = m_Particles[i];

				if (particle.Active)
				{
					Color colour = new Color(particle.Colour);

					batch.Draw(
						m_Texture,
						particle.Position,
						m_DrawRegion,
						colour,
						particle.Rotation,
						m_Origin,
						particle.Scale,
						SpriteEffects.None,
						1f
					);
				}
			}

			batch.End();
		}
	}
}
