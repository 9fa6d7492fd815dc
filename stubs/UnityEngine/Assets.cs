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
            if (type == null || type == typeof(GameObject) || type == typeof(Object))
            {
                GameObject g = Runtime.Prefab(path);
                if (g != null || type == typeof(GameObject)) return g;
            }
            if (loaded.TryGetValue((path, type), out Object o)) return o;
            string name = Path.GetFileName(path);
            if (type == null || type == typeof(TextAsset) || type == typeof(Object))
                foreach (string ext in new[] { "", ".txt", ".bytes", ".json", ".csv" })
                {
                    string file = Path.Combine(Engine.resourcesPath, path + ext);
                    if (File.Exists(file)) return loaded[(path, type)] = new TextAsset(File.ReadAllText(file)) { name = name };
                }
            if (type == typeof(TextAsset)) return null;
            Type t = type == null || type == typeof(Object) || type == typeof(Texture) ? typeof(Texture2D) : type;
            o = (Object)Activator.CreateInstance(t, true);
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
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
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
        public Material material
        {
            get => mat ?? (mat = new Material(Shader.Find("Standard")));
            set => mat = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() => Debug.Log("Sound: " + (clip == null ? "" : clip.name));
        public void PlayOneShot(AudioClip clip) => Debug.Log("Sound: " + (clip == null ? "" : clip.name));
    }

    public class Animator : Behaviour
    {
        public string state;
        public void Play(string stateName) => state = stateName;
    }
}
