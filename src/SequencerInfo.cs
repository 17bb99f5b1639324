/*
 * Describes one step of a sequence: the command, the part key and placement index it targets, its
 * offset or its scale and alpha targets, its time, an optional sound and a link-position flag. Two
 * constructors cover the two kinds of step, and each fills the fields that the other takes with
 * neutral values.
 */
using Microsoft.Xna.Framework;

namespace IonBall
{
    public struct SequencerInfo
    {
        SequenceCommandType m_CommandType;
        string m_PartKey;
        Vector2 m_TargetOffset;
        Vector2 m_StartScale;
        Vector2 m_TargetScale;
        float m_StartAlpha;
        float m_TargetAlpha;
        double m_BaseTime;
        double m_Time;

        int m_DrawInfoIndex;

        string m_Sound;

        bool m_LinkPosition;

        public SequencerInfo(SequenceCommandType commandType, string partKey, Vector2 targetOffset, double time, int drawInfoIndex, string sound, bool linkPosition)
        {
            m_CommandType = commandType;
            m_PartKey = partKey;
            m_TargetOffset = targetOffset;
            m_BaseTime = time;
            m_Time = time;
            m_DrawInfoIndex = drawInfoIndex;
            m_Sound = sound;
            m_LinkPosition = linkPosition;

            // An offset step sets both scales to one and both alphas to full, so its start and
            // target values match.
            m_StartAlpha = 1;
            m_TargetAlpha = 1;
            m_StartScale = Vector2.One;
            m_TargetScale = Vector2.One;
        }

        public SequencerInfo(SequenceCommandType commandType, string partKey, Vector2 startScale, Vector2 targetScale, float startAlpha, float targetAlpha, double time, int drawInfoIndex, string sound, bool linkPosition)
        {
            m_CommandType = commandType;
            m_PartKey = partKey;
            m_StartAlpha = startAlpha;
            m_TargetAlpha = targetAlpha;
            m_StartScale = startScale;
            m_TargetScale = targetScale;
            m_BaseTime = time;
            m_Time = time;
            m_DrawInfoIndex = drawInfoIndex;
            m_Sound = sound;
            m_LinkPosition = linkPosition;
            // A scale and alpha step has no movement, so its offset is zero.
            m_TargetOffset = Vector2.Zero;
        }

        public SequenceCommandType CommandType
        {
            get { return m_CommandType; }
        }

        public string PartKey
        {
            get { return m_PartKey; }
        }

        public Vector2 TargetOffset
        {
            get { return m_TargetOffset; }
        }

        public Vector2 StartScale
        {
            get { return m_StartScale; }
        }

        public Vector2 TargetScale
        {
            get { return m_TargetScale; }
        }

        /// <summary>
        /// StartAlpha and DrawInfoIndex are the only settable members besides Time; because this is
        /// a struct, setting them on a copy leaves the original unchanged.
        /// </summary>
        public float StartAlpha
        {
            get { return m_StartAlpha; }
            set { m_StartAlpha = value; }
        }

        public float TargetAlpha
        {
            get { return m_TargetAlpha; }
        }
        
        public double Time
        {
            get { return m_Time; }
            // The setter adds to the time given at construction rather than to the current value:
            // with a base of 1.5, setting 2 gives 3.5, and setting 2 again still gives 3.5.
            set { m_Time = m_BaseTime + value; }
        }

        public int DrawInfoIndex
        {
            get { return m_DrawInfoIndex; }
            set { m_DrawInfoIndex = value; }
        }

        public string Sound
        {
            get { return m_Sound; }
        }

        public bool LinkPosition
        {
            get { return m_LinkPosition; }
        }
    }
}
