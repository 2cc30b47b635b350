// Stand-in for Unity's assets and built-in components: Texture2D (real PNG encoding), RenderTexture, Sprite, AudioClip,
// AudioSource, LineRenderer, Camera, and the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Rows from the bottom up, as in Unity
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Coordinates outside the texture throw here, unlike Unity, which clamps or repeats them
        /// according to the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Does nothing in this stub, while Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // 8-bit RGBA PNG, top row first
        public byte[] EncodeToPNG()
        {
            MemoryStream image = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(image, CompressionLevel.Fastest, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    zlib.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color c = GetPixel(x, y);
                        foreach (float channel in new[] { c.r, c.g, c.b, c.a }) zlib.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(channel) * 255));
                    }
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            List<byte> header = new List<byte>(BigEndian(width));
            header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", image.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            List<byte> typeAndData = new List<byte>(System.Text.Encoding.ASCII.GetBytes(type));
            typeAndData.AddRange(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeAndData)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            stream.Write(BigEndian(data.Length));
            stream.Write(typeAndData.ToArray());
            stream.Write(BigEndian((int)~crc));
        }
    }

    public class RenderTexture : Object { }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public readonly List<AudioClip> Played = new List<AudioClip>();

        /// <summary>
        /// This stub only records the clip in Played and makes no sound, whereas Unity plays it.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Played.Add(clip);
    }

    public class LineRenderer : Component
    {
        readonly List<Vector3> positions = new List<Vector3>();

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count > value) positions.RemoveAt(positions.Count - 1);
                while (positions.Count < value) positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Camera : Component
    {
        /// <summary>
        /// This stub returns the first Camera found whatever its tag, while Unity returns the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class ExecuteAlways : Attribute { }

    public class ExecuteInEditMode : Attribute { }
}
