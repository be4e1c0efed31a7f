// Stand-in for the Unity engine (not Unity itself): renderers, materials, the camera and Resources; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        // one object for a name
        public static Shader Find(string name)
        {
            if (!shaders.ContainsKey(name))
            {
                shaders[name] = new Shader { name = name };
            }
            return shaders[name];
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        // the live camera tagged MainCamera
        public static Camera main
        {
            get { return Array.Find(FindObjectsOfType<Camera>(), c => c.tag == "MainCamera"); }
        }

        // through a perspective view; the point in screen coordinates, origin bottom left
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 view = new Vector3(
                (2f * position.x / Screen.width - 1f) * tan * Screen.width / Screen.height,
                (2f * position.y / Screen.height - 1f) * tan,
                1f);
            return new Ray(transform.position, transform.rotation * view);
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
    }

    public class TextAsset : Object
    {
        public byte[] bytes;
    }

    public static class Resources
    {
        // from the Resources folder beside the running program: a PNG gives a Texture2D, a .bytes file a TextAsset
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".png"))
            {
                byte[] png = File.ReadAllBytes(file + ".png");
                return new Texture2D { name = path, width = BigEndian(png, 16), height = BigEndian(png, 20) };
            }
            if (File.Exists(file + ".bytes"))
            {
                return new TextAsset { name = path, bytes = File.ReadAllBytes(file + ".bytes") };
            }
            return null;
        }

        private static int BigEndian(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
    }
}
