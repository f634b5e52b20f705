/*
 * Keeps a shared set of input actions that contexts add and remove through static calls, and lays
 * them out as a pool of glyph objects. Static changes only raise a dirty flag. The next Update of
 * the live guide then rebuilds the whole list once. Input preference changes raise the same flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDInputGuide : MonoBehaviour {
        /// <summary>
        /// A HashSet, so an action added by two contexts is stored once, and a single RemoveContext
        /// for it removes it for both. Enumeration order, and with it glyph order, is the set's
        /// order, not insertion order.
        /// </summary>
        private static readonly HashSet<InputGuide.InputAction> Candidates = new HashSet<InputGuide.InputAction>();
        private static bool isDirty;
        private readonly List<HUDInputGuideGlyph> glyphs = new List<HUDInputGuideGlyph>();

        [SerializeField] private GameObject inputTemplate;

        public static void AddContext(List<InputGuide.InputAction> actions) {
            foreach (InputGuide.InputAction action in actions) {
                Candidates.Add(action);
            }

            SetDirty();
        }

        public static void RemoveContext(List<InputGuide.InputAction> actions) {
            foreach (InputGuide.InputAction action in actions) {
                Candidates.Remove(action);
            }

            SetDirty();
        }

        public static void SetDirty() {
            isDirty = true;
        }

        private void Awake() {
            Preferences.LatePreferencesUpdated += PreferencesOnLatePreferencesUpdated;
        }

        /// <summary>
        /// Several Add/RemoveContext calls in one frame collapse into one rebuild here.
        /// </summary>
        private void Update() {
            if (isDirty) {
                UpdateUI();
                isDirty = false;
            }
        }

        private void OnDestroy() {
            Preferences.LatePreferencesUpdated -= PreferencesOnLatePreferencesUpdated;
            // Clearing the static set stops actions gathered during this guide's lifetime from
            // carrying over to the next guide.
            Candidates.Clear();
        }

        private static void PreferencesOnLatePreferencesUpdated(PreferenceCategory category) {
            if (category.HasFlag(PreferenceCategory.Input)) {
                SetDirty();
            }
        }

        /// <summary>
        /// Hides every pooled glyph first, so glyphs past the new count stay hidden. SetDisplay
        /// then re-activates each reused glyph according to its action.
        /// </summary>
        private void UpdateUI() {
            foreach (HUDInputGuideGlyph glyph in glyphs) {
                glyph.gameObject.SetActive(false);
            }

            int index = 0;
            foreach (InputGuide.InputAction action in Candidates) {
                HUDInputGuideGlyph glyph = GetGlyph(index);
                glyph.SetDisplay(action);

                ++index;
            }
        }

        private HUDInputGuideGlyph GetGlyph(int index) {
            // Grows the pool just far enough for index. For example, with 2 glyphs and index 3,
            // two copies of inputTemplate are created.
            while (glyphs.Count <= index) {
                GameObject created = Instantiate(inputTemplate, transform);
                glyphs.Add(created.GetComponent<HUDInputGuideGlyph>());
            }

            return glyphs[index];
        }
    }
}
