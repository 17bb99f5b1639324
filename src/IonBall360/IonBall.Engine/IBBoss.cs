using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	/// <summary>
	/// A boss: a composite object that moves, aims its weapons, fires and takes hits.
	/// </summary>
	public class IBBoss : IBObject, IComposite
	{
		private List<CompositeObjectPartInfo> m_PartInfos;
		private List<CompositeObjectPartData> m_PartDatas = new List<CompositeObjectPartData>();
		private int m_HitPoints;
		private int m_MaxHitPoints;

		/// <summary>
		/// Creates a boss of a design.
		/// </summary>
		/// <param name="info">Info holding the design's key</param>
		/// <param name="partInfos">Parts of the design</param>
		/// <param name="hitPoints">Hits the boss takes</param>
		public IBBoss(IBObjectInfo info, List<CompositeObjectPartInfo> partInfos, int hitPoints)
			: base(info)
		{
			m_PartInfos = partInfos;
			m_HitPoints = hitPoints;
			m_MaxHitPoints = hitPoints;
			foreach (CompositeObjectPartInfo part in partInfos)
			{
				m_PartDatas.Add(new CompositeObjectPartData(part.Key));
			}
		}

		/// <summary>Gets the parts with their positions and rotations.</summary>
		public List<CompositeObjectPartData> PartDatasList
		{
			get { return m_PartDatas; }
		}

		/// <summary>Gets the designs of the parts.</summary>
		public List<CompositeObjectPartInfo> PartInfos
		{
			get { return m_PartInfos; }
		}

		/// <summary>Gets or sets whether the alternate texture is drawn (while the boss flashes from a hit).</summary>
		public bool UseAltTexture { get; set; }

		/// <summary>Gets or sets the hits left.</summary>
		public int HitPoints
		{
			get { return m_HitPoints; }
			set { m_HitPoints = value; }
		}

		/// <summary>Gets the hit points left, 1 to 0.</summary>
		public float UnitHitPoints
		{
			get { return (float)m_HitPoints / m_MaxHitPoints; }
		}

		/// <summary>Gets the screen area the boss covers, where it explodes.</summary>
		public Rectangle DestructionArea
		{
			get
			{
				Rectangle area = Rectangle.Empty;
				for (int i = 0; i < m_PartDatas.Count; i++)
				{
					Rectangle part = new Rectangle((int)(m_PartDatas[i].Position.X - m_PartInfos[i].Handle.X),
					                               (int)(m_PartDatas[i].Position.Y - m_PartInfos[i].Handle.Y),
					                               (int)m_PartInfos[i].Size.X, (int)m_PartInfos[i].Size.Y);
					area = (i == 0) ? part : Rectangle.Union(area, part);
				}
				return area;
			}
		}
	}
}
