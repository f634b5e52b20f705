/*
 * Shows the current save's dialogue log as a scrollable column of text blocks, each followed by a
 * horizontal rule. Enabling the component restarts a coroutine that hides the column and sets the
 * order (save order or reversed) from the player preference. It then grows a pool of entry objects
 * that persists across enables, and fills one entry per frame. Finally it fades the canvas group
 * in while forcing the layout, scroll position and scrollbar steps again on every frame. Disabling
 * stops the coroutine.
 */
#nullable enable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Febucci.UI;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
	public class InventoryDialogueHistoryTab : MonoBehaviour
	{
		/// <summary>
		/// Pooled pair of a text block and the rule that follows it; SetText resizes the block's
		/// rect to fit its wrapped text.
		/// </summary>
		private class TextEntry
		{
			/// <summary>
			/// Width at which SetText measures the wrapped text to get its preferred height.
			/// </summary>
			private const float textMeshWidth = 365.0f;

			private readonly GameObject gameObject;
			private readonly RectTransform rectTransform;
			private readonly TextAnimator textAnimator;
			private readonly TMP_Text textMesh;
			
			public readonly GameObject horizontalRule;

			public TextEntry(GameObject gameObject, GameObject horizontalRule)
			{
				this.gameObject = gameObject;
				this.horizontalRule = horizontalRule;
				rectTransform = gameObject.GetComponent<RectTransform>();
				
				textMesh = gameObject.GetComponentInChildren<TMP_Text>(true);
				textAnimator = gameObject.GetComponentInChildren<TextAnimator>(true);
			}

			public void SetText(string value)
			{
				textAnimator.SetText(value, false);
				// Anchors stretch horizontally about the vertical centre, so a sizeDelta.x of 0
				// fills the parent's width and sizeDelta.y alone sets the height.
				rectTransform.anchorMin = new Vector2(0.0f, 0.5f);
				rectTransform.anchorMax = new Vector2(1.0f, 0.5f);

				// Preferred height with unlimited vertical room, i.e. the full height of the text
				// wrapped at textMeshWidth.
				float textHeight = textMesh.GetPreferredValues(textMeshWidth, Mathf.Infinity).y;
				rectTransform.sizeDelta = new Vector2(0.0f, textHeight);
			}

			public void SetActive(bool value)
			{
				gameObject.SetActive(value);
			}
		}
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Prefabs")]
		[NaughtyAttributes.Required]
		private GameObject? textEntryPrefab;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Prefabs")]
		[NaughtyAttributes.Required] 
		private GameObject? horizontalRulePrefab;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Layout")]
		[Tooltip("When true show a HRule at the beginning of the history log")]
		private bool showLeadingRule = true;
		[Tooltip("When true show a HRule at the end of the history log")]
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Layout")]
		private bool showTrailingRule = true;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private RectTransform? layoutGroup;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private ScrollRect? scrollRect;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private CustomScrollbar? verticalScrollbar;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private Image? topGlow;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private Image? bottomGlow;
		[SerializeField]
		[NaughtyAttributes.BoxGroup("Components")]
		[NaughtyAttributes.Required]
		private CanvasGroup? canvasGroup;

		/// <summary>
		/// Created once in Awake, before any pooled entry, so it stays the first child of
		/// layoutGroup.
		/// </summary>
		private GameObject? leadingRule;
		private readonly List<TextEntry> textEntries = new ();
		
		private void Awake()
		{
			leadingRule = Instantiate(horizontalRulePrefab!, layoutGroup!);
		}

		private void OnEnable()
		{
			// Stops a generation still running from an earlier enable so two coroutines never fill
			// the same pool.
			StopAllCoroutines();
			StartCoroutine(GenerateLog());
		}

		private IEnumerator GenerateLog()
		{
			// Keeps the partly filled list unseen; ForceRecalculateLayout reactivates it once the
			// fade begins.
			layoutGroup!.gameObject.SetActive(false);
			canvasGroup!.alpha = 0.0f;
			
			// With no preferences loaded the log falls back to top-down.
			bool isTopDown = Preferences.Current?.player.useTopDownDialogueHistory ?? true;

			// Top-down starts scrolled to the top (1) with the bottom glow on; reversed starts at
			// the bottom (0) with the top glow on.
			scrollRect!.verticalNormalizedPosition = isTopDown ? 1.0f : 0.0f;
			topGlow!.enabled = !isTopDown;
			bottomGlow!.enabled = isTopDown;
			leadingRule!.SetActive(showLeadingRule);

			List<SaveDataDialogueLog.Entry> entries = GetEntries(isTopDown);

			// Each new text object is instantiated just before its rule, so in the layout every
			// rule directly follows its text.
			while (textEntries.Count < entries.Count)
			{
				GameObject textObject = Instantiate(textEntryPrefab!, layoutGroup!);
				GameObject horizontalRule = Instantiate(horizontalRulePrefab!, layoutGroup!);
				textEntries.Add(new TextEntry(textObject, horizontalRule));
			}

			// Everything is hidden first, so pooled entries beyond the current entry count stay
			// hidden.
			foreach (TextEntry textEntry in textEntries)
			{
				textEntry.SetActive(false);
				textEntry.horizontalRule.SetActive(false);
			}
			
			for (int i = 0; i < entries.Count && i < textEntries.Count; i++)
			{
				TextEntry textEntry = textEntries[i];
				// The last rule shows only with showTrailingRule; with 3 entries and
				// showTrailingRule false, rules appear after entries 0 and 1 only.
				textEntry.horizontalRule.SetActive(showTrailingRule || i < entries.Count - 1);
				textEntry.SetText(GetEntryText(entries[i]));
				textEntry.SetActive(true);
				yield return null;
			}

			float alpha = 0;
			// Alpha advances by twice the frame time, so the OutSine fade lasts about half a
			// second. Layout is forced again each frame while entries settle.
			while (alpha < 1.0f)
			{
				ForceRecalculateLayout();
				yield return null;
				alpha += Time.deltaTime * 2.0f;
				canvasGroup.alpha = DOVirtual.EasedValue(0.0f, 1.0f, Mathf.Clamp01(alpha), Ease.OutSine);
			}
			
			ForceRecalculateLayout();
			canvasGroup.alpha = 1.0f;

			void ForceRecalculateLayout()
			{
				scrollRect!.Rebuild(CanvasUpdate.PostLayout);
				scrollRect.verticalNormalizedPosition = isTopDown ? 1.0f : 0.0f;

				verticalScrollbar!.numberOfSteps = 0;

				// Estimates how many 250-unit steps fit the content height and uses the inverse as
				// the scrollbar step; a height of 1000 gives 4 and a step of 0.25.
				int entryCount = Mathf.RoundToInt(layoutGroup!.rect.height / 250.0f);
				verticalScrollbar.SetStepSize(1.0f / entryCount);

				layoutGroup.gameObject.SetActive(true);
			}
		}

		private static List<SaveDataDialogueLog.Entry> GetEntries(bool isTopDown)
		{
			IEnumerable<SaveDataDialogueLog.Entry> entries = SaveFile.CurrentSave!.DialogueLog.GetRecentEntries();
			return isTopDown ? entries.ToList() : entries.Reverse().ToList();
		}
		
		/// <summary>
		/// Joins the entry's recent lines with newlines, in the reverse of the order GetRecentLines
		/// returns them.
		/// </summary>
		private static string GetEntryText(SaveDataDialogueLog.Entry entry)
		{
			return string.Join('\n', entry.GetRecentLines().Reverse());
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}
	}
}
