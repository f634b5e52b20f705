using TMPro;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
	/// <summary>
	/// Custom text mesh class which sets the text depending on the chocolate count
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(TMP_Text))]
	public class USBrightVendingCurrencyText : MonoBehaviour
	{
		[SerializeField]
		private string textFormat = "¢{0}";

		private TMP_Text textMesh;

		private void Awake()
		{
			textMesh = GetComponent<TMP_Text>();
		}
		/// <summary>
		/// The count is read only on enable, so the text does not update while the object stays
		/// active.
		/// </summary>
		private void OnEnable()
		{
			int chocoCount = Inventory.GetItemCount("item_chocolates");
			textMesh.text = string.Format(textFormat, chocoCount);
		}
	}
}
