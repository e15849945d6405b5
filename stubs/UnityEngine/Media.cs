// Stand-in for the Unity engine: textures, sprites, renderers, particles, audio, animator, canvas and camera.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Takes the width and height from a PNG's IHDR; false for anything that is not a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(sig) || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
                return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>Throws ArgumentException when the rect lies outside the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            if (rect.x < 0 || rect.y < 0 || rect.width < 0 || rect.height < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height
                    + ") from a " + texture.width + "x" + texture.height + " texture.");
            return new Sprite { texture = texture };
        }
    }

    public class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    /// <summary>Alive until its duration (scaled time) has run since it was enabled or played.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool loop;
        double since = double.NegativeInfinity;

        internal override void EngineEnable() { since = Engine.time; }
        internal override void EngineDisable() { since = double.NegativeInfinity; }

        public bool IsAlive(bool withChildren = true)
        {
            if (!destroyed && gameObject.activeInHierarchy && (loop || Engine.time - since < duration - 1e-6)) return true;
            if (!withChildren) return false;
            foreach (var ps in GetComponentsInChildren<ParticleSystem>())
                if (ps != this && ps.IsAlive(false)) return true;
            return false;
        }
    }

    public class AudioClip : Object
    {
        /// <summary>Seconds; 0 (blank placeholder) plays until stopped.</summary>
        public float length;
        public AudioClip(string name) { this.name = name; }
    }

    /// <summary>Keeps clip, play, pause and mute state; time is the unscaled frame time, as audio ignores timeScale.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute, loop;
        bool playing, paused;
        double startedAt, pausedAt;

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null) return false;
                if (!loop && clip.length > 0 && Engine.realTime - startedAt >= clip.length) playing = false;
                return playing;
            }
        }

        public void Play() { playing = true; paused = false; startedAt = Engine.realTime; }
        public void Pause() { if (playing && !paused) { paused = true; pausedAt = Engine.realTime; } }
        public void UnPause() { if (paused) { paused = false; startedAt += Engine.realTime - pausedAt; } }
    }

    public class Animator : Behaviour { }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first active, enabled Camera among the loaded objects.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                {
                    if (!go.activeInHierarchy) continue;
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
    }
}
