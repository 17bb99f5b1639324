using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

/// <summary>
/// Writes the game's content as .xnb files in the formats MonoGame DesktopGL 3.8.3
/// reads, from the lines of Assets.txt (see there), the two texture data files in
/// src/Data/ and the fonts MGCB built. Run by Content.targets during the build.
/// </summary>
public class IonBallContentWriter : Task
{
    /// <summary>Assets.txt; the files it names are relative to its folder.</summary>
    [Required]
    public string ListFile { get; set; }

    /// <summary>The game's src/ folder (enums, Data/*.xml).</summary>
    [Required]
    public string SourceDir { get; set; }

    /// <summary>The folder MGCB built Fonts/*.xnb into.</summary>
    [Required]
    public string FontDir { get; set; }

    /// <summary>The folder to write the content into; files not written this time are deleted.</summary>
    [Required]
    public string OutputDir { get; set; }

    private const string ReaderPrefix = "Microsoft.Xna.Framework.Content.";

    private string m_ContentDir;
    private HashSet<string> m_Written = new HashSet<string>(StringComparer.Ordinal);

    // Texture name -> width, height, colour (0xRRGGBB), in the order first named.
    private Dictionary<string, int[]> m_Textures = new Dictionary<string, int[]>(StringComparer.Ordinal);
    private List<string> m_TextureOrder = new List<string>();

    public override bool Execute()
    {
        m_ContentDir = Path.GetDirectoryName(Path.GetFullPath(ListFile));
        var fonts = new Dictionary<string, string[]>(StringComparer.Ordinal);

        foreach (string rawLine in File.ReadAllLines(ListFile))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line[0] == '#')
            {
                continue;
            }

            string kind = line.Split(' ')[0];
            switch (kind)
            {
                case "texture":
                    {
                        string[] f = Fields(line, 5);
                        NeedTexture(f[4], Int(f[1]), Int(f[2]), int.Parse(f[3], NumberStyles.HexNumber));
                        break;
                    }
                case "sound":
                    WriteSound(Fields(line, 2)[1]);
                    break;
                case "sounds":
                    {
                        string[] f = Fields(line, 4);
                        foreach (string member in EnumMembers(f[1]))
                        {
                            if (member != f[2])
                            {
                                WriteSound(f[3] + member);
                            }
                        }
                        break;
                    }
                case "song":
                    {
                        string[] f = Fields(line, 4);
                        WriteSong(f[3], f[1], Int(f[2]));
                        break;
                    }
                case "effect":
                    {
                        string[] f = Fields(line, 3);
                        WriteEffect(f[2], File.ReadAllText(Path.Combine(m_ContentDir, f[1])));
                        break;
                    }
                case "font":
                    {
                        string[] f = Fields(line, 4);
                        fonts[f[3]] = f;
                        break;
                    }
                default:
                    throw new InvalidDataException(ListFile + ": unknown line: " + line);
            }
        }

        ReadObjectTextures(Path.Combine(SourceDir, "Data", "ObjectTexture_Info.xml"));
        ReadUICompositeTextures(Path.Combine(SourceDir, "Data", "UICompositeTexture_Info.xml"));
        foreach (string name in m_TextureOrder)
        {
            int[] t = m_Textures[name];
            WriteTexture(name, t[0], t[1], t[2]);
        }

        string fontRoot = Path.GetFullPath(FontDir);
        foreach (string file in Directory.GetFiles(fontRoot, "*.xnb", SearchOption.AllDirectories))
        {
            string name = file.Substring(fontRoot.Length).TrimStart('/', '\\').Replace('\\', '/');
            name = name.Substring(0, name.Length - 4);
            string[] f;
            byte[] xnb = File.ReadAllBytes(file);
            if (fonts.TryGetValue(name, out f))
            {
                PatchFont(xnb, Int(f[1]), int.Parse(f[2], NumberStyles.HexNumber));
                fonts.Remove(name);
            }
            Write(name + ".xnb", xnb);
        }
        foreach (string name in fonts.Keys)
        {
            throw new FileNotFoundException("MGCB built no font " + name + " (Fonts/*.spritefont)");
        }

        // Remove what earlier builds wrote and this one did not.
        string outRoot = Path.GetFullPath(OutputDir);
        foreach (string file in Directory.GetFiles(outRoot, "*", SearchOption.AllDirectories))
        {
            if (!m_Written.Contains(Path.GetFullPath(file)))
            {
                File.Delete(file);
            }
        }

        Log.LogMessage(MessageImportance.Normal, "IonBall content: {0} files in {1}", m_Written.Count, outRoot);
        return !Log.HasLoggedErrors;
    }

    #region Lists and data files

    private static string[] Fields(string line, int count)
    {
        string[] f = line.Split(new char[] { ' ' }, count, StringSplitOptions.RemoveEmptyEntries);
        if (f.Length != count)
        {
            throw new InvalidDataException("Assets.txt: expected " + count + " fields: " + line);
        }
        f[count - 1] = f[count - 1].Trim();
        return f;
    }

    private static int Int(string s)
    {
        return int.Parse(s.Trim(), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The members of the enum of that name declared in a .cs file under SourceDir.
    /// </summary>
    private List<string> EnumMembers(string enumName)
    {
        var pattern = new Regex(@"\benum\s+" + enumName + @"\s*\{([^}]*)\}");
        foreach (string file in Directory.GetFiles(SourceDir, "*.cs", SearchOption.AllDirectories))
        {
            Match m = pattern.Match(File.ReadAllText(file));
            if (!m.Success)
            {
                continue;
            }
            string body = Regex.Replace(m.Groups[1].Value, @"//[^\n]*|/\*.*?\*/|\[[^\]]*\]", "", RegexOptions.Singleline);
            var members = new List<string>();
            foreach (string part in body.Split(','))
            {
                string member = part.Split('=')[0].Trim();
                if (member.Length > 0)
                {
                    members.Add(member);
                }
            }
            return members;
        }
        throw new InvalidDataException("No enum " + enumName + " under " + SourceDir);
    }

    /// <summary>
    /// Adds a texture, or enlarges it to cover width x height. A colour below zero
    /// keeps the one it has (or picks one from the name).
    /// </summary>
    private void NeedTexture(string name, int width, int height, int colour)
    {
        name = name.Replace('\\', '/');
        int[] t;
        if (!m_Textures.TryGetValue(name, out t))
        {
            t = new int[] { 1, 1, colour >= 0 ? colour : ColourOf(name) };
            m_Textures.Add(name, t);
            m_TextureOrder.Add(name);
        }
        else if (colour >= 0)
        {
            t[2] = colour;
        }
        t[0] = Math.Max(t[0], width);
        t[1] = Math.Max(t[1], height);
    }

    /// <summary>
    /// A colour of medium brightness that differs from name to name.
    /// </summary>
    private static int ColourOf(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name)
        {
            hash = (hash ^ c) * 16777619;
        }
        int r = 64 + (int)(hash & 0x7F), g = 64 + (int)((hash >> 8) & 0x7F), b = 64 + (int)((hash >> 16) & 0x7F);
        return (r << 16) | (g << 8) | b;
    }

    private static int[] Numbers(string csv)
    {
        string[] parts = csv.Split(',');
        int[] n = new int[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            n[i] = Int(parts[i]);
        }
        return n;
    }

    /// <summary>
    /// Textures GameScene.GenerateTextureInfos loads: animation strips of cellwidth x
    /// cellheight cells, frames of them in rows of columns; composite textures
    /// (and their alt) cut by the drawregion of their parts.
    /// </summary>
    private void ReadObjectTextures(string file)
    {
        if (!File.Exists(file))
        {
            return;
        }
        using (XmlReader reader = XmlReader.Create(file))
        {
            string composite = null, alt = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string element = reader.Name.ToLowerInvariant();
                if (element == "texture")
                {
                    int cellWidth = Int(reader.GetAttribute("cellwidth"));
                    int cellHeight = Int(reader.GetAttribute("cellheight"));
                    int frames = reader.GetAttribute("frames") != null ? Int(reader.GetAttribute("frames")) : 1;
                    int columns = reader.GetAttribute("columns") != null ? Int(reader.GetAttribute("columns")) : 1;
                    int width = cellWidth * columns, height = cellHeight * ((frames + columns - 1) / columns);
                    if (reader.GetAttribute("bounds") != null)
                    {
                        int[] b = Numbers(reader.GetAttribute("bounds"));
                        width = Math.Max(width, b[0] + b[2]);
                        height = Math.Max(height, b[1] + b[3]);
                    }
                    NeedTexture(reader.GetAttribute("folder") + "/" + reader.GetAttribute("key"), width, height, -1);
                    composite = null;
                }
                else if (element == "compositetexture")
                {
                    composite = reader.GetAttribute("folder") + "/" + reader.GetAttribute("key");
                    alt = reader.GetAttribute("alt") != null ? reader.GetAttribute("folder") + "/" + reader.GetAttribute("alt") : null;
                    NeedTexture(composite, 16, 16, -1);
                    if (alt != null)
                    {
                        NeedTexture(alt, 16, 16, -1);
                    }
                }
                else if (element == "part" && composite != null && reader.GetAttribute("drawregion") != null)
                {
                    int[] r = Numbers(reader.GetAttribute("drawregion"));
                    NeedTexture(composite, r[0] + r[2], r[1] + r[3], -1);
                    if (alt != null)
                    {
                        NeedTexture(alt, r[0] + r[2], r[1] + r[3], -1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Textures CompositeTextureRenderer loads, cut by the bounds of their parts
    /// (room is left for frames laid side by side).
    /// </summary>
    private void ReadUICompositeTextures(string file)
    {
        if (!File.Exists(file))
        {
            return;
        }
        using (XmlReader reader = XmlReader.Create(file))
        {
            string texture = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                string element = reader.Name.ToLowerInvariant();
                if (element == "texture")
                {
                    texture = reader.GetAttribute("name");
                    NeedTexture(texture, 16, 16, -1);
                }
                else if (element == "part" && texture != null && reader.GetAttribute("bounds") != null)
                {
                    int[] b = Numbers(reader.GetAttribute("bounds"));
                    int frames = reader.GetAttribute("frames") != null ? Int(reader.GetAttribute("frames")) : 1;
                    NeedTexture(texture, b[0] + b[2] * Math.Max(1, frames), b[1] + b[3], -1);
                }
            }
        }
    }

    #endregion

    #region XNB writing

    /// <summary>
    /// Starts an uncompressed DesktopGL .xnb: header, type readers, no shared resources,
    /// then the root object read by the first reader. The size is filled in by Finish.
    /// </summary>
    private static BinaryWriter Begin(MemoryStream stream, params string[] readers)
    {
        var w = new BinaryWriter(stream, new UTF8Encoding(false));
        w.Write(Encoding.ASCII.GetBytes("XNBd"));
        w.Write((byte)5);
        w.Write((byte)0);
        w.Write(0);
        Write7Bit(w, readers.Length);
        foreach (string reader in readers)
        {
            w.Write(ReaderPrefix + reader);
            w.Write(0);
        }
        Write7Bit(w, 0);
        Write7Bit(w, 1);
        return w;
    }

    private static byte[] Finish(BinaryWriter w, MemoryStream stream)
    {
        w.Flush();
        byte[] bytes = stream.ToArray();
        BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 6);
        return bytes;
    }

    private static void Write7Bit(BinaryWriter w, int value)
    {
        while (value >= 0x80)
        {
            w.Write((byte)(value | 0x80));
            value >>= 7;
        }
        w.Write((byte)value);
    }

    /// <summary>
    /// Writes the file under OutputDir unless it already holds these bytes, so that
    /// unchanged content keeps its time stamp and is not copied again.
    /// </summary>
    private void Write(string relativePath, byte[] bytes)
    {
        string path = Path.GetFullPath(Path.Combine(OutputDir, relativePath));
        m_Written.Add(path);
        if (File.Exists(path) && new FileInfo(path).Length == bytes.Length)
        {
            byte[] old = File.ReadAllBytes(path);
            bool same = true;
            for (int i = 0; i < old.Length && same; i++)
            {
                same = old[i] == bytes[i];
            }
            if (same)
            {
                return;
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// Texture2DReader: SurfaceFormat.Color, one level of opaque RGBA pixels.
    /// </summary>
    private void WriteTexture(string name, int width, int height, int colour)
    {
        var stream = new MemoryStream();
        BinaryWriter w = Begin(stream, "Texture2DReader");
        w.Write(0);
        w.Write(width);
        w.Write(height);
        w.Write(1);
        w.Write(width * height * 4);
        w.Flush();
        byte[] row = new byte[width * 4];
        for (int x = 0; x < width; x++)
        {
            row[x * 4] = (byte)(colour >> 16);
            row[x * 4 + 1] = (byte)(colour >> 8);
            row[x * 4 + 2] = (byte)colour;
            row[x * 4 + 3] = 255;
        }
        for (int y = 0; y < height; y++)
        {
            stream.Write(row, 0, row.Length);
        }
        Write(name + ".xnb", Finish(w, stream));
    }

    /// <summary>
    /// SoundEffectReader: a WAVEFORMATEX for 16-bit mono PCM at 22050 Hz and 0.1 s of silence.
    /// </summary>
    private void WriteSound(string name)
    {
        const int rate = 22050, samples = rate / 10;
        var stream = new MemoryStream();
        BinaryWriter w = Begin(stream, "SoundEffectReader");
        w.Write(18);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        w.Write(rate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write((short)0);
        w.Write(samples * 2);
        w.Write(new byte[samples * 2]);
        w.Write(0);
        w.Write(samples);
        w.Write(1000 * samples / rate);
        Write(name + ".xnb", Finish(w, stream));
    }

    /// <summary>
    /// SongReader: the Ogg Vorbis file (copied beside the song) and its duration.
    /// </summary>
    private void WriteSong(string name, string oggFile, int durationMs)
    {
        string ogg = Path.GetFileName(oggFile);
        string folder = Path.GetDirectoryName(name);
        Write(Path.Combine(folder, ogg), File.ReadAllBytes(Path.Combine(m_ContentDir, oggFile)));

        var stream = new MemoryStream();
        BinaryWriter w = Begin(stream, "SongReader", "Int32Reader");
        w.Write(ogg);
        Write7Bit(w, 2);
        w.Write(durationMs);
        Write(name + ".xnb", Finish(w, stream));
    }

    /// <summary>
    /// EffectReader: an MGFX version 10 OpenGL effect with one technique of one pass whose
    /// pixel shader is the GLSL text (the vertex shader SpriteBatch binds stays). The GLSL
    /// declares in comments its parameters, "//@param name float|float2|float3|float4 [elements]",
    /// each element one row of uniform vec4 ps_uniforms_vec4[] in that order, and
    /// "//@sampler name", a sampler2D on texture slot 0 (the texture SpriteBatch draws).
    /// </summary>
    private void WriteEffect(string name, string glsl)
    {
        var parameters = new List<string[]>();
        var samplers = new List<string>();
        int rows = 0;
        foreach (Match m in Regex.Matches(glsl, @"^//@(param|sampler)\s+(.*)$", RegexOptions.Multiline))
        {
            string[] f = m.Groups[2].Value.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (m.Groups[1].Value == "sampler")
            {
                samplers.Add(f[0]);
            }
            else
            {
                parameters.Add(f);
                rows += f.Length > 2 ? Int(f[2]) : 1;
            }
        }

        var body = new MemoryStream();
        var w = new BinaryWriter(body, new UTF8Encoding(false));

        // Constant buffer: every parameter at its row.
        w.Write(parameters.Count > 0 ? 1 : 0);
        if (parameters.Count > 0)
        {
            w.Write("ps_uniforms_vec4");
            w.Write((short)(rows * 16));
            w.Write(parameters.Count);
            int row = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                w.Write(i);
                w.Write((ushort)(row * 16));
                row += parameters[i].Length > 2 ? Int(parameters[i][2]) : 1;
            }
        }

        // The pixel shader; the texture parameters follow the constant ones.
        w.Write(1);
        w.Write(false);
        byte[] code = Encoding.UTF8.GetBytes(glsl);
        w.Write(code.Length);
        w.Write(code);
        w.Write((byte)samplers.Count);
        for (int i = 0; i < samplers.Count; i++)
        {
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(false);
            w.Write(samplers[i]);
            w.Write((byte)(parameters.Count + i));
        }
        if (parameters.Count > 0)
        {
            w.Write((byte)1);
            w.Write((byte)0);
        }
        else
        {
            w.Write((byte)0);
        }
        w.Write((byte)0);

        // Parameters.
        w.Write(parameters.Count + samplers.Count);
        foreach (string[] p in parameters)
        {
            int columns = p[1] == "float" ? 1 : Int(p[1].Substring(5));
            int elements = p.Length > 2 ? Int(p[2]) : 0;
            WriteParameter(w, p[0], columns, elements);
        }
        foreach (string sampler in samplers)
        {
            w.Write((byte)3);
            w.Write((byte)7);
            w.Write(sampler);
            w.Write("");
            w.Write(0);
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write(0);
            w.Write(0);
        }

        // One technique, one pass: no vertex shader, pixel shader 0, no states.
        w.Write(1);
        w.Write("Technique1");
        w.Write(0);
        w.Write(1);
        w.Write("Pass1");
        w.Write(0);
        w.Write(-1);
        w.Write(0);
        w.Write(false);
        w.Write(false);
        w.Write(false);
        w.Write(Encoding.ASCII.GetBytes("MGFX"));
        w.Flush();

        byte[] bodyBytes = body.ToArray();
        int key = 17;
        foreach (byte b in bodyBytes)
        {
            key = unchecked(key * 31 + b);
        }

        var stream = new MemoryStream();
        BinaryWriter x = Begin(stream, "EffectReader, MonoGame.Framework");
        x.Write(10 + bodyBytes.Length);
        x.Write(Encoding.ASCII.GetBytes("MGFX"));
        x.Write((byte)10);
        x.Write((byte)0);
        x.Write(key);
        x.Write(bodyBytes);
        Write(name + ".xnb", Finish(x, stream));
    }

    /// <summary>
    /// A float scalar or vector parameter (class 0 or 1, type Single), or an array of
    /// them: the parent carries the element's shape and the unnamed elements.
    /// </summary>
    private static void WriteParameter(BinaryWriter w, string name, int columns, int elements)
    {
        w.Write((byte)(columns == 1 ? 0 : 1));
        w.Write((byte)3);
        w.Write(name);
        w.Write("");
        w.Write(0);
        w.Write((byte)1);
        w.Write((byte)columns);
        w.Write(elements);
        for (int i = 0; i < elements; i++)
        {
            WriteParameter(w, "", columns, 0);
        }
        w.Write(0);
        if (elements == 0)
        {
            for (int i = 0; i < columns; i++)
            {
                w.Write(0f);
            }
        }
    }

    /// <summary>
    /// Adds pad pixels to the right side bearing of every glyph of an MGCB-built
    /// SpriteFont and tints its SurfaceFormat.Color texture (not premultiplied) by colour.
    /// </summary>
    private static void PatchFont(byte[] xnb, int pad, int colour)
    {
        var r = new BinaryReader(new MemoryStream(xnb));
        r.BaseStream.Position = 10;
        int readers = Read7Bit(r);
        for (int i = 0; i < readers; i++)
        {
            r.ReadString();
            r.ReadInt32();
        }
        Read7Bit(r);
        Read7Bit(r);

        // Texture.
        Read7Bit(r);
        int format = r.ReadInt32();
        r.ReadInt32();
        r.ReadInt32();
        int levels = r.ReadInt32();
        for (int i = 0; i < levels; i++)
        {
            int size = r.ReadInt32();
            int start = (int)r.BaseStream.Position;
            if (format != 0 && colour != 0xFFFFFF)
            {
                throw new InvalidDataException("A tinted font needs TextureFormat Color");
            }
            for (int p = start; format == 0 && p < start + size; p += 4)
            {
                xnb[p] = (byte)(xnb[p] * ((colour >> 16) & 0xFF) / 255);
                xnb[p + 1] = (byte)(xnb[p + 1] * ((colour >> 8) & 0xFF) / 255);
                xnb[p + 2] = (byte)(xnb[p + 2] * (colour & 0xFF) / 255);
            }
            r.BaseStream.Position = start + size;
        }

        // Glyph and cropping rectangles, characters, line spacing, spacing.
        for (int list = 0; list < 2; list++)
        {
            Read7Bit(r);
            int count = r.ReadInt32();
            r.BaseStream.Position += count * 16;
        }
        Read7Bit(r);
        int chars = r.ReadInt32();
        for (int i = 0; i < chars; i++)
        {
            r.ReadChar();
        }
        r.ReadInt32();
        r.ReadSingle();

        // Kerning: left side bearing, width, right side bearing.
        Read7Bit(r);
        int glyphs = r.ReadInt32();
        int kerning = (int)r.BaseStream.Position;
        for (int i = 0; i < glyphs; i++)
        {
            int at = kerning + i * 12 + 8;
            BitConverter.GetBytes(BitConverter.ToSingle(xnb, at) + pad).CopyTo(xnb, at);
        }
    }

    private static int Read7Bit(BinaryReader r)
    {
        int value = 0, shift = 0;
        byte b;
        do
        {
            b = r.ReadByte();
            value |= (b & 0x7F) << shift;
            shift += 7;
        }
        while ((b & 0x80) != 0);
        return value;
    }

    #endregion
}
