using System;
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using JetBrains.Annotations;
using ObraNex.ENA4.Rendering;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = System.Random;
using Color = UnityEngine.Color;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// An inventory element that describes a quest (maybe instead a case).
    /// </summary>
    [RequireComponent(typeof(Selectable))]
    public class InventoryQuestElement : MonoBehaviour,
        ISelectHandler, IDeselectHandler,
        IPointerEnterHandler, IPointerExitHandler
    {
        #region Constants

        /// <summary>
        /// The speed that holds the icon that indicates failure completely still.
        /// </summary>
        private const float FailedSpriteSpeed = 0f;

        /// <summary>
        /// The speed that blocks the icon that indicates success to to hold together for a bit longer.
        /// </summary>
        private const float CompleteSpriteSpeed = .75f;

        /// <summary>
        /// The speed that the icon should be playing at when the element is selected.
        /// </summary>
        private const float PendingSpriteSpeed = 1f;

        /// <summary>
        /// The change in modules when the element is not selected.
        /// </summary>
        private const int UnselectedModuleOffset = 1;

        /// <summary>
        /// The change in modules when the element is finalized.
        /// </summary>
        private const int FinalizedModuleOffset = UnselectedModuleOffset + 1;
        
        /// <summary>
        /// Should the <see cref="UnselectedModuleOffset"/> be ignored if <see cref="IsFallback"/> is true?
        /// </summary>
        private const bool IgnoreOffsetOnFallback = true;

        #endregion Constants
        
        
        #region Inspector
        
        [BoxGroup("Mechanics"), SerializeField]
        private bool colorTitleOnSelect;
        
        [BoxGroup("Fallback Quest"), SerializeField]
        private QuestAsset fallbackQuest;
        
        [BoxGroup("Components"), SerializeField, Required]
        private RectTransform titleRectTransform;
        [BoxGroup("Components"), SerializeField, Required]
        private Image questTitleBackground;
        [BoxGroup("Components"), SerializeField, Required]
        private TextAnimator questTitle;
        [BoxGroup("Components"), SerializeField, Required]
        private Image questIcon;
        [BoxGroup("Components"), SerializeField, Required]
        private SpriteAnimator questIconAnimator;
        [BoxGroup("Components"), SerializeField, Required]
        private InterfaceExposureAnimator iconExposureAnimator;
        [BoxGroup("Components"), SerializeField, Required]
        private TMP_Text questObjective;
        [BoxGroup("Components"), SerializeField, Required]
        private TMP_Text questDescription;
        
        [BoxGroup("Components"), SerializeField, Required]
        private RectTransform rectTransform;
        [BoxGroup("Components"), SerializeField, Required]
        private SelectionAnimator selectionAnimator;
        
        [BoxGroup("Stamp"), SerializeField, Required]
        private RectTransform stamp;
        [BoxGroup("Stamp"), SerializeField, MinMaxSlider(-500, 500)]
        private Vector2 stampXOffsetRange = new Vector2(-125, 125);
        [BoxGroup("Stamp"), SerializeField, MinMaxSlider(-250, 0)]
        private Vector2 stampYOffsetRange = new Vector2(-125, -65);
        [BoxGroup("Stamp"), SerializeField, MinMaxSlider(-90, 90)]
        private Vector2 stampRotateRange = new Vector2(-30, 30);
        [BoxGroup("Stamp"), SerializeField, Required]
        private Image stampImage;
        [BoxGroup("Stamp"), SerializeField, Required]
        private Sprite completeSprite;
        [BoxGroup("Stamp"), SerializeField, Required]
        private Sprite failedSprite;

        [BoxGroup("Navigation"), SerializeField, Required]
        private Selectable selectable;
        [BoxGroup("Navigation"), SerializeField]
        private Selectable selectOnLeft;
        [BoxGroup("Navigation"), SerializeField]
        private Selectable selectOnRight;
        [BoxGroup("Navigation"), Space]
        [SerializeField]
        private Selectable selectOnLeftFallback;
        [BoxGroup("Navigation"), SerializeField]
        private Selectable selectOnRightFallback;
        
        #endregion Inspector
        
        private readonly List<float> moduleHeightTotals = new List<float>();

        private Quest quest;
        private Player player;
        
        // Runtime backing value only, do NOT use silly
        private bool isSelected;
        
        private bool isQuestFinalized;
        public bool IsFallback { get; private set; }
        
        /// <summary>
        /// A quest element is considered valid if the instance has been activated and writing to ui.
        /// If an instance is not valid, it should not be tracked by its column.
        /// </summary>
        public bool IsValid { get; private set; }
        

        private void Start()
        {
            player = ReInput.players.GetPlayer(0);
        }

        private void OnEnable()
        {
            // Refreshing isSelected flag before writing again
            isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
            selectionAnimator.SetStateManually(isSelected);
        }

        private void Update()
        {
            // Lerp the color of title text but not its background
            questTitle.tmproText.color = MathExtensions.ExponentialDecay(questTitle.tmproText.color, 
                (isSelected && colorTitleOnSelect) ? Color.white : Color.black, 16f, 
                Time.deltaTime);
        }
        
        /// <summary>
        /// Changes the appearance of this instance to that of a given quest.
        /// Providing no <paramref name="questToPreview"/> sets appearance information to "no quests in a category."
        /// </summary>
        public void SetAppearance([CanBeNull] Quest questToPreview, [CanBeNull] SaveDataPlayerQuestData.QuestProgress progress)
        {
            void PostHeight(float height)
            {
                height = Mathf.Abs(height);
                moduleHeightTotals.Add(height);
            }
            
            IsFallback = questToPreview == null;
            selectable.interactable = !IsFallback;
            
            // Make quest willing to be fallback quality
            if (IsFallback)
            {
                // The fallback quest fills the empty category, and this element turns invalid and
                // hidden when none is assigned.
                questToPreview = fallbackQuest ? fallbackQuest : null; // can still be null if unset silly
                progress = null;
            }
            
            quest = questToPreview;
            IsValid = quest != null;

            gameObject.SetActive(IsValid);
            // Invalid elements stop here, so their module heights and state keep whatever the last
            // valid quest left.
            if (quest == null) return;

            // Determine if the quest indicates an ending state
            isQuestFinalized = Quests.IsQuestFinalized(progress);
            
            // Background
            questTitleBackground.color = quest.TitleColor * (isQuestFinalized || IsFallback ? Color.grey : Color.white);

            // Title
            questTitle.SetText(quest.Title, false);
            var color32 = Color.black;
            questTitle.tmproText.color = color32;

            // Icon
            if (quest.UseIconAnimation && quest.IconAnimation != null)
            {
                questIconAnimator.Play(quest.IconAnimation);
                if (progress is null || !isQuestFinalized)
                {
                    questIconAnimator.PlaybackSpeed = PendingSpriteSpeed;
                }
                else
                {
                    // Success indicates a hold with all frames playing
                    if (progress.Stage == SaveDataPlayerQuestData.Stage.Completed)
                    {
                        questIconAnimator.PlaybackSpeed = CompleteSpriteSpeed;
                    }
                    else
                    {
                        questIconAnimator.PlaybackSpeed = FailedSpriteSpeed;
                    }
                }
            }
            else
            {
                questIconAnimator.Stop(quest.PreviewSprite);
            }

            // Update subject exposure animator (hex icon)
            iconExposureAnimator.SetTarget(quest.IconValueTarget, quest.IconReferenceMaterial);

            // If Quest is Finalized -> Instantly go to 0.03f
            // HACK: Don't use this value for anything that's not exposure.
            iconExposureAnimator.SetDesiredAlpha((isQuestFinalized) ? 0.03f : 1f);

            // Objective label
            if (progress is null)
            {
                questObjective.text = string.Empty;
            }   
            else if (!isQuestFinalized)
            {
                var objective = Quests.GetCurrentObjective(quest, progress);
                questObjective.text = $"<style=\"QEntryObj\">{objective.Title}</style>";
            }
            else
            {
                if (Quests.IsQuestFailed(progress))
                {
                    questObjective.text = $"<style=\"QEntryObj\">[FAILED]</style>";
                }
                else
                {
                    questObjective.text = $"<style=\"QEntryObj\">[COMPLETE]</style>";
                }
            }

            // Description Label
            questDescription.text = quest.Description;
            Color pageColor = (isQuestFinalized || IsFallback) ? Color.grey : Color.white;
            questDescription.color = pageColor;
            
            // Relayout field heights
            moduleHeightTotals.Clear();
            // Each module adds a running total, always negative and stored as its absolute value:
            // index 0 is empty, then after the title, the icon, the objective and the description.
            // The height getters index into this list, so the module order and count must stay
            // fixed.
            moduleHeightTotals.Add(0f);
            float currentHeight = 0f;
            
            // Title location
            if (!string.IsNullOrWhiteSpace(quest.Title))
            {
                titleRectTransform.gameObject.SetActive(true);
                titleRectTransform.anchoredPosition = new Vector2(0, 0);
                currentHeight -= titleRectTransform.sizeDelta.y;
            }
            else
            {
                titleRectTransform.gameObject.SetActive(false);
            }
            // A total is posted even for a hidden module, so every index keeps the same meaning
            // for every quest.
            PostHeight(currentHeight);

            // Icon location
            if (quest.PreviewSprite != null)
            {
                float iconSize = quest.AutomaticIconHeight
                    ? (questIcon.sprite.rect.height * (rectTransform.rect.width / questIcon.sprite.rect.width))
                    : quest.IconHeight;
                questIcon.enabled = true;
                questIcon.rectTransform.sizeDelta = new Vector2(0, iconSize);
                questIcon.rectTransform.anchoredPosition = new Vector2(0, currentHeight);
                currentHeight -= iconSize;
            }
            else
            {
                questIcon.enabled = false;
            }
            PostHeight(currentHeight);

            // Objective location
            questObjective.enabled = true;
            questObjective.rectTransform.sizeDelta = new Vector2(0, questObjective.preferredHeight);
            questObjective.rectTransform.anchoredPosition = new Vector2(0, currentHeight);

            currentHeight -= questObjective.rectTransform.sizeDelta.y;
            PostHeight(currentHeight);

            // Description location
            if (!string.IsNullOrWhiteSpace(questDescription.text))
            {
                questDescription.enabled = true;
                questDescription.rectTransform.sizeDelta = new Vector2(0, questDescription.preferredHeight);
                questDescription.rectTransform.anchoredPosition = new Vector2(0, currentHeight);

                currentHeight -= questDescription.rectTransform.sizeDelta.y;
            }
            else
            {
                questDescription.enabled = false;
            }
            PostHeight(currentHeight);

            // Stamp
            if (progress != null && MathExtensions.IsFinalizedState(progress.Stage))
            {
                stamp.gameObject.SetActive(true);

                stampImage.sprite = (progress.Stage == SaveDataPlayerQuestData.Stage.Completed)
                    ? completeSprite
                    : failedSprite;

                // Seeding from the quest's start time gives each quest the same stamp position and
                // angle every time it is shown. The three draws must stay in this order to keep
                // that placement.
                Random random = new Random(Mathf.RoundToInt(progress.StartTime * 100));
                float xOffset = Mathf.Lerp(stampXOffsetRange.x, stampXOffsetRange.y, (float) random.NextDouble());
                float yOffset = Mathf.Lerp(stampYOffsetRange.x, stampYOffsetRange.y, (float) random.NextDouble());
                float angle = Mathf.Lerp(stampRotateRange.x, stampRotateRange.y, (float) random.NextDouble());
                stamp.anchoredPosition = new Vector2(xOffset, yOffset);
                stamp.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
            else
            {
                stamp.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// An impromptu outside of column caching layer for the appearance stuff unti I've got the budget to be cool about it
        /// </summary>
        public void WriteData(InventoryQuestColumn.ElementData data)
        {
            if (IsValid)
            {
                // The minimum is the height through the title only, index 1, so the icon and later
                // modules are what get squeezed. A selected element is flagged as priority in its
                // column.
                data.WriteElementData(GetModuleHeight(UnselectedModuleOffset), GetDesiredHeight(), isSelected);
            }
            else
            {
                data.WriteElementData(0f, 0f, false);
            }
        }
        
        /// <summary>
        /// What amount of height would this quest element prefer to have?
        /// </summary>
        private float GetDesiredHeight()
        {
            int finalIndex = moduleHeightTotals.Count - 1;
            if (IsFallback)
            {
                return GetModuleHeight(finalIndex);
            }
            
            if (isQuestFinalized)
            {
                // A finalized quest drops its last two modules, objective and description, and so
                // never shows them even when selected.
                return GetModuleHeight(finalIndex - FinalizedModuleOffset);
            }

            if (!isSelected)
            {
                // An unselected quest drops only the description.
                return GetModuleHeight(finalIndex - UnselectedModuleOffset);
            }

            return GetModuleHeight(finalIndex);
        }

        /// <summary>
        /// Where the height offset value would be given these circumstances.
        /// Be careful to not break (WriteData()) or you will have to relayout again.
        /// </summary>
        private float GetModuleHeight(int index)
        {
            if (moduleHeightTotals.Count == 0) return 0;
            // The index is clamped, so the offsets can never go out of range. This is why an
            // all-empty list returns 0.
            return moduleHeightTotals[Mathf.Clamp(index, 0, moduleHeightTotals.Count - 1)];
        }

        /// <summary>
        /// What's the absolute maximum value that this element could provide under current context?
        /// </summary>
        public float GetMaxHeight()
        {
            // We need to eliminate any non-existant entries even for the fallback
            int finalIndex = moduleHeightTotals.Count - 1;
            
            // The fallback gets its full height, while finalized quests are capped the same way as
            // in GetDesiredHeight.
            return GetModuleHeight(isQuestFinalized ? (finalIndex - FinalizedModuleOffset) : finalIndex);
        }

        public void Layout(float y, float height)
        {
            rectTransform.anchoredPosition = new Vector2(0f, y);
            rectTransform.sizeDelta = new Vector2(0f, height);
        }

        #region Input Handlers

        public void OnSelect(BaseEventData eventData)
        {
            isSelected = true;
            selectionAnimator.SetStateManually(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
            selectionAnimator.SetStateManually(false);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!player.controllers.hasMouse) return;
            // Note that the mouse can still be overwritten by controller navigation
            if (player.controllers.Mouse.screenPositionDelta.magnitude > 0 && selectable.interactable)
            {
                selectable.Select();
            }
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!player.controllers.hasMouse) return;
            if (player.controllers.Mouse.screenPositionDelta.magnitude > 0 && isSelected)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        #endregion Input Handlers
        
        /// <summary>
        /// Points left and right navigation at the assigned neighbours, or at their fallbacks when the neighbours are inactive.
        /// </summary>
        public void UpdateSelectableNavigation()
        {
            var nav = selectable.navigation;
            nav.selectOnLeft = selectOnLeft != null && selectOnLeft.gameObject.activeInHierarchy
                ? selectOnLeft
                : selectOnLeftFallback;
            nav.selectOnRight = selectOnRight != null && selectOnRight.gameObject.activeInHierarchy
                ? selectOnRight
                : selectOnRightFallback;
            selectable.navigation = nav;
        }
    }
}
