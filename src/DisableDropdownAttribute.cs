/*
 * Property attribute with no data of its own, used only to mark serialized fields.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
	public class DisableDropdownAttribute : PropertyAttribute
	{

	}
}
