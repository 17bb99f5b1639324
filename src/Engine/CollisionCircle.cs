namespace IonBall.Engine
{
	/// <summary>
	/// A collision circle projected from the handle of an object.
	/// </summary>
	public class CollisionCircle
	{
		/// <summary>
		/// A projection of zero puts the centre on the handle itself.
		/// </summary>
		private float m_Projection;
		/// <summary>
		/// This is in degrees, while CompositeObjectPartData.Rotation is in radians; convert one
		/// before adding them.
		/// </summary>
		private float m_RotationOffset;
		private float m_Radius;

		/// <summary>
		/// Creates a collision circle.
		/// </summary>
		/// <param name="projection">Distance of the centre from the handle</param>
		/// <param name="rotationOffset">Angle of the projection in degrees, added to the rotation of the object</param>
		/// <param name="radius">Radius of the circle</param>
		public CollisionCircle(float projection, float rotationOffset, float radius)
		{
			m_Projection = projection;
			m_RotationOffset = rotationOffset;
			m_Radius = radius;
		}

		/// <summary>
		/// Gets the distance of the centre from the handle.
		/// </summary>
		public float Projection
		{
			get { return m_Projection; }
		}

		/// <summary>
		/// Gets the angle of the projection in degrees.
		/// </summary>
		public float RotationOffset
		{
			get { return m_RotationOffset; }
		}

		/// <summary>
		/// Gets the radius.
		/// </summary>
		public float Radius
		{
			get { return m_Radius; }
		}
	}
}
