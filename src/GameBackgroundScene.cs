/*
 * Draws a layered, scrolling game background from seven image layers, then overlays bridge and
 * girder strips cut from one shared texture. Initialise subscribes to the manager's
 * background-scroll event and allocates the arrays; LoadContent must run after it, because it
 * fills those arrays. Each scroll event hands its target to every non-static layer, Update
 * advances all layers by the elapsed seconds, and Draw paints the layers in array order before the
 * bridges and girders. The bridges follow the vertical offset of the layer at index 5, and the
 * girders follow the layer at index 4.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;
#endregion

namespace IonBall
{
	public class GameBackgroundScene : Scene
	{
		/// <summary>
		/// Base durations handed to the layers: the large and small vertical values are scaled per
		/// layer in the scroll handler, while the horizontal one is used unchanged.
		/// </summary>
		private const double ScrollTimeLarge = 5.5;
		private const double ScrollTimeSmall = 2;
		private const double ScrollTimeHorizontal = 3;

		private const int DrawWidth = 996;
		/// <summary>
		/// Index order is draw order, so later layers paint over earlier ones.
		/// </summary>
		private BGLayer[] m_Layers;

		private Texture2D m_BridgeTexture;
		private int[] m_BridgeYPositions;
		private int[] m_GirderYPositions;
		/// <summary>
		/// Indices into m_Layers whose YOffset positions the girders (4) and the bridges (5).
		/// </summary>
		private const int BGTEXINDEX = 4;
		private const int WALLSTEXINDEX = 5;

#region Constructor + Event Handlers

		public GameBackgroundScene(SceneManager manager)
			: base(manager, 0, 1.5, SceneTransitionStyle.None)
		{
			// Matches the three ProgressValue increments in LoadContent.
			this.ProgressTotal = 3;
		}

		private void Manager_ScrollGameBackground(Object sender, SceneManager.BGScrollEventArgs e)
		{
			for (int i = 0; i < m_Layers.Length; i++)
			{

				if (!m_Layers[i].StaticImage)
				{
					if (e.TargetAxis == Axis.XAxis)
					{
						m_Layers[i].ScrollLayer(e.TargetAxis, e.Target, ScrollTimeHorizontal);
					}
					else
					{
						double scrollTime = e.LargeScroll ? ScrollTimeLarge : ScrollTimeSmall;

						// Only layers sitting below the target get a longer scroll, proportional
						// to the gap. For example, a small scroll to target 3 for a layer at
						// NormalY 1 takes 2 × (3 − 1) = 4.
						if (e.Target > m_Layers[i].NormalY)
						{
							scrollTime *= (e.Target - m_Layers[i].NormalY);
						}

						m_Layers[i].ScrollLayer(e.TargetAxis, e.Target, scrollTime);
					}
				}
			}
		}
#endregion

#region XNA Methods
		public override void Initialise()
		{
			base.Initialise();

			// The handler reads m_Layers, which LoadContent fills, so no scroll event should
			// arrive before content is loaded.
			Manager.ScrollGameBackground += new EventHandler<SceneManager.BGScrollEventArgs>(Manager_ScrollGameBackground);

			m_Layers = new BGLayer[7];
			m_BridgeYPositions = new int[]{750, 1800, 3000, 3966};
		}

		public override void UnhookEvents()
		{
			// Removing a newly created delegate works because C# delegates compare equal by target
			// and method.
			Manager.ScrollGameBackground -= new EventHandler<SceneManager.BGScrollEventArgs>(Manager_ScrollGameBackground);
		}

		public override void LoadContent()
		{
			Texture2D skyTexture = Content.Load<Texture2D>(@"BG/Sky");
			Texture2D bldgs1Texture = Content.Load<Texture2D>(@"BG/Buildings1");
			Texture2D bldgs2Texture = Content.Load<Texture2D>(@"BG/Buildings2");
			Texture2D moonTexture = Content.Load<Texture2D>(@"BG/Moon");
			ProgressValue++;

			Texture2D bgTexture = Content.Load<Texture2D>(@"BG/BackFull");
			ProgressValue++;

			Texture2D wallsTexture = Content.Load<Texture2D>(@"BG/WallsFull");
			m_BridgeTexture = Content.Load<Texture2D>(@"BG/Bridge");
			ProgressValue++;

			// Six of the seven layers get a source region for scrolling; the moon, at index 1, is
			// the only static image.
			m_Layers[0] = new BGLayer(Manager, new Vector2(BGLayer.BoundarySide, 0), DrawWidth, Global.Resolution.Y, false, false, skyTexture);
			m_Layers[1] = new BGLayer(Manager, new Vector2(585, 18), 0, 0, true, false, moonTexture);
			m_Layers[2] = new BGLayer(Manager, new Vector2(BGLayer.BoundarySide, 0), DrawWidth, Global.Resolution.Y, false, false, bldgs1Texture);
			m_Layers[3] = new BGLayer(Manager, new Vector2(BGLayer.BoundarySide, 0), DrawWidth, Global.Resolution.Y, false, false, bldgs2Texture);
			m_Layers[4] = new BGLayer(Manager, new Vector2(BGLayer.BoundarySide, 0), DrawWidth, Global.Resolution.Y, false, true, bgTexture);
			m_Layers[5] = new BGLayer(Manager, new Vector2(BGLayer.BoundarySide - BGLayer.HorizontalWidth, 0), BGLayer.HorizontalWidth, Global.Resolution.Y, false, false, wallsTexture);

			m_Layers[5].SetTextureScrollXParameters(0, BGLayer.BoundarySide - 449 - BGLayer.BoundarySide, BGLayer.BoundarySide - 449, false, ScrollTimeHorizontal);

			m_Layers[6] = new BGLayer(Manager, new Vector2(Global.Resolution.X - BGLayer.BoundarySide, 0), BGLayer.HorizontalWidth, Global.Resolution.Y, false, false, wallsTexture);
			m_Layers[6].SetTextureScrollXParameters(BGLayer.HorizontalWidth, Global.Resolution.X - BGLayer.BoundarySide - BGLayer.HorizontalWidth - BGLayer.BoundarySide, Global.Resolution.X - BGLayer.BoundarySide - BGLayer.HorizontalWidth, true, ScrollTimeHorizontal);

			m_GirderYPositions = new int[7];

			// The back texture's height is split evenly across the levels, and each girder sits at
			// a level boundary measured up from 24 pixels below the texture's bottom.
			int bgDivider = (int)((double)m_Layers[BGTEXINDEX].TextureHeight / (double)IBEngine.TotalLevels);
			int yBase = m_Layers[BGTEXINDEX].TextureHeight + 24;
			int bossLevel = IBEngine.BaseBossLevel - 1;

			for (int i = 0; i < 7; i++)
			{
				// The level count grows by BaseBossLevel plus the loop index each pass. If
				// BaseBossLevel were 5, it would run 4, 9, 15, 22, and the girders would sit 3, 8
				// and 14 level heights above yBase.
				m_GirderYPositions[i] = yBase - ((bossLevel - 1) * bgDivider);
				bossLevel += (i + IBEngine.BaseBossLevel);
			}
		}

		public override void Update(GameTime gameTime, bool coveredByOtherScene)
		{
			// The base update is always told the scene is uncovered, whatever the caller passes.
			base.Update(gameTime, false);

			for (int i = 0; i < m_Layers.Length; i++)
			{
				m_Layers[i].Update(gameTime.ElapsedGameTime.TotalSeconds);
			}
		}
#endregion

#region Draw Methods

		public override void Draw(GameTime gameTime)
		{
			Batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			for (int i = 0; i < m_Layers.Length; i++)
			{
				// Alpha fills all four channels, so a fading layer darkens as well as turning
				// transparent.
				Color layerColour = new Color(m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha, m_Layers[i].Alpha);

				if (m_Layers[i].StaticImage)
				{
					Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, layerColour);
				}
				else
				{
					Batch.Draw(m_Layers[i].Texture, m_Layers[i].Position, m_Layers[i].DrawRegion, layerColour);
				}
			}

			// Draw the bridges
			for (int i = 0; i < m_BridgeYPositions.Length; i++)
			{
				// The 296-pixel bridge is drawn only if it overlaps the visible band from YOffset
				// to YOffset + screen height. With YOffset 500 and a 720-pixel screen, the bridge
				// at 750 passes (1220 ≥ 750, 500 ≤ 1046) and lands at screen y 250.
				if (m_Layers[WALLSTEXINDEX].YOffset + Global.Resolution.Y >= m_BridgeYPositions[i]
				&& m_Layers[WALLSTEXINDEX].YOffset <= m_BridgeYPositions[i] + 296)
				{
					Batch.Draw(m_BridgeTexture, new Vector2((int)(m_Layers[WALLSTEXINDEX].Position.X + 163), m_BridgeYPositions[i] - m_Layers[WALLSTEXINDEX].YOffset), new Rectangle(0, 0, 876, 296), Color.White);
				}
			}

			// Draw the girders
			for (int i = 0; i < m_GirderYPositions.Length; i++)
			{
				if (m_Layers[BGTEXINDEX].YOffset + Global.Resolution.Y >= m_GirderYPositions[i]
				&& m_Layers[BGTEXINDEX].YOffset <= m_GirderYPositions[i] + 67)
				{
					// The texture's full width is centred on the play area, with integer halving
					// of the excess width. The girder strip is the 67-pixel band starting at row
					// 297 of the bridge texture.
					Batch.Draw(m_BridgeTexture, new Vector2(IBGlobal.PlayArea.Left - ((m_BridgeTexture.Width - (IBGlobal.PlayArea.Right - IBGlobal.PlayArea.Left)) / 2), m_GirderYPositions[i] - m_Layers[BGTEXINDEX].YOffset), new Rectangle(0, 297, 1110, 67), Color.White);
				}
			}

			Batch.End();
		}
#endregion
	}
}
