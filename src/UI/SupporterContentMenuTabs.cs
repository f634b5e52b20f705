/*
 * Adds tab-style paging to the SupporterContentMenu on the same object. Each frame it reads player
 * 0's repeating previous and next buttons through Rewired and moves the menu one collection back
 * or forward. It ignores those buttons while UIFunctions.IsFocused is true. On each
 * CollectionChanged event it shows the left and right tab glyphs only when a neighbouring
 * collection exists. Paging past either end does nothing.
 */
using LMirman.Utilities;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using Rewired;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(SupporterContentMenu))]
    public class SupporterContentMenuTabs : MonoBehaviour
    {
        private const int NextAction = 38;
        private const int PreviousAction = 39;

        [BoxGroup("Components")]
        [SerializeField] private GameObject leftTabGlyph;
        [BoxGroup("Components")]
        [SerializeField] private GameObject rightTabGlyph;

        private SupporterContentMenu contentMenu;
        private Player player;

        /// <summary>
        /// Both checks are false while no collection set is loaded, which disables paging and hides
        /// both glyphs.
        /// </summary>
        private bool HasPrevious => contentMenu.CollectionSet != null && contentMenu.CollectionSet.Collections.InBounds(contentMenu.Index - 1);
        private bool HasNext => contentMenu.CollectionSet != null && contentMenu.CollectionSet.Collections.InBounds(contentMenu.Index + 1);

        private void Awake()
        {
            contentMenu = GetComponent<SupporterContentMenu>();
            player = ReInput.players.GetPlayer(0);
            // The glyphs are refreshed only from this event handler, so they stay in their scene
            // state until the first change is raised.
            contentMenu.CollectionChanged += ContentMenuOnCollectionChanged;
        }

        private void Update()
        {
            // Previous is tested first, so if both buttons repeat in the same frame only the
            // previous page loads.
            if (player.GetButtonRepeating(PreviousAction) && !UIFunctions.IsFocused)
            {
                LoadPrevious();
            }
            else if (player.GetButtonRepeating(NextAction) && !UIFunctions.IsFocused)
            {
                LoadNext();
            }
        }

        /// <summary>
        /// Public so UI buttons can call it; it uses the same bounds guard as the keyboard and
        /// gamepad path.
        /// </summary>
        public void LoadPrevious()
        {
            if (!HasPrevious) return;
            contentMenu.LoadCollection(contentMenu.Index - 1);
        }

        public void LoadNext()
        {
            if (!HasNext) return;
            contentMenu.LoadCollection(contentMenu.Index + 1);
        }

        private void ContentMenuOnCollectionChanged()
        {
            leftTabGlyph.SetActive(HasPrevious);
            rightTabGlyph.SetActive(HasNext);
        }
    }
}
