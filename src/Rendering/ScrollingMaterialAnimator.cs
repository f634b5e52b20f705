/*
 * Steps a renderer's _BaseMap texture offset through imageCount evenly spaced positions at
 * frameRate steps per second, flipbook style. Start gives the renderer its own copy of the
 * material, and Update advances the frame index and writes the offset.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	[RequireComponent(typeof(Renderer))]
	public class ScrollingMaterialAnimator : MonoBehaviour
	{
		private static readonly int BaseMapID = Shader.PropertyToID("_BaseMap");

		[Range(0.5f, 30f)]
		public float frameRate = 8f;
		[Min(2f)]
		public int imageCount = 4;
		[MinValue(-1), MaxValue(1)]
		[Tooltip("Which directions the material should be shifted")]
		public Vector2Int shiftAmount = new Vector2Int(1, 0);
		[MinValue(-1), MaxValue(1)] 
		public Vector2 offset;
		private Material material;
		private int index;
		private float timer;

		private void Start()
		{
			if (TryGetComponent(out Renderer r))
			{
				material = new Material(r.material);
				r.material = material;
			}
		}

		private void Update()
		{
			float frameInterval = 1f / frameRate;
			timer += Time.deltaTime;
			// Several frames can be stepped in one Update, so playback keeps pace after a long
			// frame.
			while (timer >= frameInterval)
			{
				index = (index + 1) % imageCount;
				timer -= frameInterval;
			}
			// With imageCount 4 and index 3, indexF is 0.75, so a shiftAmount of (1,0) shifts the
			// texture by 0.75 plus offset.x.
			float indexF = (float)index / imageCount;
			material.SetTextureOffset(BaseMapID, new Vector2(indexF * shiftAmount.x + offset.x, indexF * shiftAmount.y + offset.y));
		}
	}
}
