// Stand-in for the UI graphics (UnityEngine.UI): Graphic, Image, RawImage, masks; plain objects that keep what is set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Material m_Material;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;

		public virtual Color color
		{
			get => m_Color;
			set => m_Color = value;
		}

		public virtual bool raycastTarget
		{
			get => m_RaycastTarget;
			set => m_RaycastTarget = value;
		}

		private static Material s_DefaultGraphicMaterial;

		/// <summary>The material a graphic draws with when none is set.</summary>
		public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ??= new Material(Shader.Find("UI/Default"));

		public virtual Material material
		{
			get => m_Material != null ? m_Material : defaultGraphicMaterial;
			set => m_Material = value;
		}

		public virtual Material materialForRendering => material;

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();

		/// <summary>
		/// Empty here, while in Unity this marks the graphic's material as needing a rebuild on the
		/// next canvas update.
		/// </summary>
		public virtual void SetMaterialDirty()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		[SerializeField] private bool m_Maskable = true;

		public bool maskable
		{
			get => m_Maskable;
			set => m_Maskable = value;
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private float m_FillAmount = 1;
		[SerializeField] private float m_PixelsPerUnitMultiplier = 1;

		public Sprite sprite
		{
			get => m_Sprite;
			set => m_Sprite = value;
		}

		public float fillAmount
		{
			get => m_FillAmount;
			set => m_FillAmount = Mathf.Clamp01(value);
		}

		public float pixelsPerUnitMultiplier
		{
			get => m_PixelsPerUnitMultiplier;
			set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;

		public Texture texture
		{
			get => m_Texture;
			set => m_Texture = value;
		}
	}

	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform => transform as RectTransform;
	}
}
