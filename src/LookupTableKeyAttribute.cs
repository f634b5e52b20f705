/*
 * Property attribute that carries a type and a resource path for a serialized key field. The
 * parameterless form leaves the type null and the path empty.
 */
using System;
using UnityEngine;

namespace ObraNex.ENA4
{
	public class LookupTableKeyAttribute : PropertyAttribute
	{
		public readonly Type type;
		public readonly string resourcePath;

		public LookupTableKeyAttribute()
		{
			type = null;
			resourcePath = string.Empty;
		}
		
		public LookupTableKeyAttribute(Type type, string resourcePath)
		{
			this.type = type;
			this.resourcePath = resourcePath;
		}
	}
}
