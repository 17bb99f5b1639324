using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
    public enum Axis
    {
        XAxis,
        YAxis
    }

	/// <summary>
	/// A background drawn through a DrawRegion window into one or more vertically stacked textures
	/// of equal height. A static image instead moves its Position.
	/// </summary>
	public class BGLayer
	{
        /// <summary>
        /// Margin at either side of the screen: the game background starts here and the wall strips end here.
        /// </summary>
        public const int BoundarySide = 40;

        /// <summary>
        /// Width of each wall strip: the left and right halves of the walls texture.
        /// </summary>
        public const int HorizontalWidth = 131;

		SceneManager m_Manager;
		bool m_RaiseScrollFinishedEvent;
		bool m_StaticImage;
		Texture2D[] m_Textures;
		Vector2 m_Position;
        Vector2 m_StartPosition;
        Vector2 m_EndPosition;
		Rectangle m_DrawRegion;
		int m_YOffset;
		int m_DrawWidth;
		int m_MaxWidth;
		int m_ScreenHeight;
		float m_Alpha = 1.0f;
        /// <summary>
        /// 0.5 starts the window horizontally centred in the texture.
        /// </summary>
        float m_NormalX = 0.50f;
		float m_NormalY;
		bool m_Scroll;
		Axis m_ScrollAxis;
		float m_ScrollStartX;
		float m_ScrollTargetX;
		float m_ScrollStartY;
		float m_ScrollTargetY;
		double m_ScrollTime;
        double m_ScrollTimeElapsed;
        int m_TextureHeight;
        int m_TextureIndex;

        // Texture scrolling parameters
        bool m_TextureScroll;
        float m_StartPosX;
        float m_EndPosX;
        int m_TextureScrollWidth;
        bool m_ReverseNormal;
        double m_ScrollTimeOverride;
        

        /// <summary>
        /// Initialises the layer.
        /// </summary>
        /// <param name="drawWidth"></param>
		public BGLayer(SceneManager manager,Vector2 position,int drawWidth,int screenHeight,bool staticImage,bool raiseScrollFinishedEvent,params Texture2D[] textures) : this(manager,position,drawWidth,screenHeight,staticImage,raiseScrollFinishedEvent,0.0f,textures)
		{}

        /// <summary>
        /// textures needs at least one element, and each must be taller than screenHeight.
        /// startYPosition is a normalised 0..1 offset.
        /// </summary>
        public BGLayer(SceneManager manager, Vector2 position, int drawWidth, int screenHeight, bool staticImage, bool raiseScrollFinishedEvent,float startYPosition, params Texture2D[] textures)
		{
			m_Manager = manager;
			m_Textures = textures;
			m_Position = position;
            m_StartPosition = position;
			m_DrawWidth = drawWidth;
			m_ScreenHeight = screenHeight;
			m_StaticImage = staticImage;
			m_RaiseScrollFinishedEvent = raiseScrollFinishedEvent;

            m_TextureHeight = 0;
            for (int n = 0; n < textures.Length; n++)
            {
                // Sums the scrollable slack of each texture: two 1200-high textures on a 720-high
                // screen give 480 + 480 = 960.
                m_TextureHeight += textures[n].Height - m_ScreenHeight;                
            }

            m_NormalY = startYPosition;
            
			InitialiseLayer();
		}

        public bool StaticImage
        {
            get { return m_StaticImage; }
        }

        /// <summary>
        /// Gets a reference to the background layer texture.
        /// </summary>
		public Texture2D Texture
		{
            get { return m_Textures[m_TextureIndex]; }
		}

        /// <summary>
        /// Gets the position in 2D space.
        /// </summary>
		public Vector2 Position
		{
			get { return m_Position; }
		}

        /// <summary>
        /// Gets the drawing rectangle describing which part of the background layer
        /// must be rendered.
        /// </summary>
		public Rectangle DrawRegion
		{
			get { return m_DrawRegion; }
		}

        /// <summary>
        /// Gets the Y offset in pixels into the combined textures.
        /// </summary>
        public int YOffset
        {
            get { return m_YOffset; }
        }

        /// <summary>
        /// Gets/sets the alpha level between 0.0f and 1.0f.
        /// </summary>
        public float Alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        /// <summary>
        /// Gets the normalised vertical offset into the entire background.
        /// </summary>
        public float NormalY
        {
            get { return m_NormalY; }
        }

        /// <summary>
        /// Gets the height of all textures.
        /// </summary>
        public int TextureHeight
        {
            get { return m_TextureHeight; }
        }

        /// <summary>
        /// Sets up the draw region and normalised X offsets based on the
        /// width of the textures and the draw width.
        /// </summary>
        private void InitialiseLayer()
        {
            // Horizontal slack in pixels. It is negative if drawWidth exceeds the texture width.
            m_MaxWidth = m_Textures[0].Width - m_DrawWidth;
            m_DrawRegion = new Rectangle(0,0,m_DrawWidth,m_ScreenHeight);
            
            SetDrawRegionX(m_NormalX);
            SetDrawRegionY(m_NormalY);
        }

        /// <summary>
        /// Sets the draw region X offset into the texture.
        /// </summary>
        /// <param name="normal"></param>
        private void SetDrawRegionX(float normal)
        {
            // With a 1000-wide texture and a draw width of 800, slack is 200, so a normal of 0.5
            // gives X = 100. The cast truncates toward zero.
            int pixels = (int) (m_MaxWidth * normal);                    
            m_DrawRegion.X = pixels;
            m_NormalX = normal;
        }

        /// <summary>
        /// Sets the draw region Y offset into the texture.
        /// </summary>
        /// <param name="normal"></param>
        private void SetDrawRegionY(float normal)
        {
            // Every texture is assumed to be as tall as the first. A texture exactly screen height
            // makes the division by (height - screenHeight) throw DivideByZeroException. Example
            // with two 1200-high textures and a 720 screen: normal 0.75 gives pixels 720, index
            // 720 / 480 = 1, offset 720 % 480 = 240. Normal 1 gives pixels 960 and index 2, which
            // is clamped below to index 1 with offset 480.
            int pixels = (int) (m_TextureHeight * normal);                      
            m_NormalY = normal;
            
            int height = m_Textures[0].Height;
            
            // The combined offset could be on a different texture to the current texture.
            m_TextureIndex = pixels / (height - m_ScreenHeight);
            int offset = pixels;
            
            // If the background is not a tall image, the texture index will often evaluate
            // to zero since the combined texture heights will be approximately the same
            // as a single texture height.
            if (m_TextureIndex >= m_Textures.Length)
            {
                // Clamping to the last texture shows its bottom edge.
                m_TextureIndex = m_Textures.Length -1;
                offset = height - m_ScreenHeight;
            }
            else if (m_TextureIndex > 0)
            {
                // There are multiple textures.  Offset into the combined (single) texture
                // rather than the offset that was calculated using the stacked heights.
                offset = pixels % ((m_TextureIndex * height) - (m_TextureIndex * m_ScreenHeight));
            }        

            m_DrawRegion.Y = offset;
            m_YOffset = pixels;
        }

        /// <summary>
        /// Sets up the background to horizontally scroll itself a given number
        /// of pixels.
        /// </summary>
        /// <param name="drawRegionXOffset"></param>
        public void SetTextureScrollXParameters(int drawRegionXOffset,float startX,float endX,bool reverseNormal,double scrollTime)
        {            
            m_StartPosX = startX;
            m_EndPosX = endX;
            // Pixel span the position travels; the fraction is truncated.
            m_TextureScrollWidth = (int) (m_EndPosX - m_StartPosX);           
            m_ReverseNormal = reverseNormal;
            m_ScrollTimeOverride = scrollTime;            
            m_TextureScroll = true;

            // Sets X directly, leaving m_NormalX unchanged.
            m_DrawRegion.X = drawRegionXOffset;
            m_DrawRegion.Width = m_DrawWidth;
        }

        /// <summary>
        /// Sets up the layer to scroll whilst keeping the texture image positionally static.
        /// </summary>
        /// <param name="endPosition"></param>
        /// <param name="scrollTime"></param>
        public void SetStaticScroll(Vector2 endPosition, double scrollTime)
        {
            // Interpolation runs from the constructor position, not the current one.
            m_Scroll = true;
            m_EndPosition = endPosition;
            m_ScrollTime = scrollTime;
            m_ScrollTimeElapsed = 0;
        }

        /// <summary>
        /// Sets up the layer to scroll.
        /// </summary>
        /// <param name="scrollAxis"></param>
        /// <param name="target"></param>
        /// <param name="scrollTime"></param>
        public void ScrollLayer(Axis scrollAxis,float target,double scrollTime)
        {
            m_Scroll = true;             
                          
            if (scrollAxis == Axis.XAxis)
            {
                m_ScrollStartX = m_NormalX;
                m_ScrollTargetX = target;

                if (m_TextureScroll)
                {
                    // Time scales with distance: moving from 0.5 to 0 with a time of 4 takes 2s.
                    // Texture scrolling ignores the argument and uses the override. Zero distance
                    // gives a time of 0, which finishes on the first Update with positive elapsed.
                    m_ScrollTime = m_ScrollTimeOverride * (Math.Abs(m_NormalX - target));
                }
                else
                {
                    m_ScrollTime = scrollTime * (Math.Abs(m_NormalX - target));
                }
            }
            else
            {
                m_ScrollStartY = m_NormalY;
                m_ScrollTargetY = target;
                // Vertical scrolls take the full time regardless of distance.
                m_ScrollTime = scrollTime;
            }

            m_ScrollAxis = scrollAxis;
            // A new scroll started mid-scroll continues from the current normal.
            m_ScrollTimeElapsed = 0;
        }

        /// <summary>
        /// Updates the layer.
        /// </summary>
        /// <param name="elapsed"></param>
		public void Update(double elapsed)
		{
			if (m_Scroll == true)
			{
				// The time ratio is clamped to 1, then narrowed to float.
				m_ScrollTimeElapsed += elapsed;
				
				// Interpolate the scroll and clamp it between 0.0f and 1.0f
				float scroll = (float)Math.Min(1.0d,m_ScrollTimeElapsed / m_ScrollTime);

                // A static image takes priority, so the axis is ignored.
                if (m_StaticImage)
                {
                    m_Position = Vector2.Lerp(m_StartPosition, m_EndPosition, scroll);
                }
                else if (m_ScrollAxis == Axis.YAxis)
                {
                    float normalY = MathHelper.Lerp(m_ScrollStartY, m_ScrollTargetY, scroll);
                    SetDrawRegionY(normalY);
                }
                else
                {
                    float normalX = MathHelper.Lerp(m_ScrollStartX, m_ScrollTargetX, scroll);

                    if (m_TextureScroll)
                    {
                        // Reversed only to place the layer, then flipped back so m_NormalX stays
                        // unreversed for the next ScrollLayer start. With startX 100, endX 300 and
                        // a normal of 0.25, the reversed 0.75 gives X = 250.
                        if (m_ReverseNormal) normalX = 1.0f - normalX;
                        m_Position.X = m_StartPosX + (normalX * m_TextureScrollWidth);
                        if (m_ReverseNormal) normalX = 1.0f - normalX;

                        m_NormalX = normalX;
                    }
                    else
                    {
                        SetDrawRegionX(normalX);
                    }
                    
                }
				
				// Check for the scrolling finishing
				if (scroll == 1.0f)
				{
                    // Reaching exactly 1.0f is reliable because Math.Min yields 1.0, which
                    // converts exactly. The event fires only for vertical scrolls.
                    m_Scroll = false;
                    if (m_RaiseScrollFinishedEvent && m_ScrollAxis == Axis.YAxis)
                    {
                        m_Manager.OnBackgroundFinishedScrolling(EventArgs.Empty);
                    }
				}
            }            
		}
	}
}
