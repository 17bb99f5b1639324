using System.Collections.Generic;

namespace IonBall.Engine
{
	/// <summary>
	/// An object drawn from several parts of one texture.
	/// </summary>
	public interface IComposite
	{
		/// <summary>
		/// Gets the parts with their positions and rotations.
		/// </summary>
		List<CompositeObjectPartData> PartDatasList { get; }

		/// <summary>
		/// Gets whether the alternate texture is drawn.
		/// </summary>
		bool UseAltTexture { get; }
	}
}
