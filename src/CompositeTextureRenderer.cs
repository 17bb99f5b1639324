/*
 * Loads an XML description of composite textures and draws them. Each texture element loads a
 * Texture2D through the parent scene's content manager, and each of its part children becomes a
 * CompositeTexturePart keyed by its part key. Each drawinfo under a part becomes one
 * CompositeDrawInfo placement of that part. Section elements map a section name to a list of part
 * keys, so drawing can be limited to a subset of parts. Callers name a composite by a
 * CompositeType value, whose FunctionHelper.GetName result must equal the texture element's name.
 * All parsing runs in the constructor, so every lookup dictionary is filled before any getter,
 * setter or draw call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Globalization;

namespace IonBall
{
    public class CompositeTextureRenderer
    {
        private Scene m_ParentScene;
        /// <summary>
        /// Section name to part keys, taken from the "partkeys" attribute split on commas with no
        /// trimming, so "body,arm" gives ["body","arm"] but "body, arm" gives a key " arm" with a
        /// leading space.
        /// </summary>
        private Dictionary<string, List<string>> m_Sections;
        /// <summary>
        /// Texture name to loaded texture; the name serves both as the content asset name and as
        /// the lookup key that DrawComposite uses.
        /// </summary>
        private Dictionary<string, Texture2D> m_CompositeTextures;
        /// <summary>
        /// Texture name, then part key, then part; holds the mutable draw state that the Set
        /// methods change and DrawComposite reads.
        /// </summary>
        private Dictionary<string, Dictionary<string, CompositeTexturePart>> m_CompositeTextureInfos;

        public CompositeTextureRenderer(Scene parentScene, string infoFile)
        {
            // The scene must be stored before parsing, because texture loading goes through its
            // Content manager.
            m_ParentScene = parentScene;
            ParseInfoFile(infoFile);
        }

        private void ParseInfoFile(string file)
        {
            // All three dictionaries are rebuilt here, so parsing always starts from empty
            // collections.
            m_Sections = new Dictionary<string, List<string>>();
           m_CompositeTextures = new Dictionary<string, Texture2D>();
            m_CompositeTextureInfos = new Dictionary<string, Dictionary<string, CompositeTexturePart>>();

            // CloseInput makes reader.Close also close the stream opened from the title container.
            XmlReader reader = XmlReader.Create(TitleContainer.OpenStream(file), new XmlReaderSettings { CloseInput = true });
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string nodeName = reader.Name;
                    // Element names are matched case-insensitively through ToLower, but attribute
                    // names such as "partkeys" and "name" must match exactly.
                    if (nodeName.ToLower() == "section")
                    {
                        // GetAttribute returns null when "partkeys" is absent, so Split then
                        // throws NullReferenceException.
                        string[] temp = reader.GetAttribute("partkeys").Split(',');
                        List<string> parts = new List<string>(temp.Length);
                        for (int i = 0; i < temp.Length; i++)
                        {
                            parts.Add(temp[i]);
                        }

                        // Dictionary.Add throws ArgumentException if two sections share a name.
                        m_Sections.Add(reader.GetAttribute("name"), parts);
                    }
                    if (nodeName.ToLower() == "texture")
                    {
                        Dictionary<string, CompositeTexturePart> texInfo = new Dictionary<string, CompositeTexturePart>();
                        string textureName = reader.GetAttribute("name");
                        // The texture is loaded before its parts are read; a repeated texture name
                        // throws on Add.
                        m_CompositeTextures.Add(textureName, m_ParentScene.Content.Load<Texture2D>(textureName));

                        // A subtree reader confines part parsing to this texture element; closing
                        // it later leaves the outer reader at this element's end, so the outer
                        // loop resumes with the next sibling.
                        XmlReader texReader = reader.ReadSubtree();

                        while (texReader.Read())
                        {
                            string texNodeName = texReader.Name;
                            if (texNodeName.ToLower() == "part")
                            {
                                // Get the subsection name
                                string subSection = texReader.GetAttribute("key");

                                // Get the bounds and extract info
                                string[] boundStrings = texReader.GetAttribute("bounds").Split(',');
                                // Bounds are "x,y,width,height" integers, so "0,0,64,32" becomes a
                                // 64 by 32 rectangle at the texture origin; fewer than four values
                                // throws IndexOutOfRangeException.
                                Rectangle bounds = new Rectangle(int.Parse(boundStrings[0]), int.Parse(boundStrings[1]), 
                                    int.Parse(boundStrings[2]), int.Parse(boundStrings[3]));

                                // Get the number of frames
                                int frames = 1;
                                // Optional attributes fall back to the defaults set just above:
                                // one frame, speed 1, zero handle and full alpha.
                                if (texReader.GetAttribute("frames") != null)
                                {
                                    frames = int.Parse(texReader.GetAttribute("frames"));
                                }

                                // Get the anim speed
                                double animSpeed = 1;
                                if (texReader.GetAttribute("animspeed") != null)
                                {
                                    // InvariantCulture makes "0.5" parse the same way whatever the
                                    // machine's locale is.
                                    animSpeed = double.Parse(texReader.GetAttribute("animspeed"), CultureInfo.InvariantCulture);
                                }

                                // Get the handle offset
                                Vector2 handle = Vector2.Zero;
                                if (texReader.GetAttribute("handle") != null)
                                {
                                    string[] handleStrings = texReader.GetAttribute("handle").Split(',');
                                    handle = new Vector2(float.Parse(handleStrings[0], CultureInfo.InvariantCulture),
                                        float.Parse(handleStrings[1], CultureInfo.InvariantCulture));
                                }

                                // Get the base alpha
                                float baseAlpha = 1;
                                // Alpha is read at part level and copied into every draw info of
                                // this part.
                                if (texReader.GetAttribute("alpha") != null)
                                {
                                    baseAlpha = float.Parse(texReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                }

                                // Create the texture part
                                CompositeTexturePart texPart = new CompositeTexturePart(subSection,
                                    bounds, frames, animSpeed, handle);

                                // Parse further subnodetree to get all draw info within this part
                                XmlReader drawInfoReader = texReader.ReadSubtree();
                                while (drawInfoReader.Read())
                                {
                                    string drawNodeName = drawInfoReader.Name;
                                    if (drawNodeName.ToLower() == "drawinfo")
                                    {
                                        // Get the position
                                        string[] positionStrings = drawInfoReader.GetAttribute("position").Split(',');
                                        // Position is parsed as two integers and stored as a float
                                        // vector, so "10,20" gives (10, 20); decimal values would
                                        // make int.Parse throw.
                                        Vector2 pos = new Vector2(int.Parse(positionStrings[0]), int.Parse(positionStrings[1]));

                                        // Get the mirror info
                                        bool mirrorX = false;
                                        if (drawInfoReader.GetAttribute("mirrorx") != null)
                                        {
                                            // Only the exact string "1" enables mirroring; "true"
                                            // or "yes" leave it off.
                                            mirrorX = (drawInfoReader.GetAttribute("mirrorx") == "1");
                                        }
                                        bool mirrorY = false;
                                        if (drawInfoReader.GetAttribute("mirrory") != null)
                                        {
                                            mirrorY = (drawInfoReader.GetAttribute("mirrory") == "1");
                                        }

                                        // Get the scale
                                        Vector2 scale = Vector2.One;
                                        if (drawInfoReader.GetAttribute("scale") != null)
                                        {
                                            string[] scaleStrings = drawInfoReader.GetAttribute("scale").Split(',');
                                            // Scale is "x,y", parsed as doubles and narrowed to
                                            // float, so "2,0.5" doubles the width and halves the
                                            // height.
                                            scale = new Vector2((float)double.Parse(scaleStrings[0], CultureInfo.InvariantCulture),
                                                (float)double.Parse(scaleStrings[1], CultureInfo.InvariantCulture));
                                        }

                                        // Get the rotation
                                        float rotation = 0;
                                        if (drawInfoReader.GetAttribute("rotation") != null)
                                        {
                                            rotation = float.Parse(drawInfoReader.GetAttribute("rotation"), CultureInfo.InvariantCulture);
                                        }

                                        // Each draw info gets the part's base alpha as its
                                        // starting alpha.
                                        CompositeDrawInfo drawInfo = new CompositeDrawInfo(pos, mirrorX, mirrorY, scale, rotation, baseAlpha);

                                        // Add the info to the texpart
                                        texPart.AddDrawInfo(drawInfo);
                                    }
                                }
                                // Closing the inner reader returns texReader to the end of this
                                // part before the next part is read.
                                drawInfoReader.Close();

                                // Part keys must be unique within one texture, because Add throws
                                // on a duplicate; the same key may appear in different textures.
                                texInfo.Add(subSection, texPart);
                            }
                        }
                        texReader.Close();

                        // Add the tex infos to our dictionary
                        m_CompositeTextureInfos.Add(textureName, texInfo);
                    }
                }
            }
            // Closing the outer reader also closes the underlying stream, as set by CloseInput.
            reader.Close();
        }

        /// <summary>
        /// Looks up one placement after checking the texture name, the part key and the index in
        /// that order, so the first failing check decides which exception is thrown.
        /// </summary>
        public CompositeDrawInfo GetDrawInfo(CompositeType composite, string partKey, int drawInfoIndex)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            if (!m_CompositeTextureInfos.ContainsKey(compName))
            {
                throw new KeyNotFoundException(string.Format(
                    "The composite type {0} was not found in the texture collection", compName));
            }

            if (!m_CompositeTextureInfos[compName].ContainsKey(partKey))
            {
                throw new KeyNotFoundException(string.Format(
                    "The part key {0} was not found in the composite texture {1}", partKey, compName));
            }

            // The index must lie in [0, DrawInfos.Count); with three draw infos, only 0, 1 and 2
            // pass.
            if (drawInfoIndex < 0 ||
                drawInfoIndex >= m_CompositeTextureInfos[compName][partKey].DrawInfos.Count)
            {
                throw new ArgumentOutOfRangeException(string.Format(
                    "The composite draw info collection of texture {0} and part {1} does not include index {2}",
                    compName, partKey, drawInfoIndex));
            }
            return m_CompositeTextureInfos[compName][partKey].DrawInfos[drawInfoIndex];
        }

        /// <summary>
        /// Returns the part object itself, so callers reach the stored part that DrawComposite
        /// reads, not a snapshot of it.
        /// </summary>
        public CompositeTexturePart GetTexturePart(CompositeType composite, string partKey)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            if (!m_CompositeTextureInfos.ContainsKey(compName))
            {
                throw new KeyNotFoundException(string.Format(
                    "The composite type {0} was not found in the texture collection", compName));
            }

            if (!m_CompositeTextureInfos[compName].ContainsKey(partKey))
            {
                throw new KeyNotFoundException(string.Format(
                    "The part key {0} was not found in the composite texture {1}", partKey, compName));
            }
            return m_CompositeTextureInfos[compName][partKey];
        }

        public void SetPosition(CompositeType composite, string partKey, int drawInfoIndex, 
            Vector2 position)
        {
            // Sets both coordinates, since neither the X-only nor the Y-only flag is raised.
            SetPosition(composite, partKey, drawInfoIndex, position, false, false);
        }

        /// <summary>
        /// Checks the texture and part keys, then hands the index and the axis flags to the part,
        /// which applies the position.
        /// </summary>
        public void SetPosition(CompositeType composite, string partKey, int drawInfoIndex,
            Vector2 position, bool setXOnly, bool setYOnly)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            if (!m_CompositeTextureInfos.ContainsKey(compName))
            {
                throw new KeyNotFoundException(string.Format(
                    "The composite type {0} was not found in the texture collection", compName));
            }

            if (!m_CompositeTextureInfos[compName].ContainsKey(partKey))
            {
                throw new KeyNotFoundException(string.Format(
                    "The part key {0} was not found in the composite texture {1}", partKey, compName));
            }

            m_CompositeTextureInfos[compName][partKey].SetPosition(drawInfoIndex, position, setXOnly, setYOnly);
        }

        public void SetScaleAndAlpha(CompositeType composite, string partKey, int drawInfoIndex,
            Vector2 scale, float alpha)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            if (!m_CompositeTextureInfos.ContainsKey(compName))
            {
                throw new KeyNotFoundException(string.Format(
                    "The composite type {0} was not found in the texture collection", compName));
            }

            if (!m_CompositeTextureInfos[compName].ContainsKey(partKey))
            {
                throw new KeyNotFoundException(string.Format(
                    "The part key {0} was not found in the composite texture {1}", partKey, compName));
            }

            // The index is not range-checked here; the part's SetScaleAndAlpha receives it as
            // given.
            m_CompositeTextureInfos[compName][partKey].SetScaleAndAlpha(drawInfoIndex, scale, alpha);
        }

        public void SetRotation(CompositeType composite, string partKey, int drawInfoIndex,
            float rotation)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            if (!m_CompositeTextureInfos.ContainsKey(compName))
            {
                throw new KeyNotFoundException(string.Format(
                    "The composite type {0} was not found in the texture collection", compName));
            }

            if (!m_CompositeTextureInfos[compName].ContainsKey(partKey))
            {
                throw new KeyNotFoundException(string.Format(
                    "The part key {0} was not found in the composite texture {1}", partKey, compName));
            }

            // Rotation goes straight to the part after the same two key checks used by the other
            // setters.
            m_CompositeTextureInfos[compName][partKey].SetRotation(drawInfoIndex, rotation);
        }

        public void Update(double elapsed)
        {

        }

        public void DrawComposite(SpriteBatch batch, CompositeType composite)
        {
            // An empty section name means every part of the composite is drawn.
            DrawComposite(batch, composite, string.Empty);

        }

        public void DrawComposite(SpriteBatch batch, CompositeType composite, string section)
        {
            string compName = FunctionHelper.GetName(typeof(CompositeType), (int)composite);
            // This indexer throws a plain KeyNotFoundException for an unknown composite, without
            // the descriptive message the getters build.
            Texture2D tex = m_CompositeTextures[compName];

            foreach (KeyValuePair<string, CompositeTexturePart> kvp in m_CompositeTextureInfos[compName])
            {
                CompositeTexturePart texPart = kvp.Value;
                
                // If no section specified or this part belongs to the section, draw it
                if (section == string.Empty || m_Sections[section].Contains(texPart.Key))
                {
                    for (int j = 0; j < texPart.DrawInfos.Count; ++j)
                    {
                        CompositeDrawInfo info = texPart.DrawInfos[j];

                        SpriteEffects effect = SpriteEffects.None;
                        // Both flags may be set, and the two flip effects combine through bitwise
                        // OR.
                        if (info.MirrorX)
                            effect |= SpriteEffects.FlipHorizontally;
                        if (info.MirrorY)
                            effect |= SpriteEffects.FlipVertically;

                        // Alpha is written into all four channels, so colour and opacity fade
                        // together; an alpha of 0.5 gives a half-strength grey tint that is half
                        // transparent.
                        Color col = new Color(info.Alpha, info.Alpha, info.Alpha, info.Alpha);

                        // The part's region is drawn at each placement, with HandleOffset as the
                        // origin for rotation and scale and a fixed layer depth of 0.001 for every
                        // sprite.
                        batch.Draw(tex, info.Position, texPart.DrawRegion, col,
                            info.Rotation, texPart.HandleOffset, info.Scale, effect, 0.001f);
                    }
                }
            }
        }

        public void RunAnimation(CompositeType composite, string partKey)
        {
        }

    }

}
