/*
 * Builds a scrollable list of upgrade panels for the shop scene. ShopWindow keeps ShopWindowItems
 * stacked vertically by their template height and tracks which one is highlighted. Up and down set
 * a target scroll that Update eases toward, while Y and X add or remove the highlighted upgrade
 * through the manager's shop events and recompute the total cost. Each item draws and hit-tests
 * itself relative to the window's bounds plus the current scroll. Update moves the window bounds
 * with the shop scene and clips a scissor rectangle to the screen. Update indexes the highlighted
 * item, so at least one item must be added first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    /// <summary>
    /// One upgrade's panel. All text, icon and level-bar positions are fixed pixel offsets from the
    /// template's top-left corner.
    /// </summary>
    public class ShopWindowItem
    {
        Texture2D m_Template;
        Texture2D m_Icon;
        Vector2 m_IconHandle;
        Texture2D m_UpgradeLevel;

        Engine.IBUpgrade m_Upgrade;
        ShopWindow m_ParentWindow;

        /// <summary>
        /// Button rectangles relative to the panel's top-left corner, used only by ButtonPressed.
        /// </summary>
        Rectangle[] m_Buttons;
        private float m_Height;
        /// <summary>
        /// The panel's vertical slot in the list, set by AddWindowItem before scrolling is applied.
        /// </summary>
        public float OffsetY = 0.0f;

        public ShopWindowItem(Texture2D template, Texture2D icon, Texture2D upgradeLevel,
            Engine.IBUpgrade upgrade, ShopWindow parentWindow, params Rectangle[] buttons)
        {
            m_Template = template;
            m_Icon = icon;
            // Centre of the icon, used as the draw origin so the icon is centred on (196, 82)
            // within the panel.
            m_IconHandle = new Vector2(m_Icon.Width / 2, m_Icon.Height / 2);
            m_UpgradeLevel = upgradeLevel;
            m_Upgrade = upgrade;
            m_ParentWindow = parentWindow;
            m_Buttons = buttons;

            m_Height = template.Height;
        }

        public Engine.IBUpgrade Upgrade
        {
            get { return m_Upgrade; }
        }

        public float Height
        {
            get { return m_Height; }
        }
        /// <summary>
        /// Returns the index of the first button containing the point, or -1. Each button is mapped
        /// to screen space the same way Draw places the panel. For example, with window top 100,
        /// scroll -50, OffsetY 230 and button Y 180, the button's top is at 460. Edges count as
        /// inside.
        /// </summary>
        public int ButtonPressed(Vector2 touchPosition)
        {
            int pressed = -1;
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                float ix, iy; 
                ix = m_ParentWindow.WindowBounds.Left + m_Buttons[i].Left;
                iy = m_Buttons[i].Y + m_ParentWindow.WindowBounds.Top + m_ParentWindow.ScrollOffsetY + OffsetY;

                if (touchPosition.X >= ix &&
                    touchPosition.X <= ix + m_Buttons[i].Width &&
                    touchPosition.Y >= iy &&
                    touchPosition.Y <= iy + m_Buttons[i].Height)
                {
                    pressed = i;
                    break;
                }
            }

            return pressed;
        }

        public void Draw(SpriteBatch batch, bool highlighted)
        {
            Vector2 drawPos = new Vector2(m_ParentWindow.WindowBounds.Left, m_ParentWindow.WindowBounds.Top
                + m_ParentWindow.ScrollOffsetY + OffsetY);

            Rectangle templatePos =
                 new Rectangle((int)drawPos.X, (int)drawPos.Y, 
                     m_ParentWindow.WindowBounds.Width, (int)m_Height);

            // Panels scrolled fully outside the window are skipped; a panel that partly overlaps
            // is drawn whole.
            if (templatePos.Intersects(m_ParentWindow.WindowBounds))
            {
                Color templateCol = new Color(255, 255, 255, 255);
                // Panels that are not highlighted are drawn at half brightness.
                if (!highlighted)
                    templateCol = new Color(128, 128, 128, 255);

                batch.Draw(m_Template, drawPos, templateCol);
                batch.Draw(m_Icon, drawPos + new Vector2(196, 82), null, templateCol, 0.0f,
                    m_IconHandle, 1.0f, SpriteEffects.None, 1.0f);

                if (m_Upgrade.Level > 0)
                {
                    // Each level is 24 pixels of the strip. The source starts further right the
                    // lower the level, so only the right-hand Level * 24 part is drawn; at
                    // MaxLevel, start is 0 and the whole strip shows.
                    int start = (Engine.IBUpgrade.MaxLevel - m_Upgrade.Level) * 24;
                    Rectangle region = new Rectangle(start, 0, m_UpgradeLevel.Width - start, m_UpgradeLevel.Height);

                    batch.Draw(m_UpgradeLevel, drawPos + new Vector2(35, 74), region, templateCol);
                }

                int xOffset = 0;

                batch.DrawString(m_ParentWindow.TitleFont, m_Upgrade.Title, drawPos + new Vector2(262, 16), templateCol);
                batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.Description, drawPos + new Vector2(270, 70), templateCol);

                // The cost is zero-padded to five digits, so 350 shows as 00350; fully upgraded
                // items show dashes instead.
                if (m_Upgrade.Level < Engine.IBUpgrade.MaxLevel)
                    batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.Cost.ToString("00000"),
                        drawPos + new Vector2(660 + xOffset, 190), templateCol);
                else
                    batch.DrawString(m_ParentWindow.DescriptionFont, "-----",
                        drawPos + new Vector2(660 + xOffset, 190), templateCol);

                batch.DrawString(m_ParentWindow.DescriptionFont, m_Upgrade.ModificationDescription, drawPos + new Vector2(32, 190), templateCol);
            }
        }
    }

    public class ShopWindow : SceneItem
    {
        List<ShopWindowItem> m_WindowItems = new List<ShopWindowItem>();
        ShopScene m_ShopScene;
        int m_HighlightedIndex;
       
        /// <summary>
        /// The constructor's bounds stay fixed. m_WindowBounds is that rectangle moved by the
        /// scene's position, and m_ScissorBounds is the moved rectangle clipped to the screen.
        /// </summary>
        Rectangle m_BaseWindowBounds;
        Rectangle m_WindowBounds;
        Rectangle m_ScissorBounds;

        SpriteFont m_TitleFont;
        SpriteFont m_DescriptionFont;

        /// <summary>
        /// The most negative allowed scroll; it stays 0 until the stacked items are taller than the
        /// window.
        /// </summary>
        float m_ScrollMin;
        float m_ScrollOffsetY;
        /// <summary>
        /// Where the scroll is heading; Update eases m_ScrollOffsetY toward it.
        /// </summary>
        float m_TargetScrollY;

        int m_Total;
        /// <summary>
        /// Total from the previous action, so the total-changed event fires only when the sum
        /// actually changes.
        /// </summary>
        int m_LastTotal;

        Vector2 m_TemplatePosition;

        public ShopWindow(ShopScene shopScene, Rectangle windowBounds,
            SpriteFont titleFont, SpriteFont descriptionFont)
            : base(shopScene)
        {
            m_ShopScene = shopScene;
            m_BaseWindowBounds = windowBounds;
            m_WindowBounds = windowBounds;

            m_TitleFont = titleFont;
            // This sets LineSpacing on the font objects themselves, so every other user of these
            // fonts sees the new spacing.
            m_TitleFont.LineSpacing = 22;
            m_DescriptionFont = descriptionFont;
            m_DescriptionFont.LineSpacing = 25;
        }

        public Rectangle WindowBounds 
        {
            get { return m_WindowBounds; }
        }

        public Rectangle ScissorBounds
        {
            get { return m_ScissorBounds; }
        }
        
        public SpriteFont TitleFont
        {
            get { return m_TitleFont; }
        }

        public SpriteFont DescriptionFont
        {
            get { return m_DescriptionFont; }
        }

        public float ScrollMin
        {
            get { return m_ScrollMin; }
        }

        public float ScrollOffsetY
        {
            get { return m_ScrollOffsetY; }
        }

        public int TotalCost
        {
            get { return m_Total; }
        }

        public Vector2 TemplatePosition
        {
            get { return m_TemplatePosition; }
        }

        /// <summary>
        /// Sums PurchaseCost over every item, whatever its highlight state.
        /// </summary>
        private int GetTotalCost()
        {
            int cost = 0;
            for (int i = 0; i < m_WindowItems.Count; i++)
                cost += m_WindowItems[i].Upgrade.PurchaseCost;

            return cost;
        }

        /// <summary>
        /// Plays a click and reports the highlighted upgrade with the added flag. It then
        /// recomputes the total and raises the total-changed event only if the total differs from
        /// the last one.
        /// </summary>
        private void ActionItem(bool added)
        {
            AudioManager.PlaySound(SoundEffectType.SwitchClick);
            m_ShopScene.Manager.OnShopUpgradeAction(new SceneManager.ShopUpgradeEventArgs(
                m_WindowItems[m_HighlightedIndex].Upgrade, added));

            m_Total = GetTotalCost();
            if (m_Total != m_LastTotal)
                m_ShopScene.Manager.OnShopUpgradeTotalChanged(EventArgs.Empty);

            m_LastTotal = m_Total;
        }

        public void PurchaseUpgrades()
        {
            for (int i = 0; i < m_WindowItems.Count; i++)
                m_WindowItems[i].Upgrade.PurchaseUpgrade();
        }

        public void ResetUpgrades()
        {
            for (int i = 0; i < m_WindowItems.Count; i++)
                m_WindowItems[i].Upgrade.ResetUpgrade();
        }

        public void AddWindowItem(ShopWindowItem item)
        {
            // Stacks items in the order they are added. For example, with 230-pixel templates the
            // third item gets OffsetY 460.
            item.OffsetY = item.Height * m_WindowItems.Count;

            m_WindowItems.Add(item);

            // With three 230-pixel items (690) in a 500-pixel window, ScrollMin becomes -190.
            if (item.Height * m_WindowItems.Count > m_WindowBounds.Height)
            {
                m_ScrollMin = -(item.Height * m_WindowItems.Count - m_WindowBounds.Height);
            }
        }

        public void HandleInput(InputState input)
        {
            // Y adds and X removes; these are separate ifs, so both fire if both are pressed in
            // one frame.
            if (input.YPressed)
            {
                ActionItem(true);
            }
            if (input.XPressed)
            {
                ActionItem(false);
            }

            if (input.DownPressed &&
                m_HighlightedIndex < m_WindowItems.Count - 1)
            {
                m_HighlightedIndex++;
                // Aims to put the highlighted item 90 pixels below the window top, using item 0's
                // height for every slot. For example, index 2 at height 230 gives -(460 - 90) =
                // -370, before clamping.
                m_TargetScrollY = -(m_HighlightedIndex * m_WindowItems[0].Height - 90.0f);
            }
            else if (input.UpPressed &&
                m_HighlightedIndex > 0)
            {
                m_HighlightedIndex--;
                 m_TargetScrollY = -(m_HighlightedIndex * m_WindowItems[0].Height - 90.0f);
            }

            // Clamping keeps the target between ScrollMin and 0, so short lists never scroll and
            // long ones stop at their last item.
            m_TargetScrollY = MathHelper.Clamp(m_TargetScrollY, m_ScrollMin, 0.0f);
        }

        public override void Update(double elapsed)
        {
            // Moves 10% of the remaining distance each Update, whatever the elapsed time, so the
            // scroll slows as it nears the target.
            if (m_ScrollOffsetY != m_TargetScrollY)
                m_ScrollOffsetY = MathHelper.Lerp(m_ScrollOffsetY, m_TargetScrollY, 0.1f);

            // The highlighted panel's top-left on screen. It is computed before the bounds below
            // are refreshed, so it uses the previous Update's window position.
            m_TemplatePosition = new Vector2(WindowBounds.Left,
                WindowBounds.Top + ScrollOffsetY + m_WindowItems[m_HighlightedIndex].OffsetY);

            // Moves the window with the shop scene, for example during a slide transition.
            m_WindowBounds.X = m_BaseWindowBounds.Left + (int)m_ShopScene.Position.X;
            m_WindowBounds.Y = m_BaseWindowBounds.Top + (int)m_ShopScene.Position.Y;

            m_ScissorBounds = m_WindowBounds;

            // Example: a window at X -100 and 800 wide gives scissor X 0 and width min(700, 1280)
            // - 0 = 700.
            m_ScissorBounds.X = MathHelper.Clamp(m_ScissorBounds.X, 0, Global.Resolution.X);
            m_ScissorBounds.Width = Math.Min(m_WindowBounds.Right, Global.Resolution.X) - m_ScissorBounds.X;

            m_ScissorBounds.Y = MathHelper.Clamp(m_ScissorBounds.Y, 0, Global.Resolution.Y);
            m_ScissorBounds.Height = Math.Min(m_WindowBounds.Bottom, Global.Resolution.Y) - m_ScissorBounds.Y;
        }

        public override void Draw(double elapsed, SpriteBatch batch)
        {
            // Items are drawn in list order; only the one at m_HighlightedIndex gets full
            // brightness.
            for (int i = 0; i < m_WindowItems.Count; i++)
                m_WindowItems[i].Draw(batch, i == m_HighlightedIndex);
        }
    }
}
