// Stand-in for Unity 4's engine (UnityEngine): the assets, as blank placeholders that carry a name and the few
// settings the scripts read (Texture, AudioClip, AnimationClip, Material, Shader, Mesh).
namespace UnityEngine
{
    public class Texture : Object
    {
        public Texture()
        {
        }

        public Texture(string name)
        {
            this.name = name;
        }

        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>A clip of that name; the host sets its length in seconds (the scripts time sequences by it).</summary>
        public AnimationClip(string name, float length = 0)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; set; }
    }

    public class Shader : Object
    {
        public Shader(string name)
        {
            this.name = name;
        }

        public static void WarmupAllShaders()
        {
        }
    }

    public class Material : Object
    {
        /// <summary>A blank material with a "Diffuse" shader.</summary>
        public Material()
            : this(new Shader("Diffuse"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "Default-Material";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        /// <summary>From a shader's source text, as Unity 4 allows; the shader is named as the text names it.</summary>
        public Material(string contents)
        {
            string shaderName = "";
            int start = contents.IndexOf('"');
            int end = start < 0 ? -1 : contents.IndexOf('"', start + 1);
            if (end > start)
            {
                shaderName = contents.Substring(start + 1, end - start - 1);
            }
            shader = new Shader(shaderName);
            name = shaderName;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int vertexCount => vertices.Length;
    }
}
