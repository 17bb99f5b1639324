/*
 * Holds a texture with an optional alternate texture and a table of named part regions on that
 * texture, and turns one part's region into a per-pixel opacity mask. Parts are registered with
 * AddPartInfo, and GetPixelData later looks them up by the same key, so a part must be added
 * before its mask is requested.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall
{
    public struct GameObjectCompositeTextureInfo
    {
        private Texture2D m_Texture;
        private Texture2D m_AltTexture;

        /// <summary>
        /// Key here refers to the drawable object part i.e positive, negative or reverse.
        /// </summary>
        private Dictionary<string, GameObjectCompositeTexturePartInfo> m_PartInfos;       

        public GameObjectCompositeTextureInfo(Texture2D texture)
        {
            m_Texture = texture;
            m_AltTexture = null;
            m_PartInfos = new Dictionary<string, GameObjectCompositeTexturePartInfo>();
        }

        public Texture2D Texture
        {
            get { return m_Texture; }
        }

        public Texture2D AltTexture
        {
            get { return m_AltTexture; }
            set { m_AltTexture = value; }
        }

        public Dictionary<string, GameObjectCompositeTexturePartInfo> PartInfos
        {
            get { return m_PartInfos; }
        }

        public void AddPartInfo(string key, GameObjectCompositeTexturePartInfo partInfo)
        {
            // A key that is already present is silently ignored, so the first part info added
            // under a key stays in place.
            if (!m_PartInfos.ContainsKey(key))
            {
                m_PartInfos.Add(key, partInfo);
            }
        }

        /// <summary>
        /// Reads the whole texture each call, then walks the part's rectangle row by row, marking a
        /// bit true when the pixel's alpha exceeds 20; an unknown key makes the dictionary indexer
        /// throw KeyNotFoundException.
        /// </summary>
        public BitArray GetPixelData(string partKey)
        {
            Color[] pixels = new Color[m_Texture.Width * m_Texture.Height];
            m_Texture.GetData<Color>(pixels);
            Rectangle partRegion = m_PartInfos[partKey].DrawRegion;
            BitArray returnArray = new BitArray(partRegion.Width * partRegion.Height);
            for (int y = 0; y < partRegion.Height; y++)
            {
                for (int x = 0; x < partRegion.Width; x++)
                {
                    // For a 256-wide texture and a region at (10,4) this is 10 + 4*256 = 1034, and
                    // pixel (x=1,y=1) then reads index 1034 + 256 + 1 = 1291 while writing bit 1 +
                    // 1*3 = 4 of a 3-wide region.
                    int sourceIndex = partRegion.Left + partRegion.Top * m_Texture.Width;
                    int destIndex = x + y * partRegion.Width;
                    int indexInImg = sourceIndex + y * m_Texture.Width + x;
                    Color color = pixels[indexInImg];
                    if (color.A > 20)
                    {
                        returnArray[destIndex] = true;
                    }
                    else
                    {
                        returnArray[destIndex] = false;
                    }
                }
            }
            return returnArray;
        }
    }
}
