using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IonBall
{
    /// <summary>
    /// Runs one sequence of steps at a time on the parts of a composite texture: moves, scales with alpha
    /// and sounds, one after the other. The sequences are read from the sequencer info file; the scene
    /// manager is told when a sequence has finished.
    /// </summary>
    public class Sequencer
    {
        /// <summary>
        /// Shared by every sequencer: Initialise and ClearSequences change the data for all of
        /// them.
        /// </summary>
        private static Dictionary<SequenceKey, List<SequencerInfo>> m_Sequences = new Dictionary<SequenceKey, List<SequencerInfo>>();

        private SceneManager m_Manager;
        private CompositeTextureRenderer m_Renderer;

        private CompositeType m_Composite;
        private SequenceKey m_SequenceKey;
        private List<SequencerInfo> m_Steps = new List<SequencerInfo>();
        private int m_StepIndex;
        private double m_StepTimer;
        private Vector2 m_StepStartPosition;
        private bool m_Executing;

        private double m_OverrideStepTime;
        private Vector2 m_LinkedPosition = new Vector2(-1, -1);

        public Sequencer(SceneManager manager, CompositeTextureRenderer renderer)
        {
            m_Manager = manager;
            m_Renderer = renderer;
        }

        #region Properties
        /// <summary>
        /// Time in seconds added to the time of every step of the sequences started from now on.
        /// </summary>
        public double OverrideStepTime
        {
            set { m_OverrideStepTime = value; }
        }

        /// <summary>
        /// Position that the parts of linked steps are put at; a coordinate of -1 leaves that axis alone.
        /// </summary>
        public Vector2 LinkedPosition
        {
            set { m_LinkedPosition = value; }
        }

        /// <summary>
        /// Whether a sequence is running.
        /// </summary>
        public bool Executing
        {
            get { return m_Executing; }
        }
        #endregion

        #region Sequence data
        /// <summary>
        /// Reads all sequences from the sequencer info file.
        /// </summary>
        /// <param name="file">Path of the file, relative to the game's folder</param>
        public static void Initialise(string file)
        {
            m_Sequences.Clear();

            // CloseInput makes closing the reader close the stream as well.
            XmlReader reader = XmlReader.Create(TitleContainer.OpenStream(file), new XmlReaderSettings { CloseInput = true });
            List<SequencerInfo> steps = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Element names are matched in any letter case; attribute names and enum values
                // must match exactly.
                if (reader.Name.ToLower() == "sequence")
                {
                    steps = new List<SequencerInfo>();
                    // A missing or unknown key throws, and so does a key used twice. Step elements
                    // must come after a sequence element, or there is no list to add them to.
                    m_Sequences.Add((SequenceKey)Enum.Parse(typeof(SequenceKey), reader.GetAttribute("key")), steps);
                }
                else if (reader.Name.ToLower() == "step")
                {
                    SequenceCommandType command = (SequenceCommandType)Enum.Parse(typeof(SequenceCommandType), reader.GetAttribute("command"));
                    string part = reader.GetAttribute("part");
                    // Missing time and drawinfo become 0. Drawinfo is truncated to a whole number,
                    // and link is on only for the exact text 1.
                    double time = ParseDouble(reader.GetAttribute("time"), 0.0);
                    int drawInfoIndex = (int)ParseDouble(reader.GetAttribute("drawinfo"), 0.0);
                    bool link = (reader.GetAttribute("link") == "1");

                    if (command == SequenceCommandType.Scale)
                    {
                        // Missing scales become (1, 1) and a missing target alpha becomes 1. A
                        // missing start alpha becomes -1, which BeginStep replaces with the part's
                        // alpha when the step starts.
                        steps.Add(new SequencerInfo(command, part,
                            ParseVector(reader.GetAttribute("startscale")), ParseVector(reader.GetAttribute("targetscale")),
                            (float)ParseDouble(reader.GetAttribute("startalpha"), -1.0), (float)ParseDouble(reader.GetAttribute("targetalpha"), 1.0),
                            time, drawInfoIndex, null, link));
                    }
                    else
                    {
                        Vector2 offset = Vector2.Zero;
                        if (reader.GetAttribute("offset") != null)
                        {
                            offset = ParseVector(reader.GetAttribute("offset"));
                        }
                        steps.Add(new SequencerInfo(command, part, offset, time, drawInfoIndex, reader.GetAttribute("sound"), link));
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Empties the sequence data.
        /// </summary>
        public static void ClearSequences()
        {
            m_Sequences.Clear();
        }

        private static double ParseDouble(string value, double defaultValue)
        {
            if (value == null)
            {
                return defaultValue;
            }
            // Invariant culture, so 0.5 reads the same under every system locale; text that is not
            // a number throws.
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static Vector2 ParseVector(string value)
        {
            if (value == null)
            {
                return Vector2.One;
            }
            // Expects x,y: a single value throws, and anything after the second value is ignored.
            string[] values = value.Split(',');
            return new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
        }
        #endregion

        #region Functions
        /// <summary>
        /// Starts a sequence on the draw infos its steps name, unless a sequence is running.
        /// </summary>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey)
        {
            ExecuteSequence(composite, sequenceKey, false);
        }

        /// <summary>
        /// Starts a sequence on the draw infos its steps name.
        /// </summary>
        /// <param name="composite">The composite texture whose parts the steps change</param>
        /// <param name="sequenceKey">The sequence</param>
        /// <param name="interrupt">True to cut short a running sequence, false to leave it running and not start this one</param>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey, bool interrupt)
        {
            // Not queued: the request is dropped while a sequence runs.
            if (m_Executing && (interrupt == false))
            {
                return;
            }
            // -1 keeps each step's own draw info index.
            StartSequence(composite, sequenceKey, -1);
        }

        /// <summary>
        /// Starts a sequence on one draw info of each part its steps name, cutting short a running sequence.
        /// </summary>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey, int drawInfoIndex)
        {
            StartSequence(composite, sequenceKey, drawInfoIndex);
        }

        private void StartSequence(CompositeType composite, SequenceKey sequenceKey, int drawInfoIndex)
        {
            m_Composite = composite;
            m_SequenceKey = sequenceKey;

            m_Steps.Clear();
            // Throws if the key was not loaded.
            foreach (SequencerInfo info in m_Sequences[sequenceKey])
            {
                SequencerInfo step = info;
                step.Time = m_OverrideStepTime;
                if (drawInfoIndex >= 0)
                {
                    step.DrawInfoIndex = drawInfoIndex;
                }
                m_Steps.Add(step);
            }

            m_Executing = true;
            m_StepIndex = 0;
            m_StepTimer = 0.0;
            // The first step starts at once; a sequence with no steps throws here.
            BeginStep();
        }

        private void BeginStep()
        {
            SequencerInfo step = m_Steps[m_StepIndex];
            // A sound step plays when it begins; Update then only waits out its time.
            if (step.CommandType == SequenceCommandType.PlaySound)
            {
                AudioManager.PlaySound(step.Sound);
                return;
            }

            CompositeDrawInfo drawInfo = m_Renderer.GetDrawInfo(m_Composite, step.PartKey, step.DrawInfoIndex);
            if (step.CommandType == SequenceCommandType.Move)
            {
                // Moves start from where the part is now and end at its original position plus the
                // offset. From (90, 50), with original (100, 50) and offset (20, 0), the part goes
                // to (120, 50).
                m_StepStartPosition = drawInfo.Position;
            }
            else if (step.StartAlpha < 0)
            {
                // no start alpha given, fade from where the part is
                step.StartAlpha = drawInfo.Alpha;
                // Written back so every later update of this step fades from that alpha.
                m_Steps[m_StepIndex] = step;
            }
        }

        public void Update(double elapsed)
        {
            if (m_Executing == false)
            {
                return;
            }

            m_StepTimer += elapsed;
            // Loops so several steps can finish in one update, and steps with no time complete in
            // the same frame they begin.
            while (true)
            {
                SequencerInfo step = m_Steps[m_StepIndex];
                float unit = 1.0f;
                // A time of zero or less jumps straight to the end values.
                if (step.Time > 0)
                {
                    unit = (float)Math.Min(1.0, m_StepTimer / step.Time);
                }

                if (step.CommandType == SequenceCommandType.Move)
                {
                    CompositeDrawInfo drawInfo = m_Renderer.GetDrawInfo(m_Composite, step.PartKey, step.DrawInfoIndex);
                    m_Renderer.SetPosition(m_Composite, step.PartKey, step.DrawInfoIndex,
                        Vector2.Lerp(m_StepStartPosition, drawInfo.OriginalPosition + step.TargetOffset, unit));
                }
                else if (step.CommandType == SequenceCommandType.Scale)
                {
                    m_Renderer.SetScaleAndAlpha(m_Composite, step.PartKey, step.DrawInfoIndex,
                        Vector2.Lerp(step.StartScale, step.TargetScale, unit), MathHelper.Lerp(step.StartAlpha, step.TargetAlpha, unit));
                }

                // Runs after the move or scale, so on the axes it sets, the linked position
                // overrides their result. Setting both coordinates to -1 turns linking off.
                if (step.LinkPosition && ((m_LinkedPosition.X != -1) || (m_LinkedPosition.Y != -1)))
                {
                    m_Renderer.SetPosition(m_Composite, step.PartKey, step.DrawInfoIndex, m_LinkedPosition,
                        m_LinkedPosition.Y == -1, m_LinkedPosition.X == -1);
                }

                if (unit < 1.0f)
                {
                    return;
                }

                // step done, carry the time over to the next one
                m_StepTimer -= Math.Max(step.Time, 0.0);
                m_StepIndex++;
                if (m_StepIndex == m_Steps.Count)
                {
                    // Cleared before the event is raised, so a handler can start a new sequence
                    // without interrupting.
                    m_Executing = false;
                    m_Manager.OnSequenceFinished(new SceneManager.SequenceFinishedEventArgs(m_SequenceKey));
                    return;
                }
                BeginStep();
            }
        }
        #endregion
    }
}
