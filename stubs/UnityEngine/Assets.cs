// Stand-in of the Unity engine's asset types: Texture/Texture2D (LoadImage takes the size of PNG/JPEG data), Sprite,
// Material, Shader, AudioClip, and the lightmap tables. The art is missing: nothing is decoded, drawn or played.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int mWidth, mHeight;
        public int width { get { return mWidth; } }
        public int height { get { return mHeight; } }
    }

    public class Texture2D : Texture
    {
        // a blank placeholder texture (Resources.Load of a missing picture, WWW.texture)
        internal Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) { mWidth = width; mHeight = height; }

        // as Unity: true and the image's size for PNG or JPEG data, false otherwise
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ReadImageSize(data, out w, out h)) return false;
            mWidth = w; mHeight = h;
            return true;
        }

        // PNG: IHDR right after the signature; JPEG: the first SOFn segment
        static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0x01 || (m >= 0xD0 && m <= 0xD8)) { i += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        // a blank placeholder sprite (Resources.Load of a missing sprite)
        internal Sprite() { texture = new Texture2D(); textureRect = new Rect(0, 0, texture.width, texture.height); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.texture = texture; s.textureRect = rect;
            return s;
        }
    }

    public class Shader : Object
    {
        internal Shader() { }
        public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public int renderQueue = 2000;

        // a blank placeholder material (Resources.Load of a missing material)
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; mainTexture = source.mainTexture; renderQueue = source.renderQueue; name = source.name; }
    }

    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }
}
