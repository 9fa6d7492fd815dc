// Stands in for Unity's assets and Resources: prefabs from the host's builders, text files from the Resources
// folder, and blank placeholders for art and sound (textures, sprites, materials, fonts, clips) that keep their names.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, null);
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (type == null || type == typeof(GameObject))
            {
                GameObject g = Runtime.Prefab(path);
                if (g != null || type == typeof(GameObject)) return g;
            }
            if (loaded.TryGetValue((path, type), out Object o)) return o;
            string name = Path.GetFileName(path);
            string file = Path.Combine(Engine.resourcesPath, path);
            if (type == null && File.Exists(file)) return loaded[(path, type)] = new TextAsset(File.ReadAllText(file)) { name = name };
            // A path with neither a prefab builder nor a text file gives a blank object of the
            // asked type (a Texture2D if no type was asked), named after the file, where Unity
            // gives null.
            o = (Object)Activator.CreateInstance(type ?? typeof(Texture2D), true);
            o.name = name;
            return loaded[(path, type)] = o;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 64;
        public virtual int height { get; set; } = 64;
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// SetPixel and Apply store nothing, so pixels cannot be read back as they can in Unity.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { name = texture == null ? "" : texture.name };
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Font : Object { }

    public class AudioClip : Object { }

    public class Renderer : Component
    {
        Material mat;
        public Material material => mat ?? (mat = new Material(Shader.Find("Standard")));
    }

    public class MeshRenderer : Renderer { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Debug.Log("Sound: " + (clip == null ? "" : clip.name));
    }

    public class Animator : Behaviour
    {
        public void Play(string stateName) { }
    }
}
