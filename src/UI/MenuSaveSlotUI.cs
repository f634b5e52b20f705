/*
 * Holds the state the save slots share: whether reset mode is on and which slot, if any, has been
 * submitted. Each change is followed by a Refresh of every child MenuSaveSlot. Reset mode is
 * toggled through two action events built in Awake and swapped on the action emitter. It also
 * turns the background toward the reset color and shows burning particles over a selected,
 * interactable slot. Submitting a slot hands its index to the main menu and then locks the slots
 * through the refreshed state.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI
{
    /// <summary>
    /// Responsible for managing save slot selections
    /// </summary>
    public class MenuSaveSlotUI : MonoBehaviour
    {
        [Header("Particle System")]
        [SerializeField, Required]
        private ParticleSystem resetModeParticleSystem;
        [SerializeField, Required]
        private RectTransform resetModeParticleRect;
        [SerializeField, Required]
        private ParticleSystem resetFinalizedParticleSystem;
        [SerializeField, Required]
        private RectTransform resetFinalizedParticleRect;
        
        [Header("Components")]
        [SerializeField, Required]
        private MainMenu mainMenu;
        [SerializeField, Required]
        private LMirman.Utilities.UI.ActionEmitter toggleResetEmitter;
        [SerializeField, Required]
        private TMP_Text headerTextMesh;
        [Header("Background")]
        [SerializeField, Required]
        private Image backgroundImage;

        [Header("Values")]
        [SerializeField]
        private string standardHeaderText = "Выбрать файл сохранения:";
        [SerializeField]
        private string resetHeaderText = "<color=red>СБРОСИТЬ СОХРАНЕНИЕ:";
        [SerializeField]
        private Color standardBackgroundColor = Color.white;
        [SerializeField]
        private Color resetBackgroundColor = Color.red;

        /// <summary>
        /// -1 means no slot has been submitted. It is set to -1 on enable and changed only by
        /// ExecuteSaveSelection.
        /// </summary>
        public int SelectedSlotIndex { get; private set; }
        public bool IsResetMode { get; private set; }

        private LMirman.Utilities.UI.ActionEmitter.ActionEvent toggleResetOn;
        private LMirman.Utilities.UI.ActionEmitter.ActionEvent toggleResetOff;

        private MenuSaveSlot[] saveSlots;

        private void Awake()
        {
            // Both events are built once, so SetResetMode only swaps which one the emitter shows
            // and never adds listeners again.
            toggleResetOn = new LMirman.Utilities.UI.ActionEmitter.ActionEvent
            {
                name = "Режим сброса",
                onTrigger = new UnityEvent()
            };
            toggleResetOn.onTrigger.AddListener(() => { SetResetMode(true); });
            toggleResetOff = new LMirman.Utilities.UI.ActionEmitter.ActionEvent
            {
                name = "Отменить сброс",
                onTrigger = new UnityEvent()
            };
            toggleResetOff.onTrigger.AddListener(() => { SetResetMode(false); });

            // Includes inactive children. This runs in Awake so the slot list exists before
            // OnEnable refreshes it.
            saveSlots = GetComponentsInChildren<MenuSaveSlot>(true);
        }

        private void Update()
        {
            void UpdateBurningParticles()
            {
                // The emission module is a handle onto the particle system, so setting enabled on
                // this copy changes the system itself.
                var main = resetModeParticleSystem.emission;
                // Emission stays off unless reset mode is on and a selectable, interactable object
                // that is a MenuSaveSlot is currently selected.
                if (!IsResetMode || EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
                {
                    main.enabled = false;
                    return;
                }

                GameObject selected = EventSystem.current.currentSelectedGameObject;
                
                if (!selected.TryGetComponent(out Selectable selectable) ||
                    !selectable.IsInteractable() ||
                    !selected.TryGetComponent(out MenuSaveSlot menuSaveSlot))
                {
                    main.enabled = false;
                    return;
                }
                // Moves the emitter onto the selected slot every frame, so it follows selection
                // changes.
                resetModeParticleRect.anchoredPosition = menuSaveSlot.RectTransform.anchoredPosition;
                main.enabled = true;
            }

            void UpdateBackgroundColor()
            {
                backgroundImage.color =
                    MathExtensions.ExponentialDecay(backgroundImage.color, IsResetMode ? resetBackgroundColor : standardBackgroundColor, 16f, Time.deltaTime, maintainAlpha: false);
            }
            
            UpdateBurningParticles();
            UpdateBackgroundColor();
        }

        private void OnEnable()
        {
            // The background snaps to the standard color instead of easing in from the last
            // frame's color.
            backgroundImage.color = standardBackgroundColor;
            SelectedSlotIndex = -1;
            // This also refreshes every slot, so each time the menu opens it starts with no
            // submission and reset mode off.
            SetResetMode(false);
        }

        /// <summary>
        /// Sets the reset mode for the save slot UI
        /// </summary>
        public void SetResetMode(bool value)
        {
            IsResetMode = value;
            // Action slot 0 offers the opposite of the current mode: leave reset while in it,
            // enter reset otherwise.
            toggleResetEmitter.SetAction(0, value ? toggleResetOff : toggleResetOn);
            RefreshAll();
        }

        private void RefreshAll()
        {
            headerTextMesh.text = IsResetMode ? resetHeaderText : standardHeaderText;

            foreach (MenuSaveSlot slot in saveSlots)
            {
                slot.Refresh();
            }
        }

        /// <summary>
        /// Plays particles at the given screen position
        /// </summary>
        /// <param name="position">Screen position to play particles at</param>
        public void PlayResetParticles(Vector2 position)
        {
            resetFinalizedParticleRect.anchoredPosition = position;
            // Stop and Clear before Play restart the burst from nothing, even if an earlier burst
            // is still running.
            resetFinalizedParticleSystem.Stop();
            resetFinalizedParticleSystem.Clear();
            resetFinalizedParticleSystem.Play();
        }
        
        /// <summary>
        /// Requests a save dependent on the save slot index
        /// </summary>
        public void ExecuteSaveSelection(int index)
        {
            // The transition starts before the index is stored and the slots are refreshed, so the
            // slots react to the new state after the request is made.
            mainMenu.TransitionThenContinueSave(index);
            SelectedSlotIndex = index;
            RefreshAll();
        }
    }
}
