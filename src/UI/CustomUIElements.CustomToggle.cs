/*
 * Toggle that drops the built-in selectable transition and instead passes its pressed and
 * highlighted state to the required ComponentVisuals every frame.
 */
namespace ObraNex.ENA4.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    #region CustomToggle

    /// <summary>
    /// Custom implementation of the Toggle component.
    /// </summary>
    [RequireComponent(typeof(ComponentVisuals))]
    public class CustomToggle : Toggle
    {
        private ComponentVisuals componentVisuals;

        protected override void Start()
        {
            base.Start();
            // Cleared so the base colour or sprite transition does not run alongside
            // ComponentVisuals.
            transition = Transition.None;
            componentVisuals = GetComponent<ComponentVisuals>();
        }

        private void Update()
        {
            componentVisuals.UpdateVisuals(IsPressed(), IsHighlighted(), false);
        }
    }
    #endregion
}
