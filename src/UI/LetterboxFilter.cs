/*
 * Draws letterbox or pillarbox bars using four Images on a canvas that persists across scenes,
 * driven by a list of FitParameters requests. SetFit appends a request and ClearFit removes
 * requests by key. Each LateUpdate loads the oldest remaining request, moves the colour and bar
 * strengths toward its targets at a rate set by its timing, and applies them through
 * SetStrengthImmediately, which sizes and tints the bars using CalculateOutputSize. When no
 * request remains, the bars fade out and the canvas is switched off. The static getters return
 * defaults when no instance exists.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using ObraNex.ENA4;
using LMirman.VespaIO;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	public class LetterboxFilter : MonoBehaviour
	{
		/// <summary>
		/// UseVerticals allows side bars when the screen is wider than the ratio. UseHorizontals
		/// allows top and bottom bars when the screen is narrower. RatioIsExplicitSize turns the
		/// ratio into bar sizes in 1920x1080 units.
		/// </summary>
		[Flags]
		[PublicAPI]
		public enum FitMode
		{
			Disabled = 0,
			UseVerticals = 1 << 0,
			UseHorizontals = 1 << 1,
			UseEither = UseVerticals | UseHorizontals,
			RatioIsExplicitSize = 1 << 2,
		}

		/// <summary>
		/// Inspector-editable form of a request. CreateParameters copies it into a FitParameters
		/// tagged with the given key, which can later remove it.
		/// </summary>
		[Serializable]
		public class SerializedFitParameters
		{
			[SerializeField] private UnityEngine.Vector2Int ratio = new UnityEngine.Vector2Int(16, 9);
			[SerializeField] private UnityEngine.Vector2 inset = new Vector2(0f, 0f);
			[SerializeField] private FitMode fitMode = FitMode.UseVerticals;
			[SerializeField] private Color color;
			[SerializeField] private float inTiming;
			[SerializeField] private float outTiming;

			public FitParameters CreateParameters(object key)
			{
				return new FitParameters(ratio.x, ratio.y, fitMode, color, inTiming, outTiming, key, inset.x, inset.y);
			}
		}
		
		/// <summary>
		/// Immutable request. The key marks its owner for Clear, and keys are compared by
		/// reference.
		/// </summary>
		public class FitParameters
		{
			public readonly UnityEngine.Vector2Int ratio;
			public readonly UnityEngine.Vector2 inset;
			public readonly FitMode fitMode;
			public readonly Color color;
			public readonly float inTiming;
			public readonly float outTiming;
			public readonly object key;
			
			public FitParameters(int width, int height, FitMode fitMode, Color color, 
				float inTiming = 0.2f, float outTiming = 0.2f, object key = null, 
				float insetX = 0f, float insetY = 0f)
			{
				this.ratio = new UnityEngine.Vector2Int(width, height);
				this.inset = new Vector2(insetX, insetY);
				this.fitMode = fitMode;
				this.color = color;
				this.inTiming = inTiming;
				this.outTiming = outTiming;
				this.key = key;
			}
		}
		
		private static LetterboxFilter instance;

		/// <summary>
		/// The first call instantiates the Resources prefab and caches its component, and later
		/// calls reuse it.
		/// </summary>
		public static LetterboxFilter GetInstance()
		{
			if (instance == null)
			{
				instance = Instantiate(Resources.Load<GameObject>("UI/Letterbox Filter"),
						Vector3.zero, Quaternion.identity)
					.GetComponent<LetterboxFilter>();
			}

			return instance;
		}

		[VespaCommand("letterbox_set", Cheat = true)]
		public static void SetFit(FitParameters fitParameters)
		{
			GetInstance().SetValue(fitParameters);
		}

		[VespaCommand("letterbox_clear", Cheat = true)]
		public static void ClearFit(object key)
		{
			if (key is FitParameters parameters)
			{
				key = parameters.key;
			}
			
			if (instance != null)
			{
				instance.Clear(key);
			}
		}
		
		public static Vector2 GetStrengthValues()
		{
			// x is the side-bar strength and y is the top and bottom strength.
			return instance == null ? Vector2.zero : new Vector2(instance.verticalStrength, instance.horizontalStrength);
		}

		public static Vector2 GetOutputSize(Rect rect, Vector2 defaultValue, bool ignoreInset)
		{
			if (instance == null)
			{
				return defaultValue;
			}

			// Uses the last loaded mode, ratio and inset, which still hold while the bars fade
			// out.
			return CalculateOutputSize(rect, instance.fitMode, instance.width, instance.height, defaultValue, ignoreInset ? Vector2.zero : instance.inset);
		}

		public static bool GetIsActive()
		{
			return instance != null && instance.useFilter;
		}

		[SerializeField]
		private Image top;
		[SerializeField]
		private Image bottom;
		[SerializeField]
		private Image left;
		[SerializeField]
		private Image right;

		/// <summary>
		/// While true, LateUpdate keeps the canvas on but stops loading requests and animating, so
		/// the values come only from direct calls to LoadValues and SetStrengthImmediately.
		/// </summary>
		public bool IsBeingDirected { get; set; }

		private bool useFilter;

		private float timing;
		/// <summary>
		/// Out timing of the last loaded request, used as the fade rate once the list is empty.
		/// </summary>
		private float legacyOutTiming;

		private Canvas canvas;
		private RectTransform canvasRect;

		private float colorStrength;
		private float horizontalStrength;
		private float verticalStrength;
		private Vector2 outputSize;

		/// <summary>
		/// Order matters: only index 0 is shown, so newer requests wait until older ones are
		/// cleared.
		/// </summary>
		private readonly List<FitParameters> fitParametersList = new List<FitParameters>();

		private Color blankColor;
		private Color fillColor;
		private FitMode fitMode;
		private float width, height;
		private Vector2 inset;
		
		private void Awake()
		{
			canvas = transform.root.GetComponent<Canvas>();
			canvasRect = canvas.GetComponent<RectTransform>();
			// Keeps the root and this cached instance alive across scene loads.
			DontDestroyOnLoad(transform.root);
		}

		private void LateUpdate()
		{
			canvas.enabled = IsBeingDirected || useFilter;
			
			if (useFilter == false || IsBeingDirected)
				return;
			
			LoadValues(fitParametersList.Count > 0 ? fitParametersList[0] : null);

			// The per-frame step is deltaTime divided by timing. With timing 0.2 at 60 fps the
			// step is about 0.083, so a full change takes about 0.2 s. Timing 0 or less jumps at
			// once.
			float baseStrength = timing > 0 ? Mathf.Clamp01(1f / timing * Time.deltaTime) : 1f;

			float colorStrength = Mathf.MoveTowards(this.colorStrength, fitMode == FitMode.Disabled ? 0 : 1, baseStrength);
			float horizontalStrength =
				Mathf.Clamp01(Mathf.MoveTowards(this.horizontalStrength, fitMode.HasFlag(FitMode.UseHorizontals) ? 1 : 0, baseStrength));
			float verticalStrength = Mathf.Clamp01(Mathf.MoveTowards(this.verticalStrength, fitMode.HasFlag(FitMode.UseVerticals) ? 1 : 0, baseStrength));
			
			SetStrengthImmediately(colorStrength, horizontalStrength, verticalStrength);
			
			// The filter stops only after the colour has faded out under a disabled mode, so a new
			// SetFit during the fade keeps it running.
			if (colorStrength <= 0.001f && fitMode == FitMode.Disabled)
			{
				useFilter = false;
			}
		}

		public void LoadValues(FitParameters fitParameters)
		{
			if (fitParameters != null)
			{
				inset = fitParameters.inset;
				width = fitParameters.ratio.x;
				height = fitParameters.ratio.y;
				fitMode = fitParameters.fitMode;
				timing = fitParameters.inTiming;
				legacyOutTiming = fitParameters.outTiming;
				fillColor = fitParameters.color;
				blankColor = fitParameters.color;
				// The blank colour is the fill colour with zero alpha, so strength changes only
				// the opacity.
				blankColor.a = 0f;
			}
			else
			{
				// A null request keeps the last ratio and colour, so the bars shrink in place
				// using the out timing.
				timing = legacyOutTiming;
				fitMode = FitMode.Disabled;
			}
		}

		/// <summary>
		/// Returns the side-bar width in x and the top and bottom bar height in y, in rect units.
		/// </summary>
		private static Vector2 CalculateOutputSize(Rect rect, FitMode fitMode, float width, float height, Vector2 defaultValue, Vector2 inset)
		{
			float scaleX = rect.width / 1920f;
			float scaleY = rect.height / 1080f;

			// Each inset is halved and clamped, so an inset of 0.2 adds 10% of the content size to
			// each bar.
			var clampedInset = new Vector2(Mathf.Clamp01(inset.x / 2f), Mathf.Clamp01(inset.y / 2f));
			
			if (fitMode.HasFlag(FitMode.RatioIsExplicitSize))
			{
				return new Vector2(width * scaleX, height * scaleY);
			}
			
			float horizontalRatio = width / height;
			float verticalRatio = height / width;

			float rectHorizontalRatio = rect.width / rect.height;
			float rectVerticalRatio = rect.height / rect.width;

			// For 16:9 in a 2560x1080 rect, newWidth is 1920, so each side bar is 320 plus the
			// inset share.
			if (fitMode.HasFlag(FitMode.UseVerticals) && horizontalRatio < rectHorizontalRatio)
			{
				float buffer = rectHorizontalRatio / horizontalRatio;

				float newWidth = rect.width / buffer;
				
				return new Vector2(
					Mathf.CeilToInt((rect.width - newWidth) / 2f) + newWidth * clampedInset.x, 
					rect.height * clampedInset.y);
			}

			// For 16:9 in a 1920x1440 rect, newHeight is 1080, so each top and bottom bar is 180
			// plus the inset share.
			if (fitMode.HasFlag(FitMode.UseHorizontals) && horizontalRatio > rectHorizontalRatio)
			{
				float buffer = rectVerticalRatio / verticalRatio;
				float newHeight = rect.height / buffer;
				float extraHeight = rect.height - newHeight;
				return new Vector2(
					rect.width * clampedInset.x, 
					Mathf.CeilToInt(extraHeight / 2f) + newHeight * clampedInset.y);
			}
			
			// A matching ratio leaves only the inset bars. A disabled mode returns the caller's
			// default.
			return fitMode != FitMode.Disabled ? rect.size * clampedInset : defaultValue;
		}

		private Rect GetRect()
		{
			// Outside play mode, the root rect is read directly instead of the rect cached in
			// Awake.
			return Application.isPlaying ? canvasRect.rect : transform.root.GetComponent<RectTransform>().rect;
		}

		public void SetStrengthImmediately(float color, float horizontal, float vertical)
		{
			// Passing the previous outputSize as the default keeps the bar size fixed while a
			// disabled mode fades out.
			outputSize = CalculateOutputSize(GetRect(), fitMode, width, height, outputSize, inset);

			this.colorStrength = color;
			this.horizontalStrength = horizontal;
			this.verticalStrength = vertical;
			
			void SetHorizontal(Graphic image, float buffer)
			{
				// The square root makes the colour lead the strength, so strength 0.25 is already
				// halfway opaque.
				image.color = Color.Lerp(blankColor, fillColor, Mathf.Sqrt(colorStrength));
				image.rectTransform.anchoredPosition =  new Vector2(0, buffer / 2f);
				image.rectTransform.sizeDelta = new Vector2(0, this.outputSize.y) * horizontalStrength  + new Vector2(0, Mathf.Abs(buffer));
			}

			void SetVertical(Graphic image, float buffer)
			{
				image.color = Color.Lerp(blankColor, fillColor, Mathf.Sqrt(colorStrength));
				image.rectTransform.anchoredPosition =  new Vector2(buffer / 2f, 0);
				image.rectTransform.sizeDelta = new Vector2(this.outputSize.x, 0) * verticalStrength + new Vector2(Mathf.Abs(buffer), 0);
			}
			
			// An extra margin from the screen scale. 3840x2160 gives round(1.35) = 1, times 2, so
			// 2. 1920x1080 gives 0. Each bar grows by this margin and shifts by half of it,
			// positive for top and right, negative for bottom and left.
			int buffer = Mathf.Max(Mathf.RoundToInt(
				Mathf.Min(Screen.width / 1920f - 0.65f, Screen.height / 1080f - 0.65f)), 0) * 2;
				
			SetHorizontal(top, buffer);
			SetHorizontal(bottom, buffer * -1);
			SetVertical(left, buffer * -1);
			SetVertical(right, buffer);
		}

		/// <summary>
		/// Lets an already placed filter serve as the singleton instead of the Resources prefab.
		/// </summary>
		public void ExplicitlySetAsInstance()
		{
			instance = this;
		}
		
		private void SetValue(FitParameters fitParameters)
		{
			// Duplicates are allowed. Setting useFilter restarts LateUpdate processing.
			useFilter = true;
			fitParametersList.Add(fitParameters);
		}

		private void Clear(object key)
		{
			// The loop runs backward so that RemoveAt does not skip entries, and it removes every
			// entry with the key.
			for (int i = fitParametersList.Count - 1; i >= 0; i--)
			{
				if (fitParametersList[i].key == key)
				{
					fitParametersList.RemoveAt(i);
				}
			}
		}
	}
}
