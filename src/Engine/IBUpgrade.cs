namespace IonBall.Engine
{
	/// <summary>
	/// An upgrade sold in the shop, bought in up to four levels.
	/// </summary>
	public class IBUpgrade
	{
		/// <summary>
		/// Highest level of an upgrade.
		/// </summary>
		public const int MaxLevel = 4;

		private IBEngine m_Engine;
		private string m_Title;
		private string m_Description;
		private string m_ModificationDescription;
		private int m_BaseCost;
		private float m_StepModifier;
		/// <summary>
		/// m_BoughtLevel never exceeds m_Level; the levels between them are chosen in the shop but
		/// not yet paid for.
		/// </summary>
		private int m_BoughtLevel;
		private int m_Level;

		/// <summary>
		/// Creates an upgrade at level 0.
		/// </summary>
		/// <param name="engine">Engine whose XP pays for it</param>
		/// <param name="title">Title</param>
		/// <param name="description">Description</param>
		/// <param name="modificationDescription">What each level adds</param>
		/// <param name="baseCost">Cost of the first level; level n costs n times as much</param>
		/// <param name="stepModifier">What each level adds to the modifier</param>
		public IBUpgrade(IBEngine engine, string title, string description, string modificationDescription, int baseCost, float stepModifier)
		{
			m_Engine = engine;
			m_Title = title;
			m_Description = description;
			m_ModificationDescription = modificationDescription;
			m_BaseCost = baseCost;
			m_StepModifier = stepModifier;
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title
		{
			get { return m_Title; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		public string Description
		{
			get { return m_Description; }
		}

		/// <summary>
		/// Gets what each level adds.
		/// </summary>
		public string ModificationDescription
		{
			get { return m_ModificationDescription; }
		}

		/// <summary>
		/// Gets the level, including levels added in the shop but not yet bought.
		/// </summary>
		public int Level
		{
			get { return m_Level; }
		}

		/// <summary>
		/// Gets the level bought.
		/// </summary>
		public int BoughtLevel
		{
			get { return m_BoughtLevel; }
		}

		/// <summary>
		/// Gets the cost of the next level.
		/// </summary>
		public int Cost
		{
			// The price grows with the level: with a base cost of 100 at level 2, the next level
			// costs 300.
			get { return m_BaseCost * (m_Level + 1); }
		}

		/// <summary>
		/// Gets the cost of the levels added but not yet bought.
		/// </summary>
		public int PurchaseCost
		{
			get
			{
				int cost = 0;
				// Sums the levels chosen but not paid for: bought 1, level 3 and base 100 give 200
				// + 300 = 500. Nothing chosen gives 0.
				for (int level = m_BoughtLevel + 1; level <= m_Level; level++)
				{
					cost += m_BaseCost * level;
				}
				return cost;
			}
		}

		/// <summary>
		/// Gets the factor the bought levels give, 1 at level 0.
		/// </summary>
		public float Modifier
		{
			// Only bought levels count, so choosing levels in the shop changes no play value. A
			// step of 0.1 at bought level 2 gives 1.2.
			get { return 1.0f + m_StepModifier * m_BoughtLevel; }
		}

		/// <summary>
		/// Adds a level to buy.
		/// </summary>
		public void AddLevel()
		{
			// Stops at MaxLevel; further calls do nothing.
			if (m_Level < MaxLevel)
			{
				m_Level++;
			}
		}

		/// <summary>
		/// Removes a level added but not yet bought.
		/// </summary>
		public void RemoveLevel()
		{
			// Never drops below the bought level, so paid levels cannot be taken back.
			if (m_Level > m_BoughtLevel)
			{
				m_Level--;
			}
		}

		/// <summary>
		/// Buys the levels added, paying with the engine's XP.
		/// </summary>
		public void PurchaseUpgrade()
		{
			// The XP must be taken before m_BoughtLevel moves up, because PurchaseCost reads it;
			// afterwards PurchaseCost is 0.
			m_Engine.XP -= PurchaseCost;
			m_BoughtLevel = m_Level;
		}

		/// <summary>
		/// Drops the levels added but not bought.
		/// </summary>
		public void ResetUpgrade()
		{
			m_Level = m_BoughtLevel;
		}
	}
}
