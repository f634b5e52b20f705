/*
 * Sizes and pivots an Image's RectTransform from its sprite so the rect's pivot matches the
 * sprite's own pivot, according to the chosen scaling mode. Properties it sets are registered with
 * a DrivenRectTransformTracker so the editor shows them as driven. It runs in edit mode too;
 * LateUpdate repeats the layout whenever the sprite changes, and the public setters apply it
 * immediately.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
[ExecuteAlways, RequireComponent(typeof(Image))]
public class PivotedLayoutElement : MonoBehaviour
{
	public enum ScalingMode
	{
		None,
		ScaleHeightToParent,
		ScaleToSpriteSize,
		ScaleHeightToCustomHeight,
		Screen,
		Letterbox
	}

	[SerializeField, Tooltip("The mechanism by which the image is automatically scaled and moved.")] 
	private ScalingMode scalingMode = ScalingMode.ScaleToSpriteSize;

	[SerializeField, ShowIf("UseCustomHeight")]
	private float targetHeight = 0;

	[SerializeField, ShowIf("UseCustomRatio")]
	private float customPixelRatio = 1;

	[SerializeField, ShowIf("UseCustomRatio")]
	private bool usePixelsPerUnit = true;

	private bool UseCustomHeight => scalingMode == ScalingMode.ScaleHeightToCustomHeight;
	private bool UseCustomRatio => scalingMode == ScalingMode.ScaleToSpriteSize;

	private DrivenRectTransformTracker tracker;
	/// <summary>
	/// Guards the one-time component lookup; UpdateRectPivot can run before Start, so it also calls
	/// GetComponents.
	/// </summary>
	private bool initialized = false;

	private Image image = null;
	private RectTransform rectTransform = null;
	private Sprite previousSprite = null;

	private CanvasScaler canvasScaler;

	private void Start()
	{
		GetComponents();
	}

	private void OnDisable()
	{
		// Releases the driven properties while the component is disabled.
		tracker.Clear();
	}

	private void LateUpdate()
	{
		// Only a sprite change triggers this, so changing the mode in the inspector needs the
		// button or the setter methods.
		if (initialized && image.sprite != previousSprite)
		{
			UpdateRectPivot();
		}
	}

	private void GetComponents()
	{
		if (initialized)
			return;

		// The root object may have no CanvasScaler; sprite-size mode then falls back to 100.
		canvasScaler = transform.root.GetComponent<CanvasScaler>();
		rectTransform = GetComponent<RectTransform>();
		image = GetComponent<Image>();

		initialized = true;
	}

	[PublicAPI, Button]
	public void UpdateRectPivot()
	{
		GetComponents();

		// Cleared first so that only the properties of the current mode stay driven.
		tracker.Clear();

		if (image == null || image.sprite == null)
		{
			tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDelta);
			rectTransform.sizeDelta = Vector2.zero;
			// Cleared so that assigning any sprite later makes LateUpdate lay it out.
			previousSprite = null;
			return;
		}

		Rect spriteRect = image.sprite.rect;
		Vector2 rectSize = spriteRect.size;

		void SetSpriteByHeight(float goalHeight)
		{
			tracker.Add(this, rectTransform, 
				DrivenTransformProperties.Pivot | DrivenTransformProperties.SizeDelta | DrivenTransformProperties.AnchoredPosition);

			// The sprite pivot is in pixels, so dividing by the sprite size normalizes it, e.g.
			// (32, 0) on a 64×128 sprite gives (0.5, 0).
			rectTransform.pivot = image.sprite.pivot / rectSize;
			// Keeps the sprite's aspect ratio, e.g. 64×128 at goal height 256 becomes 128×256.
			rectTransform.sizeDelta = new Vector2(rectSize.x * (goalHeight / rectSize.y), goalHeight);

			float height = rectTransform.rect.height;
			float pivot = rectTransform.pivot.y;
			// Offsets the pivot by height × (pivot − 0.5) so the rect's centre sits on the anchor,
			// e.g. pivot 0 and height 256 give −128.
			rectTransform.anchoredPosition = new Vector2(0, height * (pivot - 0.5f));
		}

		void SetSpriteByRect(float scalar)
		{
			// Anchored position is not driven in this mode, so the current value is read and
			// written back.
			Vector2 pos = rectTransform.anchoredPosition;
			tracker.Add(this, rectTransform, DrivenTransformProperties.Pivot | DrivenTransformProperties.SizeDelta);
			rectTransform.pivot = image.sprite.pivot / rectSize;
			rectTransform.sizeDelta = new Vector2(rectSize.x, rectSize.y) * scalar;
			rectTransform.anchoredPosition = pos;
		}

		// Assign content size & pivot
		switch (scalingMode)
		{
			case ScalingMode.ScaleHeightToParent:
				Rect parentRect = rectTransform.parent.GetComponent<RectTransform>().rect;
				SetSpriteByHeight(parentRect.height);
				break;
			case ScalingMode.ScaleHeightToCustomHeight:
				SetSpriteByHeight(targetHeight);
				break;
			case ScalingMode.ScaleToSpriteSize:
				float ppu = canvasScaler ? canvasScaler.referencePixelsPerUnit : 100;
				// Scales by reference PPU over sprite PPU, e.g. 100 / 50 = 2, so a 32×32 sprite at
				// ratio 1 becomes 64×64; with usePixelsPerUnit off, only customPixelRatio applies.
				float unitSize = usePixelsPerUnit ? ppu / image.sprite.pixelsPerUnit : 1; //hack
				SetSpriteByRect(customPixelRatio * unitSize);
				break;
			case ScalingMode.Screen:
			case ScalingMode.Letterbox:
				// Fills the root canvas's height, less the letterbox's top and bottom bars in Letterbox mode.
				Rect screenRect = rectTransform.root.GetComponent<RectTransform>().rect;
				// Screen mode subtracts nothing and fills the full root height.
				float bars = scalingMode == ScalingMode.Letterbox ? 2f * LetterboxFilter.GetOutputSize(screenRect, Vector2.zero, false).y * LetterboxFilter.GetStrengthValues().y : 0f;
				SetSpriteByHeight(screenRect.height - bars);
				break;
			case ScalingMode.None:
				tracker.Add(this, rectTransform, DrivenTransformProperties.Pivot | DrivenTransformProperties.SizeDelta);
				rectTransform.pivot = image.sprite.pivot / rectSize;
				break;
		}

		// Recorded so LateUpdate does not repeat the layout until the sprite changes again.
		previousSprite = image.sprite;
	}

	[PublicAPI]
	public void SetScalingMode(ScalingMode scaleMode)
	{
		scalingMode = scaleMode;
		UpdateRectPivot();
	}

	[PublicAPI]
	public void SetPixelRatio(float scalar = 1, bool usePixelPerUnitScaling = true)
	{
		customPixelRatio = scalar;
		usePixelsPerUnit = usePixelPerUnitScaling;
		UpdateRectPivot();
	}
}
}
