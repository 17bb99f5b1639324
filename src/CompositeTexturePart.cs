/*
 * Describes one rectangular region of a composite texture and keeps the list of CompositeDrawInfo
 * placements where it is drawn. The index-based setters copy a placement out of the list, change
 * it and store it back, because the list holds struct copies and changing the copy alone would not
 * alter the stored entry. Each setter throws ArgumentOutOfRangeException for an index outside the
 * list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System;

namespace IonBall
{
    public class CompositeTexturePart
    {
        string m_Key;
        Rectangle m_Bounds;
        int m_Frames;
        double m_AnimSpeed;

        Vector2 m_HandleOffset = Vector2.Zero;

        Rectangle m_DrawRegion = new Rectangle();

        List<CompositeDrawInfo> m_DrawInfos = new List<CompositeDrawInfo>();

        public CompositeTexturePart(string key, Rectangle bounds, int frames, double animSpeed, Vector2 handle)
        {
            m_Key = key;
            m_Bounds = bounds;
            m_DrawRegion = bounds;
            m_Frames = frames;
            m_AnimSpeed = animSpeed;
            // The handle is given as a fraction of the bounds and turned into pixels: bounds of 64
            // by 32 with a handle of (0.5, 0.5) give an offset of (32, 16).
            m_HandleOffset = new Vector2(bounds.Width * handle.X, bounds.Height * handle.Y);
        }

        public string Key
        {
            get { return m_Key; }
        }

        public Rectangle Bounds
        {
            get { return m_Bounds; }
        }

        public Vector2 HandleOffset
        {
            get { return m_HandleOffset; }
        }

        public Rectangle DrawRegion
        {
            get { return m_DrawRegion; }
        }

        /// <summary>
        /// The list itself is returned, so callers can add or reorder entries without going through
        /// AddDrawInfo.
        /// </summary>
        public List<CompositeDrawInfo> DrawInfos
        {
            get { return m_DrawInfos; }
        }

        public void SetPosition(int drawInfoIndex, Vector2 position, bool setXOnly, bool setYOnly)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));

            CompositeDrawInfo info = m_DrawInfos[drawInfoIndex];

            // With setXOnly the stored Y is kept, and with setYOnly the stored X is kept; if both
            // are true the position ends up unchanged.
            if (setXOnly)
                position.Y = info.Position.Y;

            if (setYOnly)
                position.X = info.Position.X;

            info.Position = position;

            m_DrawInfos[drawInfoIndex] = info;
        }

        public void SetScaleAndAlpha(int drawInfoIndex, Vector2 scale, float alpha)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));

            CompositeDrawInfo info = m_DrawInfos[drawInfoIndex];
            info.Scale = scale;
            info.Alpha = alpha;
            m_DrawInfos[drawInfoIndex] = info;
        }

        public void SetRotation(int drawInfoIndex, float rotation)
        {
            if (drawInfoIndex < 0 || drawInfoIndex >= m_DrawInfos.Count)
                throw new ArgumentOutOfRangeException(string.Format("There is no CompositeDrawInfo object at index position {0} in texture part {1}", drawInfoIndex, m_Key));

            CompositeDrawInfo info = m_DrawInfos[drawInfoIndex];
            info.Rotation = rotation;
            m_DrawInfos[drawInfoIndex] = info;
        }

        public void AddDrawInfo(CompositeDrawInfo info)
        {
            // Contains on a struct compares field values, so a placement that matches one already
            // listed in every field is not added again.
            if (!m_DrawInfos.Contains(info))
            {
                m_DrawInfos.Add(info);
            }
        }

        public void Update(double elapsed)
        {
        }
    }
}
