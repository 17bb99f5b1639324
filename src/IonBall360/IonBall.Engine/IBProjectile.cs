namespace IonBall.Engine
{
	/// <summary>
	/// A projectile: a boss's shot or a piece of a death blossom brick.
	/// </summary>
	public class IBProjectile : IBObject
	{
		/// <summary>
		/// Creates a projectile.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		public IBProjectile(IBObjectInfo info)
			: base(info)
		{
		}

		/// <summary>Gets or sets the kind of projectile.</summary>
		public ProjectileType ProjectileType { get; set; }

		/// <summary>Gets or sets whether the projectile leaves a trail.</summary>
		public bool HasTrail { get; set; }

		/// <summary>Gets or sets whether a ball sent the projectile back up.</summary>
		public bool Deflected { get; set; }
	}
}
