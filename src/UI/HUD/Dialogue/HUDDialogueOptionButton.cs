/*
 * Wraps one dialogue option button. Initialize stores the option and sizes the paper button to its
 * text, at least minimumWidth wide, returning the size for layout. Trigger passes the stored
 * option to OnClick if a handler is set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class HUDDialogueOptionButton : MonoBehaviour
	{
		[SerializeField] private Button button;
		[SerializeField] private PaperButtonLayout paperButton;
		private Yarn.Unity.DialogueOption option;

		public System.Action<Yarn.Unity.DialogueOption> OnClick { get; set; }

		public void SetActive(bool value) => gameObject.SetActive(value);
		public void Select() => button.Select();

		public Vector2 Initialize(Yarn.Unity.DialogueOption optionValue, float minimumWidth)
		{
			option = optionValue;
			paperButton.PlayWidthByText(optionValue.Line.Text.Text, false, minimumWidth);
			return paperButton.GetSize();
		}

		public void Trigger() => OnClick?.Invoke(option);

		/// <summary>
		/// Measures any option's text without changing the stored option.
		/// </summary>
		public float GetPreferredWidth(Yarn.Unity.DialogueOption dialogueOption)
		{
			return paperButton.GetPreferredWidth(dialogueOption.Line.Text.Text);
		}
		public void SetButtonInteractable(bool value)
		{
			button.interactable = value;
		}
	}
}
