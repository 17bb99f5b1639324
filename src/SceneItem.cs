/*
 * Provides the base for things a Scene updates and draws. It holds the active and hidden flags,
 * draw order, alpha and a per-channel colour, and its property setters cap alpha and colour at
 * MaxAlpha. CogsSprite builds four rotating gear Sprites and a SpriteText in Initialise, which
 * Scene.AddSceneItem calls. It then updates the gears and draws the gears and text itself, rather
 * than adding them to the scene.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public abstract class SceneItem
    {
        private Scene m_ParentScene;
        private bool m_Active;

        private float m_Alpha = 1.0f;
        private float m_MaxAlpha = 1.0f;
        private Vector3 m_ComponentColor = Vector3.One;

        protected Vector2 position;

        private float m_DrawOrder;

        public SceneItem(Scene parentScene)
        {
            m_ParentScene = parentScene;

            m_Active = true;
        }

        protected Scene ParentScene
        {
            get { return m_ParentScene; }
        }

        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        public virtual Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public float DrawOrder
        {
            get { return m_DrawOrder; }
            set { m_DrawOrder = value; }
        }

        public float Alpha
        {
            get { return m_Alpha; }
            // Capped at MaxAlpha: with MaxAlpha 0.5, setting 0.8 stores 0.5. Lowering MaxAlpha
            // later does not reduce an alpha already stored.
            set { m_Alpha = Math.Min(value, m_MaxAlpha); }
        }

        public float MaxAlpha
        {
            get { return m_MaxAlpha; }
            set { m_MaxAlpha = value; }
        }

        public Vector3 ComponentColor
        {
            get { return m_ComponentColor; }
            set
            {
                Vector3 color = value;

                // Each channel is capped by the same MaxAlpha as Alpha, so a scene's ItemFade
                // cannot raise an item's colour above it.
                color.X = Math.Min(m_MaxAlpha, color.X);
                color.Y = Math.Min(m_MaxAlpha, color.Y);
                color.Z = Math.Min(m_MaxAlpha, color.Z);

                m_ComponentColor = color;
            }
        }

        private bool m_Hidden;

        public bool Hidden
        {
            get { return m_Hidden; }
        }

        public virtual void Show()
        {
            m_Hidden = false;
            m_Active = true;
        }

        /// <summary>
        /// Scene neither updates nor draws inactive items. Setting Active alone leaves Hidden
        /// unchanged.
        /// </summary>
        public void Hide()
        {
            m_Active = false;
            m_Hidden = true;
        }

        /// <summary>
        /// Writes the fields directly, so MaxAlpha caps neither the alpha nor the colour set here.
        /// </summary>
        public void SetFullCompositeColor(float composite)
        {
            m_ComponentColor.X = composite;
            m_ComponentColor.Y = composite;
            m_ComponentColor.Z = composite;
            m_Alpha = composite;
        }

        public abstract void Draw(double elapsed, SpriteBatch batch);

        public virtual void Initialise()
        {
        }

        public virtual void Update(double elapsed)
        {
        }
    }

    public class CogsSprite : SceneItem
    {
        private Vector2 m_CentrePos;
        private Sprite[] m_Cogs = new Sprite[4];
        private float m_SpeedModifier = 1.0f;

        private SpriteText m_SpriteText;
        private SpriteFont m_Font;
        private string m_Text;
        private int m_Spacing;
        private Vector2 m_TextScale;
        private Vector2 m_TextPosition;

        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text, Vector2 textPosition) : this(parent, centrePosition, font, text, textPosition, 0)
        {
        }

        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text, Vector2 textPosition, int spacing)
            : this(parent, centrePosition, font, text, textPosition, spacing, Vector2.One)
        {
        }

        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text, Vector2 textPosition, int spacing, Vector2 textScale) : base(parent)
        {
            m_CentrePos = centrePosition;

            m_Font = font;
            m_Text = text;
            m_Spacing = spacing;
            m_TextPosition = textPosition;
            m_TextScale = textScale;
        }

        public float SpeedModifier
        {
            get { return m_SpeedModifier; }
            set { m_SpeedModifier = value; }
        }

        /// <summary>
        /// Runs from Scene.AddSceneItem, so SpeedModifier must be set before the item is added,
        /// because it is read only here. Each rotation value is divided by it: with a modifier of
        /// 2, the small gear's 4 becomes 2. Positions are offsets from the centre, and the last one
        /// subtracts (-67, -67), which places that gear at the centre plus (67, 67).
        /// </summary>
        public override void Initialise()
        {
            m_Cogs[0] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearSmall"), new Vector2(0.5f, 0.5f));
            m_Cogs[0].SetAutoRotation(4d / m_SpeedModifier, -1);
            m_Cogs[0].Position = m_CentrePos + new Vector2(60, -52);

            m_Cogs[1] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearBig"), new Vector2(0.5f, 0.5f));
            m_Cogs[1].Position = m_CentrePos + new Vector2(0, 0);
            m_Cogs[1].SetAutoRotation(1d / m_SpeedModifier, 1);

            m_Cogs[2] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearMiddleB"), new Vector2(0.5f, 0.5f));
            m_Cogs[2].Position = m_CentrePos + new Vector2(-97, 22);
            m_Cogs[2].SetAutoRotation(3d / m_SpeedModifier, 1);

            m_Cogs[3] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearMiddleA"), new Vector2(0.5f, 0.5f));
            m_Cogs[3].Position = m_CentrePos - new Vector2(-67, -67);
            m_Cogs[3].SetAutoRotation(2d / m_SpeedModifier, -1);

            m_SpriteText = new SpriteText(ParentScene, m_Font, m_Text, true, m_TextPosition, m_Spacing, m_TextScale);
        }

        /// <summary>
        /// Only the gears are updated. The text is drawn but not updated here.
        /// </summary>
        public override void Update(double elapsed)
        {
            for (int i = 0; i < m_Cogs.Length; i++)
            {
                m_Cogs[i].Update(elapsed);
            }
        }

        /// <summary>
        /// The text is drawn after the gears, so in the scene's deferred batch it lands on top of
        /// them.
        /// </summary>
        public override void Draw(double elapsed, SpriteBatch batch)
        {
            for (int i = 0; i < m_Cogs.Length; i++)
            {
                m_Cogs[i].Draw(elapsed, batch);
            }
            m_SpriteText.Draw(elapsed, batch);
        }
    }
}
