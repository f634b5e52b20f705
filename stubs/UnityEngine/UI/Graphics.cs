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

		public virtual Texture mainTexture => null;

		public RectTransform rectTransform => transform as RectTransform;

		public Canvas canvas => GetComponentInParent<Canvas>();

		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

		public virtual void SetAllDirty()
		{
		}

		public virtual void SetLayoutDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetMaterialDirty()
		{
		}

		public virtual void SetNativeSize()
		{
		}

		/// <summary>No frames to fade over: the alpha is set at once.</summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer?.SetAlpha(alpha);
		}

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			canvasRenderer?.SetColor(targetColor);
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
		public enum Type
		{
			Simple,
			Sliced,
			Tiled,
			Filled
		}

		public enum FillMethod
		{
			Horizontal,
			Vertical,
			Radial90,
			Radial180,
			Radial360
		}

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type;
		[SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
		[SerializeField] private int m_FillOrigin;
		[SerializeField] private bool m_FillClockwise = true;
		[SerializeField] private float m_FillAmount = 1;
		[SerializeField] private bool m_PreserveAspect;
		[SerializeField] private float m_PixelsPerUnitMultiplier = 1;
		[System.NonSerialized] private Sprite m_OverrideSprite;

		public Sprite sprite
		{
			get => m_Sprite;
			set => m_Sprite = value;
		}

		public Sprite overrideSprite
		{
			get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
			set => m_OverrideSprite = value;
		}

		public Type type
		{
			get => m_Type;
			set => m_Type = value;
		}

		public FillMethod fillMethod
		{
			get => m_FillMethod;
			set => m_FillMethod = value;
		}

		public int fillOrigin
		{
			get => m_FillOrigin;
			set => m_FillOrigin = value;
		}

		public bool fillClockwise
		{
			get => m_FillClockwise;
			set => m_FillClockwise = value;
		}

		public float fillAmount
		{
			get => m_FillAmount;
			set => m_FillAmount = Mathf.Clamp01(value);
		}

		public bool preserveAspect
		{
			get => m_PreserveAspect;
			set => m_PreserveAspect = value;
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
		[SerializeField] private Rect m_UVRect = new Rect(0, 0, 1, 1);

		public Texture texture
		{
			get => m_Texture;
			set => m_Texture = value;
		}

		public Rect uvRect
		{
			get => m_UVRect;
			set => m_UVRect = value;
		}

		public override Texture mainTexture => m_Texture;
	}

	public class RectMask2D : UIBehaviour
	{
		public RectTransform rectTransform => transform as RectTransform;
	}
}
