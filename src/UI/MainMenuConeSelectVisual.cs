/*
 * Shows a highlight that follows whichever MainMenuConeSelectable the EventSystem has selected.
 * Each frame it fades toward visible when such a selection exists and toward hidden otherwise. It
 * also eases its position and width toward the last selected item while keeping its own height.
 * ConfettiTransitionToPanel fires the Select trigger on every animator, waits confettiDuration,
 * then asks the panel group to transition. The panel's input is blocked during that wait.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObraNex.ENA4.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MainMenuConeSelectVisual : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private Animator[] animators;
        [SerializeField, NaughtyAttributes.Required] private CanvasGroup panelCanvasGroup;
        [SerializeField, NaughtyAttributes.Required] private MainMenuPanelGroup mainMenuPanelGroup;
        
        [Header("Values")]
        [SerializeField, Range(1f, 64f)] private float alphaChangeRate = 16;
        [SerializeField, Range(1f, 64f)] private float positionChangeRate = 16;
        [SerializeField] private float padding = 250;
        [SerializeField, Min(0)] private float confettiDuration = 0.5f;
        
        private static readonly int SelectAnimID = Animator.StringToHash("Select");
        
        private float alphaT;
        private bool isTransitioning;
        private CanvasGroup canvasGroup;
        private MainMenuConeSelectable lastSelectable;
        
        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        /// <summary>
        /// Each time it is enabled, the highlight starts fully visible and clears the transition
        /// flag.
        /// </summary>
        private void OnEnable()
        {
            alphaT = 1;
            isTransitioning = false;
        }
        
        private void Update()
        {
            panelCanvasGroup.interactable = !isTransitioning;
            bool targetAlphaT = TryGetCurrentSelectable(out MainMenuConeSelectable selectable);
            // The last selectable is kept so the highlight stays in place while fading out after
            // selection moves elsewhere.
            if (targetAlphaT) lastSelectable = selectable;
            // At the default rate of 16, a full fade takes 1/16 s; the alpha is squared below.
            alphaT = Mathf.MoveTowards(alphaT, targetAlphaT ? 1 : 0, Time.deltaTime * alphaChangeRate);
            
            canvasGroup.alpha = Mathf.Clamp01(alphaT * alphaT);
            
            if (lastSelectable != null)
            {
                Vector2 targetPosition = lastSelectable.RectTransform.anchoredPosition;
                // Width is the text's preferred width plus padding, so 300 px of text gives 550
                // with the default 250.
                Vector2 targetSize = new Vector2(lastSelectable.PreferredWidth + padding, rectTransform.sizeDelta.y);
                
                rectTransform.sizeDelta = rectTransform.sizeDelta.ExponentialDecay(targetSize, positionChangeRate, Time.deltaTime);
                rectTransform.anchoredPosition = rectTransform.anchoredPosition.ExponentialDecay(targetPosition, positionChangeRate, Time.deltaTime);
            }
        }

        public void ConfettiTransitionToPanel(string key)
        {
            if (!isTransitioning)
            {
                StartCoroutine(ConfettiTransition(key));
            }
        }

        private IEnumerator ConfettiTransition(string key)
        {
            isTransitioning = true;
            foreach (Animator animator in animators)
            {
                animator.SetTrigger(SelectAnimID);
            }
            yield return new WaitForSeconds(confettiDuration);
            mainMenuPanelGroup.TransitionToPanel(key);
            isTransitioning = false;
        }
        
        /// <summary>
        /// Returns false when there is no EventSystem, nothing is selected, or the selected object
        /// lacks the component.
        /// </summary>
        private static bool TryGetCurrentSelectable(out MainMenuConeSelectable coneSelectable)
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
            {
                return EventSystem.current.currentSelectedGameObject.TryGetComponent<MainMenuConeSelectable>(out coneSelectable);
            }

            coneSelectable = null;
            return false;
        }
    }
}
