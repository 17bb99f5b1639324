namespace IonBall.Engine
{
	/// <summary>
	/// Difficulty levels of a game, as listed on the title menu.
	/// </summary>
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}

	/// <summary>
	/// How much the balls are slowed as they near the platform area.
	/// </summary>
	public enum AutoAssistLevel
	{
		Off,
		Low,
		High
	}

	/// <summary>
	/// Upgrades sold in the shop.
	/// </summary>
	public enum UpgradeType
	{
		XPBonus,
		MutatorTime,
		PlatformShields
	}

	/// <summary>
	/// Groups of game objects held by the engine, in draw order.
	/// </summary>
	public enum GameObjectType
	{
		/// <summary>
		/// Members count up from 0 in this order, so inserting one shifts the value of every member
		/// after it.
		/// </summary>
		Brick,
		Boss,
		Hazard,
		Mutator,
		Projectile,
		Ball,
		Platform
	}

	/// <summary>
	/// Mutators that fall from smashed bricks.
	/// </summary>
	public enum Mutator
	{
		/// <summary>
		/// As the first member, None is what an unset Mutator field holds, such as a new platform's
		/// CurrentMutator.
		/// </summary>
		None,
		BulkUp,
		ExplosiveBall,
		Freeze,
		SecondChance,
		IonBall
	}

	/// <summary>
	/// States of a ball.
	/// </summary>
	public enum BallState
	{
		Normal,
		Explode,
		SecondChance
	}

	/// <summary>
	/// Kinds of projectile.
	/// </summary>
	public enum ProjectileType
	{
		Laser,
		Ball,
		BlossomPiece
	}

	/// <summary>
	/// Ways of moving the platform.
	/// </summary>
	public enum PlatformMoveType
	{
		Rate
	}
}
