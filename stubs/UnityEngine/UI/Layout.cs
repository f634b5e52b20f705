// Stand-in for the UI layout and canvas helpers (UnityEngine.UI): plain components that keep what is set; CanvasScaler sets the scale factor.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ILayoutElement
	{
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }

		void CalculateLayoutInputHorizontal();

		void CalculateLayoutInputVertical();
	}

	public interface ILayoutController
	{
	}

	public interface ILayoutGroup : ILayoutController
	{
	}

	/// <summary>No layout pass runs here: rebuilds are accepted and do nothing.</summary>
	public static class LayoutRebuilder
	{
		public static void MarkLayoutForRebuild(RectTransform rect)
		{
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
	{
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
	}

	/// <summary>
	/// Arranges no children here, while Unity's VerticalLayoutGroup stacks its child elements and
	/// can set their sizes.
	/// </summary>
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	/// <summary>
	/// Only stores its mode and ratio here, while Unity's AspectRatioFitter resizes the rect to
	/// keep the ratio for the chosen mode.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode
		{
			None,
			WidthControlsHeight,
			HeightControlsWidth,
			FitInParent,
			EnvelopeParent
		}

		[SerializeField] private AspectMode m_AspectMode;
		[SerializeField] private float m_AspectRatio = 1;

		public AspectMode aspectMode
		{
			get => m_AspectMode;
			set => m_AspectMode = value;
		}

		public float aspectRatio
		{
			get => m_AspectRatio;
			set => m_AspectRatio = value;
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ScaleWithScreenSize = 1
		}

		public enum ScreenMatchMode
		{
			Expand = 1,
			Shrink = 2
		}

		[SerializeField] private ScaleMode m_UiScaleMode;
		[SerializeField] private float m_ScaleFactor = 1;
		[SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
		[SerializeField] private ScreenMatchMode m_ScreenMatchMode;
		[SerializeField] private float m_MatchWidthOrHeight;
		[SerializeField] private float m_ReferencePixelsPerUnit = 100;

		public ScaleMode uiScaleMode
		{
			get => m_UiScaleMode;
			set => m_UiScaleMode = value;
		}

		public Vector2 referenceResolution
		{
			get => m_ReferenceResolution;
			set => m_ReferenceResolution = value;
		}

		public ScreenMatchMode screenMatchMode
		{
			get => m_ScreenMatchMode;
			set => m_ScreenMatchMode = value;
		}

		public float matchWidthOrHeight
		{
			get => m_MatchWidthOrHeight;
			set => m_MatchWidthOrHeight = value;
		}

		public float referencePixelsPerUnit
		{
			get => m_ReferencePixelsPerUnit;
			set => m_ReferencePixelsPerUnit = value;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Handle();
		}

		protected virtual void Update() => Handle();

		/// <summary>Gives the canvas the scale factor for the screen size, as the scaler does each frame.</summary>
		protected virtual void Handle()
		{
			Canvas canvas = GetComponent<Canvas>();
			// Here a world-space canvas is left untouched, while Unity's scaler gives it a scale
			// factor from its dynamic pixels per unit.
			if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
			{
				return;
			}
			float factor = m_ScaleFactor;
			if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0 && m_ReferenceResolution.y > 0)
			{
				float x = Screen.width / m_ReferenceResolution.x;
				float y = Screen.height / m_ReferenceResolution.y;
				factor = m_ScreenMatchMode switch
				{
					ScreenMatchMode.Expand => Mathf.Min(x, y),
					ScreenMatchMode.Shrink => Mathf.Max(x, y),
					_ => Mathf.Pow(2, Mathf.Lerp(Mathf.Log(x, 2), Mathf.Log(y, 2), m_MatchWidthOrHeight))
				};
			}
			if (factor > 0)
			{
				canvas.scaleFactor = factor;
			}
		}
	}
}
