namespace IonBall.Engine
{
	/// <summary>
	/// Kinds of brick.
	/// </summary>
	public enum BrickType
	{
		/// <summary>
		/// The engine builds texture keys as "Brick" plus the member name, so a renamed member
		/// needs a matching info key.
		/// </summary>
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
		private BrickType m_BrickType;
		private int m_HitPoints;

		/// <summary>
		/// Creates a brick.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		/// <param name="brickType">Kind of brick</param>
		public IBBrick(IBObjectInfo info, BrickType brickType)
			: base(info)
		{
			m_BrickType = brickType;
			// Strong bricks take two hits, all others one; the engine never lowers an eternal
			// brick's hit points.
			m_HitPoints = (brickType == BrickType.Strong) ? 2 : 1;
		}

		/// <summary>
		/// Gets the kind of brick.
		/// </summary>
		public BrickType BrickType
		{
			get { return m_BrickType; }
		}

		/// <summary>
		/// Gets or sets the hits the brick still takes.
		/// </summary>
		public int HitPoints
		{
			get { return m_HitPoints; }
			set { m_HitPoints = value; }
		}
	}
}
