/*
 * Reflects whether one Tab of a TabGroup is the active one, raises TabActiveStateEvaluated on each
 * evaluation, and on click asks the group to switch to its tab by key.
 */
using System;
using JetBrains.Annotations;
using LMirman.Utilities.UI;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI {
    [PublicAPI]
    public class TabButton : MonoBehaviour, IPointerClickHandler {
        [SerializeField] [Required] private TabGroup tabGroup;
        [SerializeField] [Required] private Tab tab;

        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event Action<bool> TabActiveStateEvaluated = _ => { };
        
        public string Key => tab.Key;
        
        public bool IsActive { get; private set; }

        [CanBeNull] private ComponentVisuals componentVisuals;

        /// <summary>
        /// Falls back to a parent TabGroup when none is assigned; without one the component removes
        /// itself. The subscription lasts until OnDestroy, so the state keeps following the group
        /// while disabled.
        /// </summary>
        private void Awake() {
            if (tabGroup == null) {
                tabGroup = GetComponentInParent<TabGroup>();
            }

            if (tabGroup != null) {
                tabGroup.ItemChanged += TabGroup_TabChanged;
            } else {
                Destroy(this);
            }

            componentVisuals = GetComponent<ComponentVisuals>();
        }

        private void OnEnable() {
            // Evaluating on every enable gives listeners a state even when no change event
            // follows.
            SetIsActive(tabGroup.CurrentItem == tab);
        }

        private void Update() {
            if (componentVisuals != null) {
                // Optional visuals; when present they are driven from IsActive every frame.
                componentVisuals.UpdateVisuals(IsActive, false, IsActive);
            }
        }

        private void OnDestroy() {
            if (tabGroup != null) {
                tabGroup.ItemChanged -= TabGroup_TabChanged;
            }
        }

        private void TabGroup_TabChanged(Tab newTab) {
            SetIsActive(tab == newTab);
        }
        
        private void SetIsActive(bool value) {
            IsActive = value;
            TabActiveStateEvaluated(value);
        }

        public void OnPointerClick(PointerEventData eventData) {
            tabGroup.SetActiveItem(Key);
        }
    }
}
