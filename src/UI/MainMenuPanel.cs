/*
 * A UIGroupItem for one main menu screen that exposes per-panel settings: border layout, back
 * button visibility and position, emoji locations and the parent panel used for returning.
 * Activating the panel enables its GameObject, selects initialSelectable on the current
 * EventSystem if one is set, and invokes onSetActive. OnReturn moves the given MainMenuPanelGroup
 * to the parent panel, either immediately or with a transition.
 */
using JetBrains.Annotations;
using LMirman.Utilities.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ObraNex.ENA4.UI
{
    public class MainMenuPanel : UIGroupItem
    {
        [Header("Panel Options")]
        [SerializeField]
        [Tooltip("An optional selectable component to select on the event system when this panel is set active.")]
        private GameObject initialSelectable;
        
        [SerializeField]
        [Tooltip("The panel to set active when this panel is cancelled. If no parent is defined, the ability to return out of this panel is disabled.")]
        private MainMenuPanel parentPanel;

        [SerializeField]
        [Tooltip("When true pressing ESC will immediately change to the parent panel rather than transitioning.")]
        private bool immediatelyReturn;

        [SerializeField] private float backButtonPosition = -350;
        [SerializeField] private bool showBackButton;

        [SerializeField] private MainMenuEmojiLocation[] emojiLocations = new MainMenuEmojiLocation[2];

        [Header("Main Menu Panel Layout")]
        [SerializeField] private MainMenuBorders.Layout borderLayout;
        public MainMenuBorders.Layout Layout => borderLayout;

        [Header("Main Menu Panel Event")]
        [SerializeField] private UnityEvent onSetActive = new UnityEvent();

        public MainMenuPanel ParentPanel => parentPanel;

        public bool ShowBackButton => showBackButton;

        public float BackButtonPosition => backButtonPosition;

        public override void SetActive(bool value)
        {
            // Deactivation only disables the GameObject; the selection and the event happen on
            // activation alone.
            gameObject.SetActive(value);

            if (value && initialSelectable != null)
            {
                EventSystem.current.SetSelectedGameObject(initialSelectable);
            }

            if (value)
            {
                onSetActive.Invoke();
            }
        }
        
        public void OnReturn(MainMenuPanelGroup group)
        {
            // With no parent panel a return request does nothing, which is how returning out of a
            // panel is disabled.
            if (ParentPanel)
            {
                if (immediatelyReturn)
                {
                    group.SetPanelImmediately(ParentPanel.Key);
                }
                else
                {
                    group.TransitionToPanel(ParentPanel.Key);
                }
            }
        }

        [CanBeNull]
        public MainMenuEmojiLocation GetEmojiAtIndex(int index)
        {
            // Indexes at or past the end of the array map to null. The default array holds two
            // slots, and their entries may themselves be null.
            if (index >= emojiLocations.Length)
            {
                return null;
            }
            return emojiLocations[index];
        }
    }
}
