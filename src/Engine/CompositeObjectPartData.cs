using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// Where one part of a composite object stands.
	/// </summary>
	public class CompositeObjectPartData
	{
		private string m_PartKey;
		/// <summary>
		/// This is the handle, not the top-left corner. It is zero until it is set.
		/// </summary>
		private Vector2 m_Position;
		/// <summary>
		/// Radians, unlike the angles in CompositeObjectPartInfo and CollisionCircle, which are in
		/// degrees.
		/// </summary>
		private float m_Rotation;

		/// <summary>
		/// Creates the data of a part.
		/// </summary>
		/// <param name="partKey">Key of the part</param>
		public CompositeObjectPartData(string partKey)
		{
			m_PartKey = partKey;
		}

		/// <summary>
		/// Gets the key of the part.
		/// </summary>
		public string PartKey
		{
			get { return m_PartKey; }
		}

		/// <summary>
		/// Gets or sets the screen position of the handle of the part.
		/// </summary>
		public Vector2 Position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		/// <summary>
		/// Gets or sets the rotation of the part in radians.
		/// </summary>
		public float Rotation
		{
			get { return m_Rotation; }
			set { m_Rotation = value; }
		}
	}
}
