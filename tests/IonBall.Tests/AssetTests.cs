/*
 * Checks that every content name the game can load does load. GameAssets finds the solution folder
 * above the test output, scans the game's source for Load calls with a literal name, turns the
 * values of three enums into names under fixed folders, and reads texture names from two XML data
 * files. The test then loads each distinct pair by its type and lists every failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Every asset the game names loads.
    /// </summary>
    public class AssetTests
    {
        /// <summary>
        /// The names the game loads: the literal ones in its code, those made from its enums, those its data files hold.
        /// </summary>
        private static IEnumerable<Tuple<string, string>> GameAssets()
        {
            string root = AppContext.BaseDirectory;
            // Climbs one folder per pass until the solution file is found; trimming a trailing '/'
            // makes GetDirectoryName return the parent folder.
            while (!File.Exists(Path.Combine(root, "IonBall.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Group 1 is the type, group 2 an optional verbatim @ and group 3 the quoted name;
            // only calls written as Load<Type>("name") with no spaces match.
            Regex literal = new Regex("Load<(\\w+)>\\((@?)\"([^\"]+)\"\\)");
            foreach (string file in Directory.GetFiles(Path.Combine(root, "src"), "*.cs", SearchOption.AllDirectories))
            {
                foreach (Match match in literal.Matches(File.ReadAllText(file)))
                {
                    // A regular literal doubles its backslashes in source, so the source text A\\B
                    // becomes the name A\B, while a verbatim literal is taken as written.
                    string name = match.Groups[2].Value == "@" ? match.Groups[3].Value : match.Groups[3].Value.Replace("\\\\", "\\");
                    yield return Tuple.Create(match.Groups[1].Value, name);
                }
            }
            // Each value's name goes under a fixed folder, so a value X gives Fonts/X.
            foreach (string font in FunctionHelper.GetNames(typeof(SceneFont)))
            {
                yield return Tuple.Create("SpriteFont", "Fonts/" + font);
            }
            foreach (string sound in FunctionHelper.GetNames(typeof(SoundEffectType)).Where(n => n != "None"))
            {
                yield return Tuple.Create("SoundEffect", "Audio/" + sound);
            }
            foreach (string upgrade in FunctionHelper.GetNames(typeof(UpgradeType)))
            {
                yield return Tuple.Create("Texture2D", "Shop\\Product Icons\\" + upgrade);
            }
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            foreach (XElement texture in XDocument.Load(Path.Combine(data, "ObjectTexture_Info.xml")).Descendants())
            {
                // Only texture and compositetexture elements count; folder and key are joined with
                // the platform separator, and an alt attribute adds a second texture in the same
                // folder.
                if (texture.Name == "texture" || texture.Name == "compositetexture")
                {
                    yield return Tuple.Create("Texture2D", Path.Combine((string)texture.Attribute("folder"), (string)texture.Attribute("key")));
                    if (texture.Attribute("alt") != null)
                    {
                        yield return Tuple.Create("Texture2D", Path.Combine((string)texture.Attribute("folder"), (string)texture.Attribute("alt")));
                    }
                }
            }
            foreach (XElement texture in XDocument.Load(Path.Combine(data, "UICompositeTexture_Info.xml")).Descendants("texture"))
            {
                yield return Tuple.Create("Texture2D", (string)texture.Attribute("name"));
            }
        }

        [Fact]
        public void EveryAssetTheGameNamesLoads()
        {
            // A content manager of its own, so what it loads stays apart from the game's and is
            // freed by Unload below.
            ContentManager content = new ContentManager(GameHost.Game.Services, "Content");
            List<string> missing = new List<string>();
            // Tuples compare by value, so a pair found twice loads once.
            List<Tuple<string, string>> assets = GameAssets().Distinct().ToList();
            foreach (Tuple<string, string> asset in assets)
            {
                try
                {
                    switch (asset.Item1)
                    {
                        case "Texture2D": content.Load<Texture2D>(asset.Item2); break;
                        case "SpriteFont": content.Load<SpriteFont>(asset.Item2); break;
                        case "SoundEffect": content.Load<SoundEffect>(asset.Item2); break;
                        case "Song": content.Load<Song>(asset.Item2); break;
                        case "Effect": content.Load<Effect>(asset.Item2); break;
                        // A type with no case is listed with its type name, so a Load of a new
                        // type fails the test until a case is added here.
                        default: missing.Add(asset.Item1 + " " + asset.Item2); break;
                    }
                }
                catch (ContentLoadException)
                {
                    missing.Add(asset.Item2);
                }
            }
            content.Unload();

            // Without this, scans that found nothing would leave missing empty and the test
            // passing.
            Assert.True(assets.Count > 100);
            Assert.Empty(missing);
        }
    }
}
