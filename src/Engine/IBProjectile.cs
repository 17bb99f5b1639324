namespace IonBall.Engine
{
	/// <summary>
	/// A projectile: a boss's shot or a piece of a death blossom brick.
	/// </summary>
	public class IBProjectile : IBObject
	{
		private ProjectileType m_ProjectileType;
		private bool m_HasTrail;
		private bool m_Deflected;

		/// <summary>
		/// Creates a projectile.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBProjectile(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>
		/// Gets or sets the kind of projectile.
		/// </summary>
		public ProjectileType ProjectileType
		{
			// GameScene draws the trail of a Laser projectile in the bad trail colours and every
			// other type in the normal ones.
			get { return m_ProjectileType; }
			set { m_ProjectileType = value; }
		}

		/// <summary>
		/// Gets or sets whether the projectile leaves a trail.
		/// </summary>
		public bool HasTrail
		{
			// GameScene only triggers or stops trail particles for projectiles with this set, so
			// without it no trail is drawn.
			get { return m_HasTrail; }
			set { m_HasTrail = value; }
		}

		/// <summary>
		/// Gets or sets whether a ball sent the projectile back up.
		/// </summary>
		public bool Deflected
		{
			get { return m_Deflected; }
			set { m_Deflected = value; }
		}
	}
}
