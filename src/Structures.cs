using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// Drawing information for a part of a composite game object
    /// </summary>
    public struct GameObjectCompositeTexturePartInfo
    {
        private string m_Key;
        private Rectangle m_DrawRegion;
        private Vector2 m_Handle;
        private Vector2 m_Offset;

        /// <summary>
        /// GameObjectCompositeTexturePartInfo Struct
        /// </summary>
        public GameObjectCompositeTexturePartInfo(string key, Rectangle drawRegion, Vector2 handle, Vector2 offset)
        {
            m_Key = key;
            m_DrawRegion = drawRegion;
            m_Handle = handle;
            m_Offset = offset;
        }

        /// <summary>
        /// Draw region for this struct
        /// </summary>
        public Rectangle DrawRegion
        {
            get { return m_DrawRegion; }
        }

        /// <summary>
        /// Handle for this struct
        /// </summary>
        public Vector2 Handle
        {
            get { return m_Handle; }
        }

        /// <summary>
        /// Offset for the handle of this struct
        /// </summary>
        public Vector2 Offset
        {
            get { return m_Offset; }
        }
    }

    /// <summary>
    /// Scene Object Draw Order Comparer
    /// </summary>
    public class SceneItemDrawOrderCompare : IComparer<SceneItem>
    {
        /// <summary>
        /// Compare
        /// </summary>
        public int Compare(SceneItem itemA, SceneItem itemB)
        {
            // If either item is null, itemA is reported as the greater, so it is ordered after
            // itemB.
            int result = 1;
            if (itemA != null && itemB != null)
            {
                // A lower DrawOrder sorts first. Equal values give 0, so an unstable sort such as
                // List.Sort may leave equal items in any order.
                result = itemA.DrawOrder.CompareTo(itemB.DrawOrder);
            }
            return result;
        }
    }

    /// <summary>
    /// Int Vector size 2
    /// </summary>
    public struct IntVector2
    {
        private int m_X;
        private int m_Y;

        /// <summary>
        /// Create from x and y
        /// </summary>
        public IntVector2(int x, int y)
        {
            m_X = x;
            m_Y = y;
        }

        /// <summary>
        /// X
        /// </summary>
        public int X
        {
            get { return m_X; }
            // Since this is a struct, setting X on a copy, such as one returned by a property or
            // indexer, changes only that copy.
            set { m_X = value; }
        }

        /// <summary>
        /// Y
        /// </summary>
        public int Y
        {
            get { return m_Y; }
            set { m_Y = value; }
        }
    }
}
