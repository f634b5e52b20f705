using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
	[AddComponentMenu(" Comment", -151)]
	public class DeveloperComment : MonoBehaviour
	{
		#pragma warning disable 0414
		[UsedImplicitly, SerializeField] private string comment = string.Empty;
		#pragma warning restore 0414
	}
}
