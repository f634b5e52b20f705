// Stand-in for Unity's renderers (UnityEngine): components that keep their materials, sprites and values; bounds by real math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private Material[] m_Materials = Array.Empty<Material>();
		[NonSerialized] private bool instanced;
		[NonSerialized] private readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

		public bool enabled = true;
		public uint renderingLayerMask = 1;

		// Every enabled renderer on an active object counts as seen by the camera.
		private static readonly List<Renderer> s_All = new List<Renderer>();
		[NonSerialized] private bool visible;

		public Renderer()
		{
			s_All.Add(this);
		}

		// Sends OnBecameVisible/OnBecameInvisible to the object's scripts when that changes; run by the host after LateUpdate.
		internal static void HostUpdateVisibility()
		{
			s_All.RemoveAll(renderer => renderer.m_Destroyed);
			foreach (Renderer renderer in s_All.ToArray())
			{
				bool now = renderer.enabled && renderer.gameObject != null && renderer.gameObject.activeInHierarchy;
				if (now != renderer.visible)
				{
					renderer.visible = now;
					EngineHost.SendMessageTo(renderer.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible", null);
				}
			}
		}

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])m_Materials.Clone();
			set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
		}

		// Reading gives this renderer its own copy on first use, as Unity does.
		public Material material
		{
			get
			{
				if (!instanced)
				{
					Material source = sharedMaterial;
					sharedMaterial = source != null ? new Material(source) { name = source.name + " (Instance)" } : new Material(Shader.Find("Standard"));
					instanced = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				instanced = true;
			}
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

		// One block for the whole renderer (index -1) or one per material index.
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
		{
			MaterialPropertyBlock copy = new MaterialPropertyBlock();
			if (properties != null)
			{
				foreach (KeyValuePair<int, object> pair in properties.values)
				{
					copy.values[pair.Key] = pair.Value;
				}
			}
			blocks[materialIndex] = copy;
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);

		public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
		{
			dest.Clear();
			if (blocks.TryGetValue(materialIndex, out MaterialPropertyBlock block))
			{
				foreach (KeyValuePair<int, object> pair in block.values)
				{
					dest.values[pair.Key] = pair.Value;
				}
			}
		}

		protected virtual Bounds GetLocalBounds()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
		}

		public Bounds localBounds
		{
			get => GetLocalBounds();
			set => SetLocalBounds(value);
		}

		/// <summary>
		/// Setting localBounds on any renderer other than a SkinnedMeshRenderer does nothing in
		/// this stub. Unity keeps the given box as an override of the renderer's bounds.
		/// </summary>
		protected virtual void SetLocalBounds(Bounds value)
		{
		}

		// The world axis-aligned box around the local box's eight corners.
		public Bounds bounds
		{
			get
			{
				Bounds local = GetLocalBounds();
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			get => sharedMesh;
			set => sharedMesh = value;
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		private readonly Dictionary<int, float> weights = new Dictionary<int, float>();
		private Bounds? custom;

		public Mesh sharedMesh;

		public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
		public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out float v) ? v : 0f;

		protected override Bounds GetLocalBounds() => custom ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one));
		protected override void SetLocalBounds(Bounds value) => custom = value;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;

		protected override Bounds GetLocalBounds() => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
	}
}
