/*
 * Builds an IBEngine without graphics from Data/ObjectTexture_Info.xml beside the test assembly,
 * registering every plain and composite texture before loading the levels. Collision masks are
 * fully solid, so pixel checks hit anywhere inside a cell. Create must come first, because the
 * extension methods below all act on a built engine. Play starts the level and returns the held
 * ball. Launch frees a ball and places it by hand, Run steps in fixed 1/60 s frames, and Bricks
 * lists the brick objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using IonBall.Engine;

namespace IonBall.Tests
{
    /// <summary>
    /// An engine fed with the shipped data files as GameScene feeds it, with solid masks for every texture.
    /// </summary>
    internal static class EngineFixture
    {
        /// <summary>
        /// Parses with the invariant culture so decimal points read the same on every machine; a
        /// missing attribute reads as 0.
        /// </summary>
        private static float F(XElement e, string name) => float.Parse((string)e.Attribute(name) ?? "0", CultureInfo.InvariantCulture);

        public static IBEngine Create(bool trial = false, Difficulty difficulty = Difficulty.Normal, AutoAssistLevel assist = AutoAssistLevel.Off)
        {
            // If a windowed game is running its scenes are removed first, so they don't react to
            // the static events this engine raises.
            GameHost.Leave();
            IBEngine engine = new IBEngine(trial, difficulty, assist);
            XDocument doc = XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", "ObjectTexture_Info.xml"));
            foreach (XElement t in doc.Root.Elements("texture"))
            {
                // The frame count is at least 1, so a texture without a frames attribute still
                // gets one mask; the cell sizes are truncated to whole pixels.
                int w = (int)F(t, "cellwidth"), h = (int)F(t, "cellheight"), frames = Math.Max(1, (int)F(t, "frames"));
                // One mask per frame with every bit set: a 20 by 10 cell gives 200 true bits.
                List<BitArray> pixels = Enumerable.Range(0, frames).Select(_ => new BitArray(w * h, true)).ToList();
                List<CollisionCircle> circles = t.Elements("collisioncircle").Select(c => new CollisionCircle(F(c, "projection"), F(c, "rotationoffset"), F(c, "radius"))).ToList();
                // midhandle 1 centres the origin using integer division, so a 25-wide cell gives
                // 12; any other value leaves it at the top left.
                Vector2 origin = (string)t.Attribute("midhandle") == "1" ? new Vector2(w / 2, h / 2) : Vector2.Zero;
                engine.SetObjectInfo((string)t.Attribute("key"), pixels, circles, w, h, new Rectangle(0, 0, w, h), origin, frames, (int)F(t, "fps"), (string)t.Attribute("loopanim") == "1");
            }
            foreach (XElement c in doc.Root.Elements("compositetexture"))
            {
                engine.SetCompositeObjectInfo((string)c.Attribute("key"), c.Elements("part").Select(p =>
                {
                    // drawregion and handle must be present; only the third and fourth drawregion
                    // numbers are used, as the part's size, and handleoffset defaults to 0,0.
                    int[] r = ((string)p.Attribute("drawregion")).Split(',').Select(int.Parse).ToArray();
                    int[] hd = ((string)p.Attribute("handle")).Split(',').Select(int.Parse).ToArray();
                    int[] off = ((string)p.Attribute("handleoffset") ?? "0,0").Split(',').Select(int.Parse).ToArray();
                    // Absent attributes fall back to a parent index of -1, a weapon rotation
                    // offset of 90, a projectile velocity of 14, a max angle of 360 and an empty
                    // projectile texture; other numbers read as 0 through F.
                    return new CompositeObjectPartInfo((string)p.Attribute("key"), p.Attribute("parentindex") == null ? -1 : (int)F(p, "parentindex"),
                        p.Elements("collisioncircle").Select(cc => new CollisionCircle(F(cc, "projection"), F(cc, "rotationoffset"), F(cc, "radius"))).ToList(),
                        new Vector2(off[0], off[1]), (int)F(p, "topoffset"), new Vector2(r[2], r[3]), new Vector2(hd[0], hd[1]), (int)F(p, "weaponprojection"),
                        p.Attribute("weaponrotationoffset") == null ? 90 : (int)F(p, "weaponrotationoffset"), p.Attribute("projectilevelocity") == null ? 14 : (int)F(p, "projectilevelocity"),
                        (string)p.Attribute("projectiletexture") ?? "", F(p, "minangle"), p.Attribute("maxangle") == null ? 360 : F(p, "maxangle"), (string)p.Attribute("shielded") == "1");
                }).ToList());
            }
            engine.InitialiseEngine("Data\\Levels.xml");
            return engine;
        }

        /// <summary>Starts the level and runs its start sequence, leaving a ball held on the platform.</summary>
        public static IBBall Play(this IBEngine engine)
        {
            engine.StartLevel();
            engine.Update(3.0);
            // Returns the first ball as an IBBall, so the level must have started with at least
            // one.
            return (IBBall)engine.Balls[0];
        }

        /// <summary>Sends a free ball from a point in a direction.</summary>
        public static void Launch(this IBBall ball, float x, float y, float dx, float dy)
        {
            // Held is cleared so that the engine moves the ball itself instead of keeping it held.
            ball.Held = false;
            ball.Position = new Vector2(x, y);
            // Normalising makes (-1, -1) about (-0.707, -0.707), so every launch runs at the same
            // speed whatever numbers are passed in.
            ball.Direction = Vector2.Normalize(new Vector2(dx, dy));
        }

        public static void Run(this IBEngine engine, double seconds)
        {
            // Counts whole frames while the running total stays below seconds, so 0.1 s gives
            // about six frames.
            for (double t = 0; t < seconds; t += 1.0 / 60.0)
            {
                engine.Update(1.0 / 60.0);
            }
        }

        /// <summary>
        /// Returns a new list on each call, so removing items from it leaves the engine's bricks
        /// untouched.
        /// </summary>
        public static List<IBBrick> Bricks(this IBEngine engine) => engine.GameObjects[GameObjectType.Brick].Cast<IBBrick>().ToList();
    }
}
