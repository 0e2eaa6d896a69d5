// Stand-in for the Unity engine (not Unity itself): renderers, materials, shaders, meshes, text
// meshes, fonts and textures. Nothing is drawn; they keep the state the game sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] Material shared;
		[System.NonSerialized] Material instance;
		public bool enabled = true;

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; instance = null; }
		}

		/// <summary>The renderer's own copy, made on first use, as in Unity.</summary>
		public Material material
		{
			get
			{
				if (instance == null || instance != shared)
				{
					instance = shared != null ? new Material(shared) : new Material((Shader)null);
					shared = instance;
				}
				return instance;
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Shader : Object
	{
		public static Shader Find(string shaderName)
		{
			// Any name gives a new Shader here, unlike Unity, where Shader.Find returns null when
			// no shader of that name exists.
			return new Shader { name = shaderName };
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();

		public Color color = Color.white;
		public Texture mainTexture;
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			floats = new Dictionary<string, float>(source.floats);
			name = source.name;
		}

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void RecalculateNormals()
		{
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class TextMesh : Component
	{
		public string text;
		public Font font;
	}

	public class Font : Object
	{
		public Material material;
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		internal byte[] png = new byte[0];

		public byte[] EncodeToPNG()
		{
			return png;
		}
	}
}
