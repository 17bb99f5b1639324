namespace IonBall.Engine
{
	/// <summary>
	/// Kinds of brick.
	/// </summary>
	public enum BrickType
	{
		Normal,
		Strong,
		Eternal,
		Key,
		DeathBlossom
	}

	/// <summary>
	/// A brick.
	/// </summary>
	public class IBBrick : IBObject
	{
		/// <summary>
		/// Creates a brick.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		/// <param name="brickType">Kind of brick</param>
		public IBBrick(IBObjectInfo info, BrickType brickType)
			: base(info)
		{
			BrickType = brickType;
			HitPoints = (brickType == BrickType.Strong) ? 2 : 1;
		}

		/// <summary>Gets the kind of brick.</summary>
		public BrickType BrickType { get; private set; }

		/// <summary>Gets or sets the hits the brick still takes.</summary>
		public int HitPoints { get; set; }
	}
}
