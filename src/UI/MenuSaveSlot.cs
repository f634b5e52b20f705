/*
 * Drives one save slot button in the save selection menu. Refresh reads the slot's save with
 * SaveFile.PeekSave and fills in the location, preview sprite, play time, slot number and save
 * age; with no save it shows an empty slot with a plus sign. Update eases scale and colors each
 * frame toward targets drawn from this slot's data and the shared MenuSaveSlotUI state, dimming
 * slots that are empty during reset mode or that lost to another slot's submission. SelectSave
 * routes a press to reset, create, a finished-game notice or loading, and the confirmation windows
 * call back into ResetSave or ExecuteSaveSelection. MenuSaveSlotUI calls Refresh on every slot
 * whenever its mode or selection changes.
 */
using System;
using System.Text;
using FMODUnity;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Responsible for UI components of one save slot
    /// </summary>
    public class MenuSaveSlot : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [Header("Properties")]
        [SerializeField, Range(0, 2)]
        private int index;
        
        [Header("Components")]
        [SerializeField, Required]
        private MenuSaveSlotUI saveSlotUI;
        [SerializeField, Required]
        private Button button;
        [Header("Text")]
        [SerializeField, Required]
        private TMP_Text locationTextMesh;
        [SerializeField, Required]
        private TMP_Text descriptionText;

        [SerializeField]
        private Color backgroundColor = new Color(0.25f, 0.25f, 0.25f);

        [Header("Border")]
        [SerializeField, Required]
        private Image borderImage;
        /// <summary>
        /// These button color sets are swapped in by Refresh: one for the submitted slot, one for a
        /// filled slot, one for an empty slot and one for a filled slot in reset mode.
        /// </summary>
        [Header("Has Selected Border")]
        [SerializeField]
        private ColorBlock hasSelectedBlock;
        [Header("Select Border")]
        [SerializeField]
        private ColorBlock selectSaveBlock;
        [Header("New Save Border")]
        [SerializeField]
        private ColorBlock newSaveBlock;
        [Header("Reset Border")]
        [SerializeField]
        private ColorBlock resetSaveBlock;

        [Header("Background")]
        [SerializeField, Required]
        private Image backgroundImage;

        [Header("Frame")]
        [SerializeField, Required]
        [Tooltip("The inside frame of the button")]
        private Image frameImage;

        [Header("Preview")]
        [SerializeField, Required]
        private Image previewImage;

        [SerializeField]
        private Sprite noDataImage;

        [SerializeField, Range(0.042f, 2f)]
        private float selectSequenceFrameTime = 0.25f;
        
        [SerializeField]
        private Sprite[] noDataSelectSequence;
        [SerializeField]
        private Sprite[] introSelectSequence;
        [SerializeField]
        private Sprite[] lonelyDoorSelectSequence;
        [SerializeField]
        private Sprite[] crowdDoorSelectSequence;
        [SerializeField]
        private Sprite[] horseDoorSelectSequence;
        
        /// <summary>
        /// Follows event system selection through OnSelect and OnDeselect. Update uses it only to
        /// pick the 1.05 scale target.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// True when MenuSaveSlotUI.SelectedSlotIndex equals this slot's index; set by Refresh.
        /// </summary>
        private bool hasSubmitSlot;
        /// <summary>
        /// Set by Refresh from whether PeekSave found data. Update reads it for the hidden check
        /// and the color goals.
        /// </summary>
        private bool hasData;
        
        public RectTransform RectTransform { get; private set; }

        private Graphic[] graphics;
        /// <summary>
        /// Animation frames that cycle on the preview only after this slot is submitted; Refresh
        /// picks them by chapter.
        /// </summary>
        private Sprite[] selectSequence;
        
        private static readonly Color HiddenColor = new Color(0.2f, 0.2f, 0.2f);
        private const float HiddenColorScale = 0.2f;
        private static readonly Color FrameNoDataColor = new Color(0.8f, 0.8f, 0.8f);
        private const float HasDataColorScale = 0.8f;
        
        private const float DecayFactor = 20f;

        private readonly StringBuilder descriptionBuilder = new StringBuilder();

        private void Awake()
        {
            // Gives Update a sequence to use before the first Refresh runs.
            selectSequence = noDataSelectSequence;
            RectTransform = GetComponent<RectTransform>();
        }

        private void OnEnable()
        {
            // Restores the unhidden look at once, so reopening the menu does not ease in from the
            // colors left when it closed.
            transform.localScale = Vector3.one;

            locationTextMesh.color = Color.white;
            descriptionText.color = Color.white;
            previewImage.color = Color.white;
            frameImage.color = Color.white;
            backgroundImage.color = backgroundColor;
            selectSaveBlock.colorMultiplier = 1f;

            // Selection events may have been missed while the slot was disabled, so the flag is
            // read from the current selection instead.
            isSelected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        }

        private void Update()
        {
            // A slot is hidden when it is empty during reset mode, since it has nothing to reset,
            // or when another slot has already been submitted.
            bool shouldBeHidden = (!hasData && saveSlotUI.IsResetMode) || (saveSlotUI.SelectedSlotIndex >= 0 && !hasSubmitSlot);
            // Scale target is 0.9 when hidden, otherwise 1.05 when selected, otherwise 1.
            transform.localScale =
                MathExtensions.ExponentialDecay(
                    transform.localScale,
                    shouldBeHidden
                        ? Vector3.one * 0.9f
                        : isSelected ? Vector3.one * 1.05f : Vector3.one,
                    DecayFactor,
                    Time.deltaTime);

            locationTextMesh.color = MathExtensions.ExponentialDecay(locationTextMesh.color, shouldBeHidden ? HiddenColor : Color.white, DecayFactor, Time.deltaTime, maintainAlpha: false);
            descriptionText.color = MathExtensions.ExponentialDecay(descriptionText.color, shouldBeHidden ? HiddenColor : Color.white, DecayFactor, Time.deltaTime, maintainAlpha: false);
            previewImage.color = MathExtensions.ExponentialDecay(previewImage.color, shouldBeHidden ? HiddenColor : Color.white, DecayFactor, Time.deltaTime, maintainAlpha: false);

            borderImage.color = MathExtensions.ExponentialDecay(previewImage.color, shouldBeHidden ? HiddenColor : Color.white, DecayFactor, Time.deltaTime, maintainAlpha: false);

            Color goalFrameColor = shouldBeHidden ? HiddenColor : (hasData ? Color.white : FrameNoDataColor);
            frameImage.color =
                MathExtensions.ExponentialDecay(frameImage.color, goalFrameColor, DecayFactor, Time.deltaTime, maintainAlpha: false);

            // Multiplying a Color scales alpha as well. Example: with the default gray of 0.25,
            // the goal is 0.05 with alpha 0.2 when hidden, 0.2 with alpha 0.8 for a filled slot,
            // and 0.25 for an empty one.
            Color goalBackgroundColor = shouldBeHidden ? backgroundColor * HiddenColorScale : (hasData ? backgroundColor * HasDataColorScale : backgroundColor);
            backgroundImage.color =
                MathExtensions.ExponentialDecay(backgroundImage.color, goalBackgroundColor, DecayFactor, Time.deltaTime, maintainAlpha: false);

            if (hasSubmitSlot)
            {
                // ExecuteSaveSelection sets the multiplier to 3. This line eases it back toward 1
                // and writes the block into the button every frame, which gives a bright flash
                // that fades.
                hasSelectedBlock.colorMultiplier =
                    MathExtensions.ExponentialDecay(hasSelectedBlock.colorMultiplier, 1f, 3f, Time.deltaTime);
                button.colors = hasSelectedBlock;
                previewImage.sprite = GetSequenceFrame(selectSequence);
            }

            // The frame index is elapsed level time divided by frame time, wrapped by the sequence
            // length. Example: at 1.3 seconds, with 0.25 per frame and 4 sprites, floor(5.2) is 5,
            // and 5 mod 4 picks sprite 1.
            Sprite GetSequenceFrame(Sprite[] sequence) => sequence[Mathf.FloorToInt(Time.timeSinceLevelLoad / selectSequenceFrameTime) % sequence.Length];
        }

        /// <summary>
        /// Refreshes UI data display
        /// </summary>
        public void Refresh()
        {
            // The index stays -1 until a slot is submitted; MenuSaveSlotUI sets it to -1 on
            // enable.
            bool anyNotSelected = saveSlotUI.SelectedSlotIndex < 0;
            hasSubmitSlot = saveSlotUI.SelectedSlotIndex == index;

            SaveFileData data = SaveFile.PeekSave(index);

            if (data == null)
            {
                hasData = false;
                
                // An empty slot cannot be pressed during reset mode or once any slot has been
                // submitted.
                button.interactable = !saveSlotUI.IsResetMode && anyNotSelected;
                button.colors = hasSubmitSlot ? hasSelectedBlock : newSaveBlock;
                
                locationTextMesh.text = string.Empty;
                descriptionText.text = $"\n\n<b><size=150%>+</size></b>";
                previewImage.sprite = noDataImage != null ? noDataImage : SceneMetadataLookup.DefaultData.GetInformation().ScenePreview;
                selectSequence = noDataSelectSequence;
                return;
            }

            hasData = true;
            
            button.colors = hasSubmitSlot ? hasSelectedBlock : saveSlotUI.IsResetMode ? resetSaveBlock : selectSaveBlock;
            
            bool finished = data.GameState.HasCompletedGame;
            // A finished save looks up metadata and information with an empty scene name and
            // entrance, not with its saved destination.
            SceneMetadata metadata = SceneMetadataLookup.GetMetadataOrDefault(!finished ? data.GameState.GetDestinationScene() : string.Empty);
            SceneMetadata.Information info = metadata.GetInformation(!finished ? data.GameState.SavedSceneEntrance : string.Empty);

            // A filled slot stays pressable in reset mode so that it can be reset, but not after
            // any slot is submitted.
            button.interactable = anyNotSelected;
            previewImage.sprite = info.ScenePreview;
            
            Sprite[] sequence;
            // The chapter picks the animation shown once the slot is submitted. Other, and any
            // chapter not listed here, fall back to the empty-slot sequence.
            switch (metadata.ChapterValue)
            {
                case SceneMetadata.Chapter.Intro:
                    sequence = introSelectSequence;
                    break;
                case SceneMetadata.Chapter.LonelyDoor:
                    sequence = lonelyDoorSelectSequence;
                    break;
                case SceneMetadata.Chapter.CrowdDoor:
                    sequence = crowdDoorSelectSequence;
                    break;
                case SceneMetadata.Chapter.HorseDoor:
                    sequence = horseDoorSelectSequence;
                    break;
                case SceneMetadata.Chapter.Other:
                default:
                    sequence = noDataSelectSequence;
                    break;
            }
            selectSequence = sequence;

            locationTextMesh.text = info.DisplayName.ToUpper();
            
            descriptionBuilder.Clear();
            // The player's preferences decide which timer is shown.
            SaveDataPlayerTimer.Category timerCategory = Preferences.Current.player.saveTimeDisplay;
            TimeSpan elapsed = TimeSpan.FromSeconds(data.Timer.GetTimeElapsed(timerCategory));
            // Hours come from the floored total, so play time longer than a day keeps counting up.
            // Example: 90125 seconds gives TotalHours 25.03, which shows as 25 hours, 2 minutes, 5
            // seconds rather than 1 hour.
            descriptionBuilder.AppendFormat("{0}час. {1}мин. {2}сек.\n", (int)Math.Floor(elapsed.TotalHours), elapsed.Minutes, elapsed.Seconds);
            switch (timerCategory)
            {
                case SaveDataPlayerTimer.Category.ИгровоеВремя:
                    descriptionBuilder.Append($"(ИГРОВОЕ ВРЕМЯ)\n");
                    break;
                case SaveDataPlayerTimer.Category.РеальноеВремя:
                    descriptionBuilder.Append($"-\n");
                    break;
                case SaveDataPlayerTimer.Category.Симуляция:
                    descriptionBuilder.Append($"(ФИЗИЧЕСКОЕ ВРЕМЯ)\n");
                    break;
                default:
                    descriptionBuilder.Append($"(???)\n");
                    throw new ArgumentOutOfRangeException();
            }
            // The slot number follows at a larger size, shown counting from one.
            descriptionBuilder.Append("<size=90>");
            descriptionBuilder.Append(index + 1);
            descriptionBuilder.Append("</size>\n");
            descriptionBuilder.Append('\n');
            // The age of the save, measured against local now, picks one of the forms below.
            TimeSpan timeSince = (DateTimeOffset.Now - data.Metadata.SavedTime);
            descriptionBuilder.Append("<size=30>");
            // A save time in the future gives negative ticks and falls back to the plain date.
            if (timeSince.Ticks < 0)
            {
                descriptionBuilder.AppendFormat("{0:yyyy-MM-dd}\n", data.Metadata.SavedTime);
            } else if (timeSince.TotalMinutes < 60)
            {
                // Under an hour shows minutes with a floor of 1, so a save 30 seconds old reads 1.
                descriptionBuilder.AppendFormat("{0} мин.{1} назад\n", Mathf.Max(timeSince.Minutes, 1), timeSince.Minutes > 1 ? "" : "");
            }
            else if (timeSince.TotalHours < 24)
            {
                descriptionBuilder.AppendFormat("{0} час.{1} назад\n", timeSince.Hours, timeSince.Hours > 1 ? "" : "");
            }
            else if (timeSince.TotalDays < 7)
            {
                descriptionBuilder.AppendFormat("{0} дн.{1} назад\n", timeSince.Days, timeSince.Days > 1 ? "" : "");
            }
            else
            {
                descriptionBuilder.AppendFormat("{0:yyyy-MM-dd}\n", data.Metadata.SavedTime);
            }
            descriptionBuilder.Append("</size>");

            descriptionText.text = descriptionBuilder.ToString();
        }

        /// <summary>
        /// A selection event that requests a save initiation
        /// </summary>
        public void SelectSave()
        {
            // Reset mode is checked before everything else, so even a finished save can be reset.
            if (saveSlotUI.IsResetMode)
            {
                RequestResetSave();
                return;
            }

            // Reads the save again here instead of reusing the state from the last Refresh.
            SaveFileData data = SaveFile.PeekSave(index);

            if (data == null)
            {
                RequestCreateSave();
                return;
            }

            // A completed game cannot be continued; the player only gets a notice whose buttons do
            // nothing.
            if (data.GameState.HasCompletedGame)
            {
                NotifyFinishedSave();
                return;
            }
            
            ExecuteSaveSelection();
        }

        private void RequestCreateSave()
        {
            UIFunctions.CreateConfirmationWindow(new ConfirmationWindow.Request(
                ExecuteSaveSelection,
                () => { },
                "Начать новое сохранение?",
                $"Создать новый файл сохранения?",
                "Создать",
                "Отменить"
            ), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }

        private void RequestResetSave()
        {
            UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(
                ResetSave,
                () => { },
                "Сбросить файл сохранения?",
                $"Вы уверены, что хотите <color=#FF5C5C>сбросить</color> файл сохранения #{index + 1}?" + $"\n\n" + $"<i><color=#F8DE7E>Это действие необратимо.</color><i>",
                "<color=#FF5C5C>Сбросить</color>",
                "Отменить",
                holdSeconds: 2.5f
            ), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }

        private void NotifyFinishedSave()
        {
            UIFunctions.CreateConfirmationWindow(new ENAConfirmationWindow.CustomRequest(
                delegate { }, 
                delegate { },
                "Сохранение завершено",
                "В этом сохранении достигнут весь доступный контент." + $"\n\n" +
                $"Пожалуйста, сбросьте файл сохранения, чтобы перезапустить игру, или вернитесь позже, когда сможете исследовать больше.",
                "Понятно",
                string.Empty,
                holdSeconds: 0f
            ), Resources.Load<GameObject>("UI/Confirmation Window"), GetComponentInParent<Canvas>());
        }

        private void ExecuteSaveSelection()
        {
            // An immediate pop and flash that Update then eases down. The flash only shows after
            // the parent's refresh marks this slot as submitted.
            transform.localScale = Vector3.one * 1.05f;
            hasSelectedBlock.colorMultiplier = 3f;
            // The parent starts the transition, stores this index and refreshes all slots, which
            // dims the other slots and locks every button.
            saveSlotUI.ExecuteSaveSelection(index);
        }

        private void ResetSave()
        {
            SaveFile.DeleteSave(index);
            // Particles are placed at the slot's anchored position before reset mode is turned
            // off.
            saveSlotUI.PlayResetParticles(RectTransform.anchoredPosition);
            // Leaving reset mode refreshes every slot, this one included, so it now shows as
            // empty.
            saveSlotUI.SetResetMode(false);
            Refresh();
        }

        public void OnSelect(BaseEventData eventData)
        {
            isSelected = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            isSelected = false;
        }
    }
}
