// Stand-in for Unity's cameras, renderers, textures, sound, colliders and Resources, written for this
// project from the calls that its scripts make; it is not Unity. Nothing is drawn and no sound is heard:
// cameras, materials and textures only keep their settings, AudioSource only its play state and volume.
// Resources.Load reads Resources/<path> beside the program: .csv/.xml/.txt as a TextAsset, .wav as an
// AudioClip (its length from the header), .prefab as a prefab: its first line names the root's
// components, each further line a child's name and components; a texture type goes into the material
// of the renderer named before it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Rect rect;
		public float orthographicSize = 400f;
		public bool isOrthoGraphic = true;
		public RenderTexture targetTexture;

		public float aspect
		{
			get { return targetTexture != null ? targetTexture.width / (float)targetTexture.height : Screen.width / (float)Screen.height; }
		}
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
	}

	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture
	{
		public readonly int width, height, depth;

		public RenderTexture(int nWidth, int nHeight, int nDepth) { width = nWidth; height = nHeight; depth = nDepth; }
	}

	public class MovieTexture : Texture
	{
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	/*! Plays for the clip's length, or until stopped when it loops */
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		private bool m_bPlaying;
		private float m_fStartTime;

		public bool isPlaying
		{
			get { return m_bPlaying && (loop || clip != null && Time.time - m_fStartTime < clip.length); }
		}

		public void Play()
		{
			m_bPlaying = true;
			m_fStartTime = Time.time;
		}

		public void Stop() { m_bPlaying = false; }
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}

	public class TextAsset : Object
	{
		public string text;

		public override string ToString() { return text; }
	}

	public class BoxCollider : Component
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;
	}

	public class WaitForFixedUpdate { }

	public static class Resources
	{
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static Object Load(string sPath)
		{
			Object loaded;
			if (!s_loaded.TryGetValue(sPath, out loaded))
			{
				loaded = Read(Path.Combine(AppContext.BaseDirectory, "Resources", sPath));
				s_loaded[sPath] = loaded;
			}
			return loaded;
		}

		private static Object Read(string sFile)
		{
			string sName = Path.GetFileName(sFile);
			foreach (string sExtension in new[] { ".csv", ".xml", ".txt" })
				if (File.Exists(sFile + sExtension))
					return new TextAsset { name = sName, text = File.ReadAllText(sFile + sExtension) };
			if (File.Exists(sFile + ".wav"))
			{
				byte[] wav = File.ReadAllBytes(sFile + ".wav");
				return new AudioClip { name = sName, length = BitConverter.ToInt32(wav, 40) / (float)BitConverter.ToInt32(wav, 28) };
			}
			if (File.Exists(sFile + ".prefab"))
			{
				string[] lines = File.ReadAllLines(sFile + ".prefab");
				return Engine.MakePrefab(() => BuildPrefab(sName, lines));
			}
			return null;
		}

		private static GameObject BuildPrefab(string sName, string[] lines)
		{
			GameObject root = new GameObject(sName);
			for (int i = 0; i < lines.Length; ++i)
			{
				List<string> words = new List<string>(lines[i].Split(' ', StringSplitOptions.RemoveEmptyEntries));
				GameObject go = root;
				if (i > 0 && words.Count > 0)
				{
					go = new GameObject(words[0]);
					go.transform.parent = root.transform;
					words.RemoveAt(0);
				}
				foreach (string sType in words)
				{
					Type type = FindType(sType);
					if (typeof(Texture).IsAssignableFrom(type))
						go.renderer.material.mainTexture = (Texture)Activator.CreateInstance(type);
					else
						go.AddComponent(type);
				}
			}
			return root;
		}

		private static Type FindType(string sName)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (!assembly.IsDynamic)
				foreach (Type type in assembly.GetExportedTypes())
					if (type.Name == sName && (typeof(Component).IsAssignableFrom(type) || typeof(Texture).IsAssignableFrom(type)))
						return type;
			throw new ArgumentException("Unknown prefab component " + sName);
		}
	}
}
