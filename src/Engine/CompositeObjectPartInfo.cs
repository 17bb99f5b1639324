using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// The design of one part of a composite object.
	/// </summary>
	public class CompositeObjectPartInfo
	{
		private string m_Key;
		/// <summary>
		/// An index, not a key. -1 marks the body.
		/// </summary>
		private int m_ParentIndex;
		private List<CollisionCircle> m_Circles;
		private Vector2 m_HandleOffset;
		/// <summary>
		/// Per its summary, this is measured for the body.
		/// </summary>
		private int m_TopOffset;
		private Vector2 m_Size;
		private Vector2 m_Handle;
		/// <summary>
		/// Zero means the part has no weapon, and then the fields after it have no use.
		/// </summary>
		private int m_WeaponProjection;
		private int m_WeaponRotationOffset;
		/// <summary>
		/// Per frame, not per second, unlike the timers that count elapsed seconds.
		/// </summary>
		private int m_ProjectileVelocity;
		private string m_ProjectileTexture;
		/// <summary>
		/// The firing range runs from MinAngle to MaxAngle in degrees, where 0 is straight down.
		/// </summary>
		private float m_MinAngle;
		private float m_MaxAngle;
		private bool m_Shielded;

		/// <summary>
		/// Creates the design of a part.
		/// </summary>
		public CompositeObjectPartInfo(string key, int parentIndex, List<CollisionCircle> circles, Vector2 handleOffset, int topOffset,
		                               Vector2 size, Vector2 handle, int weaponProjection, int weaponRotationOffset,
		                               int projectileVelocity, string projectileTexture, float minAngle, float maxAngle, bool shielded)
		{
			// Every value is kept as given, without range checks.
			m_Key = key;
			m_ParentIndex = parentIndex;
			// The list is kept by reference, not copied, so the caller's later changes show
			// through Circles.
			m_Circles = circles;
			m_HandleOffset = handleOffset;
			m_TopOffset = topOffset;
			m_Size = size;
			m_Handle = handle;
			m_WeaponProjection = weaponProjection;
			m_WeaponRotationOffset = weaponRotationOffset;
			m_ProjectileVelocity = projectileVelocity;
			m_ProjectileTexture = projectileTexture;
			m_MinAngle = minAngle;
			m_MaxAngle = maxAngle;
			m_Shielded = shielded;
		}

		/// <summary>
		/// Key of the part.
		/// </summary>
		public string Key
		{
			get { return m_Key; }
		}

		/// <summary>
		/// Index of the part this one is fixed to, -1 for the body.
		/// </summary>
		public int ParentIndex
		{
			get { return m_ParentIndex; }
		}

		/// <summary>
		/// Collision circles around the handle.
		/// </summary>
		public List<CollisionCircle> Circles
		{
			get { return m_Circles; }
		}

		/// <summary>
		/// Offset of the handle from the handle of the parent.
		/// </summary>
		public Vector2 HandleOffset
		{
			get { return m_HandleOffset; }
		}

		/// <summary>
		/// Distance of the top of the body from the top of the play area.
		/// </summary>
		public int TopOffset
		{
			get { return m_TopOffset; }
		}

		/// <summary>
		/// Size of the part.
		/// </summary>
		public Vector2 Size
		{
			get { return m_Size; }
		}

		/// <summary>
		/// Handle of the part within its draw region.
		/// </summary>
		public Vector2 Handle
		{
			get { return m_Handle; }
		}

		/// <summary>
		/// Distance from the handle at which projectiles leave; 0 for no weapon.
		/// </summary>
		public int WeaponProjection
		{
			get { return m_WeaponProjection; }
		}

		/// <summary>
		/// Angle in degrees between the rotation of the part and the direction it fires.
		/// </summary>
		public int WeaponRotationOffset
		{
			get { return m_WeaponRotationOffset; }
		}

		/// <summary>
		/// Speed of the projectiles in pixels per frame.
		/// </summary>
		public int ProjectileVelocity
		{
			get { return m_ProjectileVelocity; }
		}

		/// <summary>
		/// Texture key of the projectiles.
		/// </summary>
		public string ProjectileTexture
		{
			get { return m_ProjectileTexture; }
		}

		/// <summary>
		/// Smallest firing angle in degrees (0 = straight down).
		/// </summary>
		public float MinAngle
		{
			get { return m_MinAngle; }
		}

		/// <summary>
		/// Largest firing angle in degrees (0 = straight down).
		/// </summary>
		public float MaxAngle
		{
			get { return m_MaxAngle; }
		}

		/// <summary>
		/// Whether the part turns balls away unharmed.
		/// </summary>
		public bool Shielded
		{
			get { return m_Shielded; }
		}
	}
}
