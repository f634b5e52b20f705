// Stand-in for RectTransform, Canvas, CanvasGroup, CanvasRenderer (UnityEngine): plain layout math over Transform, state kept.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DrivenTransformProperties
	{
		AnchoredPositionX = 2,
		AnchoredPositionY = 4,
		SizeDeltaX = 4096,
		SizeDeltaY = 8192,
		PivotX = 16384,
		PivotY = 32768,
		AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
		SizeDelta = SizeDeltaX | SizeDeltaY,
		Pivot = PivotX | PivotY
	}

	/// <summary>Only marks properties as driven in the editor: nothing to do here.</summary>
	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
		{
		}

		public void Clear()
		{
		}
	}

	/// <summary>
	/// Anchors, pivot and size are kept here; the position lives in the Transform's localPosition
	/// (anchoredPosition is read and written through it, relative to the parent rect's anchor point).
	/// </summary>
	public class RectTransform : Transform
	{
		[SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 m_SizeDelta = new Vector2(100, 100);
		[SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin
		{
			get => m_AnchorMin;
			set => KeepPosition(() => m_AnchorMin = value);
		}

		public Vector2 anchorMax
		{
			get => m_AnchorMax;
			set => KeepPosition(() => m_AnchorMax = value);
		}

		public Vector2 sizeDelta
		{
			get => m_SizeDelta;
			set => KeepPosition(() => m_SizeDelta = value);
		}

		public Vector2 pivot
		{
			get => m_Pivot;
			set => KeepPosition(() => m_Pivot = value);
		}

		public Vector2 anchoredPosition
		{
			get
			{
				Vector2 reference = AnchorReference();
				Vector3 local = localPosition;
				return new Vector2(local.x - reference.x, local.y - reference.y);
			}
			set
			{
				Vector2 reference = AnchorReference();
				localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
			}
		}

		/// <summary>The rect in local space: the size from the parent rect and the anchors plus sizeDelta, placed by the pivot. A root screen-space canvas is the screen.</summary>
		public Rect rect
		{
			get
			{
				Vector2 size = ScreenCanvasSize(out bool screen);
				if (!screen)
				{
					size = ParentRect().size;
					size = new Vector2(size.x * (m_AnchorMax.x - m_AnchorMin.x), size.y * (m_AnchorMax.y - m_AnchorMin.y)) + m_SizeDelta;
				}
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		private Rect ParentRect() => parent is RectTransform parentRect ? parentRect.rect : default;

		private Vector2 ScreenCanvasSize(out bool screen)
		{
			Canvas canvas = parent is RectTransform ? null : GetComponent<Canvas>();
			screen = canvas != null && canvas.renderMode != RenderMode.WorldSpace;
			float scale = screen && canvas.scaleFactor > 0 ? canvas.scaleFactor : 1;
			return screen ? new Vector2(Screen.width / scale, Screen.height / scale) : Vector2.zero;
		}

		private Vector2 AnchorReference()
		{
			if (!(parent is RectTransform parentRect))
			{
				return Vector2.zero;
			}
			Rect r = parentRect.rect;
			return new Vector2(
				r.x + r.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
				r.y + r.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
		}

		private void KeepPosition(Action change)
		{
			Vector2 position = anchoredPosition;
			change();
			anchoredPosition = position;
		}
	}

	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0);
			Vector3 direction = Vector3.forward;
			if (cam != null)
			{
				// The camera's ray through that pixel (perspective or orthographic).
				float x = 2 * screenPoint.x / Mathf.Max(1, cam.pixelWidth) - 1;
				float y = 2 * screenPoint.y / Mathf.Max(1, cam.pixelHeight) - 1;
				float aspect = (float)cam.pixelWidth / Mathf.Max(1, cam.pixelHeight);
				Transform view = cam.transform;
				if (cam.orthographic)
				{
					origin = view.position + view.rotation * new Vector3(x * cam.orthographicSize * aspect, y * cam.orthographicSize, 0);
					direction = view.forward;
				}
				else
				{
					float tan = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
					origin = view.position;
					direction = (view.rotation * new Vector3(x * tan * aspect, y * tan, 1)).normalized;
				}
			}
			Vector3 normal = rect.rotation * Vector3.back;
			float denominator = Vector3.Dot(direction, normal);
			if (Mathf.Abs(denominator) < 1e-6f)
			{
				return false;
			}
			float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
			Vector3 local = rect.InverseTransformPoint(origin + direction * distance);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		[SerializeField] private RenderMode m_RenderMode;
		[SerializeField] private Camera m_Camera;
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private bool m_OverrideSorting;
		[SerializeField] private bool m_PixelPerfect;
		[SerializeField] private float m_ScaleFactor = 1;

		public RenderMode renderMode
		{
			get => m_RenderMode;
			set => m_RenderMode = value;
		}

		public Camera worldCamera
		{
			get => m_Camera;
			set => m_Camera = value;
		}

		public int sortingOrder
		{
			get => m_SortingOrder;
			set => m_SortingOrder = value;
		}

		public bool overrideSorting
		{
			get => m_OverrideSorting;
			set => m_OverrideSorting = value;
		}

		public bool pixelPerfect
		{
			get => m_PixelPerfect;
			set => m_PixelPerfect = value;
		}

		/// <summary>
		/// Only stored here, so the canvas transform's scale is left alone, while in Unity a
		/// screen-space root canvas's local scale follows this factor.
		/// </summary>
		public float scaleFactor
		{
			get => m_ScaleFactor;
			set => m_ScaleFactor = value;
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		[SerializeField] private float m_Alpha = 1;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private bool m_BlocksRaycasts = true;
		[SerializeField] private bool m_IgnoreParentGroups;

		public float alpha
		{
			get => m_Alpha;
			set => m_Alpha = Mathf.Clamp01(value);
		}

		public bool interactable
		{
			get => m_Interactable;
			set => m_Interactable = value;
		}

		public bool blocksRaycasts
		{
			get => m_BlocksRaycasts;
			set => m_BlocksRaycasts = value;
		}

		public bool ignoreParentGroups
		{
			get => m_IgnoreParentGroups;
			set => m_IgnoreParentGroups = value;
		}
	}

	/// <summary>
	/// Holds no mesh, color or material here, while in Unity it carries what the canvas draws for
	/// its object.
	/// </summary>
	public sealed class CanvasRenderer : Component
	{
	}
}
