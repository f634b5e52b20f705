/*
 * Sizes a paper-style button to fit its label and animates a masked "roller" that reveals it. The
 * width snaps to the base width plus whole intervals so the tiled sprite pattern lines up.
 * PlayWidthByText measures the text and hands the width to PlayWidth, which sets the target size
 * on every part and resets the mask. The caller then drives RunUpdate each frame to grow the mask
 * toward the target, and each mask change also picks a roller sprite frame from the reveal
 * progress. Every size is multiplied by scaleFactor, and rootRect is cached in Awake before any
 * sizing writes to it.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace ObraNex.ENA4.UI
{
[ExecuteAlways]
public class PaperButtonLayout : MonoBehaviour
{
	[Header("Native Sizing")]
	[SerializeField, Tooltip("The native height designed for the component.")]
	private float nativeHeight = 128;

	[SerializeField, Tooltip("The base native width by which the tiled sprite looks appropriate and ready to pattern match.")]
	private float nativeBaseWidth = 154;

	[SerializeField, Tooltip("The native width intervals by which the tiled sprite matches its pattern")]
	private float nativeWidthInterval = 82.5f;

	[SerializeField, Range(0.25f, 16f)]
	private float nativeMultiplier = 4;

	[Header("Scaling")]
	[SerializeField, Range(0.125f, 4f)]
	private float scaleFactor = 1;

	[Header("Sizing")]
	[SerializeField, Tooltip("The amount of absolute width to add to predicted text width to make it feel well fit in the button.")]
	private float textPadding = 64;

	[Header("Components")]
	[SerializeField, Required] private RectMask2D rollerMask = null;
	[SerializeField, Required] private Image selectedImage = null;
	[SerializeField, Required] private Image backgroundImage = null;
	[SerializeField, Required] private TMP_Text labelText = null;
	[SerializeField, Required] private Image rollerImage = null;

	[Header("Sprites")]
	[SerializeField] private Sprite[] rollerSprites = null;

	[Header("Events")]
	[SerializeField] private UnityEvent onPlay;
	[PublicAPI] public event Action OnPlay = delegate {  };

	private float maskWidth;
	private float targetWidth;

	private RectTransform rootRect;

	private DrivenRectTransformTracker tracker;

	private float Height => nativeHeight * scaleFactor;

	private float BaseWidth => nativeBaseWidth * scaleFactor;

	private float WidthInterval => nativeWidthInterval * scaleFactor;

	/// <summary>
	/// Divided rather than multiplied so the tiled sprites grow with the button, e.g. 4 at scale 1
	/// becomes 2 at scale 2.
	/// </summary>
	private float PixelPerUnitMultiplier => nativeMultiplier / scaleFactor;

	/// <summary>
	/// Value between 0-1 indicating the progress of the roller animation.
	/// </summary>
	public float Progress => Mathf.Clamp01(maskWidth / targetWidth);

	private void Awake()
	{
		rootRect = GetComponent<RectTransform>();

		// Lays out whatever text the label already holds and animates from a small random start,
		// which also fires both play events.
		PlayWidthByText(labelText.text);
	}

	[PublicAPI]
	public void Restart()
	{
		// Keeps the current target and restarts the reveal from 0 to 10% of the base width, e.g. 0
		// to 15.4 at the default 154 and scale 1.
		SetMaskWidth(Random.Range(0f, 0.1f) * BaseWidth);
	}

	[PublicAPI]
	public void RunUpdate(float delta, float timeToAnimate)
	{
		if (maskWidth < targetWidth)
		{
			// Each step is the delta's fraction of timeToAnimate times the full target, so a
			// reveal from zero takes about timeToAnimate seconds at any width, e.g. 0.016 / 0.5 ×
			// 319 ≈ 10.2 per frame.
			SetMaskWidth(Mathf.MoveTowards(maskWidth, targetWidth, delta / timeToAnimate * targetWidth));
		}
		else if (maskWidth > targetWidth)
		{
			// A target that shrank below the current mask snaps down instead of animating.
			SetMaskWidth(targetWidth);
		}
	}

	[PublicAPI]
	public void PlayWidthByText(string labelValue, bool immediate = false, float minimumWidth = 0)
	{
		float preferredWidth = labelText.GetPreferredValues(labelValue).x + textPadding;
		labelText.text = labelValue;

		PlayWidth(Mathf.Max(preferredWidth, minimumWidth), immediate);

		// Events
		OnPlay();
		onPlay.Invoke();
	}

	[PublicAPI]
	private void PlayWidth(float minimumWidth, bool immediate = false)
	{
		// Counts the intervals needed past the base width, e.g. 200 text + 64 padding = 264, (264
		// − 154) / 82.5 = 1.33, ceiled to 2, giving 154 + 165 = 319; a negative count is clamped
		// to zero below.
		int count = Mathf.CeilToInt((minimumWidth - BaseWidth) / WidthInterval);
		SetTargetWidth(GetWidthByIntervalCount(count));

		if (immediate)
		{
			// The target is set first so that Progress inside SetMaskWidth divides by the new
			// width.
			SetMaskWidth(targetWidth);
		}
		else
		{
			SetMaskWidth(Random.Range(0f, 0.1f) * BaseWidth);
		}
	}

	/// <summary>
	/// Reports the final target size, not the width the mask has animated to so far.
	/// </summary>
	public Vector2 GetSize() => new Vector2(targetWidth, Height);

	private float GetWidthByIntervalCount(int intervalCount)
	{
		intervalCount = Mathf.Max(intervalCount, 0);
		return BaseWidth + WidthInterval * intervalCount;
	}

	private Sprite GetRollerSprite(float t)
	{
		if (rollerSprites.Length == 0)
			return null;
		// Maps progress 0–1 onto frames, e.g. 4 sprites at 0.6 gives index 2; progress 1 would
		// give 4, so it is clamped to the last frame.
		int index = Mathf.Clamp(Mathf.FloorToInt(t * rollerSprites.Length), 0, rollerSprites.Length - 1);
		return rollerSprites[index];
	}

	private void SetMaskWidth(float value)
	{
		maskWidth = value;
		Vector2 maskSize = new Vector2(maskWidth, Height);
		rollerMask.rectTransform.sizeDelta = maskSize;

		rollerImage.sprite = GetRollerSprite(Progress);
		// The roller is always half as wide as the button is tall.
		rollerImage.rectTransform.sizeDelta = new Vector2(Height / 2, Height);
	}

	private void SetTargetWidth(float value)
	{
		targetWidth = value;
		Vector2 size = new Vector2(targetWidth, Height);

		rootRect.sizeDelta = size;

		// Foreground
		selectedImage.rectTransform.sizeDelta = size;
		selectedImage.pixelsPerUnitMultiplier = PixelPerUnitMultiplier;

		// Background
		backgroundImage.rectTransform.sizeDelta = size;
		backgroundImage.pixelsPerUnitMultiplier = PixelPerUnitMultiplier;

		// TMPro
		labelText.rectTransform.sizeDelta = size;
	}

	[PublicAPI]
	public float GetPreferredWidth(string textValue)
	{
		// Same measurement as PlayWidthByText, but it neither changes the label nor snaps to
		// intervals.
		return labelText.GetPreferredValues(textValue).x + textPadding;
	}
}
}
