/*
 * A serializable settings bundle with no behaviour of its own. It holds which material slot and
 * texture property to change, three reference transforms for the UV origin, limit and offset, and
 * a snap interval that defaults to zero.
 */
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	[System.Serializable]
	public class UVController
	{
		[Tooltip("The int index of the material to update at runtime.")]
		public int materialIndex;
		[Tooltip("The unmoving reference to 0,0 in the UVs.")]
		public Transform uv_base;
		[Tooltip("The unmoving reference to 1,0 in the UVs.")]
		public Transform uv_limit;
		[Tooltip("The transform to control UV transformations.")]
		public Transform uv_offset;
		[Tooltip("Shader texture property to modify. Property must have _ST values defined in shader.")]
		public string textureProperty = "_MainTex";
		[Tooltip("Interval for snapping. A value of 4 will snap to UVs 0, 0.25, 0.5, etc.")]
		public Vector2 gridSnapInterval = Vector2.zero;
	}
}
