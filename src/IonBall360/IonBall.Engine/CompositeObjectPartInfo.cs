using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// The design of one part of a composite object.
	/// </summary>
	public class CompositeObjectPartInfo
	{
		/// <summary>
		/// Creates the design of a part.
		/// </summary>
		public CompositeObjectPartInfo(string key, int parentIndex, List<CollisionCircle> circles, Vector2 handleOffset, int topOffset,
		                               Vector2 size, Vector2 handle, int weaponProjection, int weaponRotationOffset,
		                               int projectileVelocity, string projectileTexture, float minAngle, float maxAngle, bool shielded)
		{
			Key = key;
			ParentIndex = parentIndex;
			Circles = circles;
			HandleOffset = handleOffset;
			TopOffset = topOffset;
			Size = size;
			Handle = handle;
			WeaponProjection = weaponProjection;
			WeaponRotationOffset = weaponRotationOffset;
			ProjectileVelocity = projectileVelocity;
			ProjectileTexture = projectileTexture;
			MinAngle = minAngle;
			MaxAngle = maxAngle;
			Shielded = shielded;
		}

		/// <summary>Key of the part.</summary>
		public string Key { get; private set; }

		/// <summary>Index of the part this one is fixed to, -1 for the body.</summary>
		public int ParentIndex { get; private set; }

		/// <summary>Collision circles around the handle.</summary>
		public List<CollisionCircle> Circles { get; private set; }

		/// <summary>Offset of the handle from the handle of the parent.</summary>
		public Vector2 HandleOffset { get; private set; }

		/// <summary>Distance of the top of the body from the top of the play area.</summary>
		public int TopOffset { get; private set; }

		/// <summary>Size of the part.</summary>
		public Vector2 Size { get; private set; }

		/// <summary>Handle of the part within its draw region.</summary>
		public Vector2 Handle { get; private set; }

		/// <summary>Distance from the handle at which projectiles leave; 0 for no weapon.</summary>
		public int WeaponProjection { get; private set; }

		/// <summary>Angle in degrees between the rotation of the part and the direction it fires.</summary>
		public int WeaponRotationOffset { get; private set; }

		/// <summary>Speed of the projectiles in pixels per frame.</summary>
		public int ProjectileVelocity { get; private set; }

		/// <summary>Texture key of the projectiles.</summary>
		public string ProjectileTexture { get; private set; }

		/// <summary>Smallest firing angle in degrees (0 = straight down).</summary>
		public float MinAngle { get; private set; }

		/// <summary>Largest firing angle in degrees (0 = straight down).</summary>
		public float MaxAngle { get; private set; }

		/// <summary>Whether the part turns balls away unharmed.</summary>
		public bool Shielded { get; private set; }
	}
}
