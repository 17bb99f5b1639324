/*
 * Holds one placement of a composite texture part: position, mirror flags, scale, rotation and
 * alpha, plus the position and scale it was created with. Because it is a struct, a caller that
 * changes a stored copy must write it back into its list.
 */
using Microsoft.Xna.Framework;

namespace IonBall 
{
    public struct CompositeDrawInfo
    {
        Vector2 m_Position;
        bool m_MirrorX;
        bool m_MirrorY;
        Vector2 m_Scale;
        float m_Rotation;
        float m_Alpha;

        /// <summary>
        /// Snapshots taken in the constructor; they have no setters, so later changes to Position
        /// or Scale leave them as the starting values.
        /// </summary>
        Vector2 m_OriginalPosition;
        Vector2 m_OriginalScale;

        internal CompositeDrawInfo(Vector2 position, bool mirrorx, bool mirrory, Vector2 scale, float rotation, float alpha)
        {
            m_Position = position;
            m_MirrorX = mirrorx;
            m_MirrorY = mirrory;
            m_Scale = scale;
            m_Rotation = rotation;
            m_Alpha = alpha;

            m_OriginalPosition = m_Position;
            m_OriginalScale = m_Scale;
        }

        internal Vector2 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        /// <summary>
        /// The mirror flags are fixed at construction.
        /// </summary>
        internal bool MirrorX
        {
            get { return m_MirrorX; }
        }

        internal bool MirrorY
        {
            get { return m_MirrorY; }
        }

        internal Vector2 Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }

        internal float Rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; }
        }

        internal float Alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value; }
        }

        internal Vector2 OriginalPosition
        {
            get { return m_OriginalPosition; }
        }

        internal Vector2 OriginalScale
        {
            get { return m_OriginalScale; }
        }
    }
}
