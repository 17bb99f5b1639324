namespace IonBall.Engine
{
	/// <summary>
	/// A mutator falling from a smashed brick.
	/// </summary>
	public class IBMutator : IBObject
	{
		/// <summary>
		/// Set only in the constructor, so a mutator keeps its kind while it falls.
		/// </summary>
		private Mutator m_MutatorType;

		/// <summary>
		/// Creates a mutator.
		/// </summary>
		/// <param name="info">Info of the texture key</param>
		/// <param name="mutatorType">Kind of mutator</param>
		public IBMutator(IBObjectInfo info, Mutator mutatorType)
			: base(info)
		{
			m_MutatorType = mutatorType;
		}

		/// <summary>
		/// Gets the kind of mutator.
		/// </summary>
		public Mutator MutatorType
		{
			get { return m_MutatorType; }
		}
	}
}
