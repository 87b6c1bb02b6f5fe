// Stand-in for Unity's art, sound and physics components (UnityEngine): they hold the state the game sets; nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
        }

        // The size of a PNG from its header; anything else gives Unity's 8x8 "missing" size.
        internal static Texture2D FromBytes(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
                return new Texture2D(BigEndian(data, 16), BigEndian(data, 20));
            return new Texture2D(8, 8);
        }

        static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = pivot;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = { new Material() };
        /// <summary>
        /// The getter hands back the renderer's first Material itself, so a change made through it
        /// reaches every renderer holding that same Material; Unity's getter first gives the
        /// renderer its own copy.
        /// </summary>
        public Material material { get { return materials[0]; } set { materials[0] = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float level = 1f;

        // As Unity: kept between 0 and 1.
        public float volume
        {
            get { return level; }
            set { level = Mathf.Clamp01(value); }
        }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, even with no clip set; in Unity it turns false when the
        /// clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class ParticleSystem : Component
    {
        public int maxParticles = 1000;
        public float emissionRate = 10f;
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public bool isRecording { get; private set; }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public void StopRecording() { isRecording = false; }
    }

    // Legacy animation: a clip "plays" for a short time.
    public class Animation : Behaviour
    {
        public string lastPlayed;
        float endsAt = -1f;

        public bool isPlaying { get { return Time.time < endsAt; } }

        public bool Play(string clipName)
        {
            lastPlayed = clipName;
            endsAt = Time.time + 0.3f;
            // This stub always returns true, whereas Unity returns false when the object has no
            // clip of that name.
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
    }
}
