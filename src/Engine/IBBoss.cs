using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// A boss: a composite object that moves, aims its weapons, fires and takes hits.
	/// </summary>
	public class IBBoss : IBObject, IComposite
	{
		private List<CompositeObjectPartInfo> m_PartInfos;
		/// <summary>
		/// One data per part, in the same order as m_PartInfos; every loop indexes both lists with
		/// the same index.
		/// </summary>
		private List<CompositeObjectPartData> m_PartDatas = new List<CompositeObjectPartData>();
		private int m_HitPoints;
		private int m_MaxHitPoints;
		private double m_FlashTimer;

		/// <summary>
		/// Seconds the boss shows its alternate look after a hit.
		/// </summary>
		public const double FlashTime = 0.2;

		/// <summary>
		/// Degrees per second a weapon turns.
		/// </summary>
		public const float WeaponTurnRate = 60.0f;

		/// <summary>
		/// Creates a boss of a design.
		/// </summary>
		/// <param name="info">Info holding the design's key</param>
		/// <param name="partInfos">Parts of the design</param>
		/// <param name="hitPoints">Hits the boss takes</param>
		public IBBoss(IBObjectInfo info, List<CompositeObjectPartInfo> partInfos, int hitPoints)
			: base(info)
		{
			m_PartInfos = partInfos;
			m_HitPoints = hitPoints;
			m_MaxHitPoints = hitPoints;
			foreach (CompositeObjectPartInfo part in partInfos)
			{
				m_PartDatas.Add(new CompositeObjectPartData(part.Key));
			}
		}

		/// <summary>
		/// Gets the parts with their positions and rotations.
		/// </summary>
		public List<CompositeObjectPartData> PartDatasList
		{
			get { return m_PartDatas; }
		}

		/// <summary>
		/// Gets the designs of the parts.
		/// </summary>
		public List<CompositeObjectPartInfo> PartInfos
		{
			get { return m_PartInfos; }
		}

		/// <summary>
		/// Gets whether the alternate texture is drawn (while the boss flashes from a hit).
		/// </summary>
		public bool UseAltTexture
		{
			get { return m_FlashTimer > 0.0; }
		}

		/// <summary>
		/// Gets the hits left.
		/// </summary>
		public int HitPoints
		{
			get { return m_HitPoints; }
		}

		/// <summary>
		/// Gets the hit points left, 1 to 0.
		/// </summary>
		public float UnitHitPoints
		{
			get { return (float)m_HitPoints / m_MaxHitPoints; }
		}

		/// <summary>
		/// Gets the screen area the boss covers, where it explodes.
		/// </summary>
		public Rectangle DestructionArea
		{
			get
			{
				// The first part seeds the area rather than a union with Empty, which would
				// stretch it to the origin; with no parts Empty is returned.
				Rectangle area = Rectangle.Empty;
				for (int i = 0; i < m_PartDatas.Count; i++)
				{
					// A part's top-left is its position less its handle.
					Rectangle part = new Rectangle((int)(m_PartDatas[i].Position.X - m_PartInfos[i].Handle.X),
					                               (int)(m_PartDatas[i].Position.Y - m_PartInfos[i].Handle.Y),
					                               (int)m_PartInfos[i].Size.X, (int)m_PartInfos[i].Size.Y);
					area = (i == 0) ? part : Rectangle.Union(area, part);
				}
				return area;
			}
		}

		/// <summary>
		/// Takes a hit: loses a hit point and flashes.
		/// </summary>
		public void Hit()
		{
			m_HitPoints--;
			// A hit while flashing starts the full flash again.
			m_FlashTimer = FlashTime;
		}

		/// <summary>
		/// Moves the boss, turns its weapons towards a target within their angles and places its parts.
		/// </summary>
		/// <param name="elapsed">Seconds since the last frame</param>
		/// <param name="target">Where the weapons aim</param>
		public void Update(double elapsed, Vector2 target)
		{
			base.Update(elapsed);
			// The timer may go below zero; only its sign is read.
			m_FlashTimer -= elapsed;

			for (int i = 0; i < m_PartInfos.Count; i++)
			{
				CompositeObjectPartInfo info = m_PartInfos[i];
				CompositeObjectPartData data = m_PartDatas[i];
				// Parents must come before their children in the list, or a child follows its
				// parent's position from the last frame.
				data.Position = (info.ParentIndex < 0) ? Position : m_PartDatas[info.ParentIndex].Position + info.HandleOffset;

				if (info.WeaponProjection > 0)
				{
					Vector2 aim = target - data.Position;
					float wanted = MathHelper.ToDegrees((float)Math.Atan2(aim.Y, aim.X)) - info.WeaponRotationOffset;
					// Limited weapons clamp the aim, e.g. limits 0 to 90 and an aim of 120 give
					// 90. With a full circle, a weapon at 170 aiming at -170 aims at 190 instead
					// and turns 20 degrees.
					if (info.MaxAngle - info.MinAngle < 360.0f)
					{
						wanted = MathHelper.Clamp(wanted, info.MinAngle, info.MaxAngle);
					}
					else
					{
						// a full circle turns the short way round
						wanted -= 360.0f * (float)Math.Round((wanted - MathHelper.ToDegrees(data.Rotation)) / 360.0f);
					}
					float current = MathHelper.ToDegrees(data.Rotation);
					// At most 60 degrees a second, e.g. 1 degree in a 1/60 second frame; the clamp
					// stops the turn exactly on the aim.
					float turn = WeaponTurnRate * (float)elapsed;
					data.Rotation = MathHelper.ToRadians(current + MathHelper.Clamp(wanted - current, -turn, turn));
				}
			}
		}

		/// <summary>
		/// Gets the direction a weapon part fires in.
		/// </summary>
		/// <param name="index">Index of the part</param>
		public Vector2 WeaponDirection(int index)
		{
			// Adds back the offset Update takes off the aim, so rotation plus offset is the firing
			// angle.
			float angle = m_PartDatas[index].Rotation + MathHelper.ToRadians(m_PartInfos[index].WeaponRotationOffset);
			return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
		}

		/// <summary>
		/// Finds the part a circle touches.
		/// </summary>
		/// <param name="centre">Centre of the circle</param>
		/// <param name="radius">Radius of the circle</param>
		/// <param name="normal">Direction from the part's collision circle to the circle</param>
		/// <returns>Index of the part, -1 for none</returns>
		public int HitPart(Vector2 centre, float radius, out Vector2 normal)
		{
			// The first part in list order that touches wins, not the nearest.
			for (int i = 0; i < m_PartInfos.Count; i++)
			{
				foreach (CollisionCircle circle in m_PartInfos[i].Circles)
				{
					float angle = m_PartDatas[i].Rotation + MathHelper.ToRadians(circle.RotationOffset);
					Vector2 circleCentre = m_PartDatas[i].Position + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * circle.Projection;
					// Circles that just touch count as a hit.
					if (Vector2.Distance(circleCentre, centre) <= circle.Radius + radius)
					{
						// Coincident centres give straight up, as normalising a zero vector gives
						// NaN.
						normal = (centre == circleCentre) ? -Vector2.UnitY : Vector2.Normalize(centre - circleCentre);
						return i;
					}
				}
			}
			normal = Vector2.Zero;
			return -1;
		}
	}
}
