using UnityEngine;

namespace ObraNex.ENA4
{
	/// <summary>
	/// The order value -150 sorts this entry just after the plain comment at -151.
	/// </summary>
	[AddComponentMenu(" TODO Comment", -150)]
	public class DeveloperTodo : DeveloperComment { }
}
