// Stand-in for the layout helpers (LMirman.Utilities.UI): the aspect fitter follows the image's sprite, the scroll view follows the selection.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LMirman.Utilities.UI
{
	public class AspectRatioCalculator : MonoBehaviour
	{
		/// <summary>Gives the aspect fitter on this object the width over height of this object's image sprite.</summary>
		public void RecalculateAspect()
		{
			Image image = GetComponent<Image>();
			AspectRatioFitter fitter = GetComponent<AspectRatioFitter>();
			if (image != null && image.sprite != null && fitter != null)
			{
				fitter.aspectRatio = image.sprite.rect.width / image.sprite.rect.height;
			}
		}
	}

	public class AutoScroll : MonoBehaviour
	{
		private int dirtyFrames;

		/// <summary>Asks for the scroll to follow the selection for that many frames.</summary>
		public void SetDirty(int frames)
		{
			dirtyFrames = Mathf.Max(dirtyFrames, frames);
		}

		/// <summary>While dirty, moves the scroll view's content so the selected object inside it lies within the view.</summary>
		private void LateUpdate()
		{
			if (dirtyFrames <= 0)
			{
				return;
			}
			dirtyFrames--;
			ScrollRect scrollRect = GetComponent<ScrollRect>();
			GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
			if (scrollRect == null || scrollRect.content == null || selected == null || !(selected.transform is RectTransform target) || !target.IsChildOf(scrollRect.content))
			{
				return;
			}
			RectTransform view = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
			Rect viewRect = view.rect, targetRect = target.rect;
			Vector2 viewMin = viewRect.min, viewMax = viewRect.min + viewRect.size;
			Vector3 min = view.InverseTransformPoint(target.TransformPoint(targetRect.min));
			Vector3 max = view.InverseTransformPoint(target.TransformPoint(targetRect.min + targetRect.size));
			Vector3 shift = Vector3.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				shift[axis] = min[axis] < viewMin[axis] ? viewMin[axis] - min[axis] : max[axis] > viewMax[axis] ? viewMax[axis] - max[axis] : 0;
			}
			// The content is a child of the view, so the shift in the view's space is its local move.
			scrollRect.content.localPosition += shift;
		}
	}
}
