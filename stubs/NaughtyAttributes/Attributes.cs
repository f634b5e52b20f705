// Stand-in for NaughtyAttributes (editor inspector attributes): they do nothing at run time.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class RequiredAttribute : Attribute
	{
		/// <summary>
		/// The message is discarded here. NaughtyAttributes' RequiredAttribute keeps it as Message
		/// for its validation warning.
		/// </summary>
		public RequiredAttribute(string message = null)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class BoxGroupAttribute : Attribute
	{
		public BoxGroupAttribute(string name = "")
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class FoldoutAttribute : Attribute
	{
		public FoldoutAttribute(string name)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class ShowIfAttribute : Attribute
	{
		public ShowIfAttribute(string condition)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class HideIfAttribute : Attribute
	{
		public HideIfAttribute(string condition)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class EnableIfAttribute : Attribute
	{
		public EnableIfAttribute(string condition)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class DisableIfAttribute : Attribute
	{
		public DisableIfAttribute(string condition)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class LabelAttribute : Attribute
	{
		public LabelAttribute(string label)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class AllowNestingAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class MinMaxSliderAttribute : Attribute
	{
		/// <summary>
		/// Both limits are dropped here. The library's attribute keeps them as MinValue and
		/// MaxValue and is a PropertyAttribute, so the inspector draws a slider; this one derives
		/// only from Attribute.
		/// </summary>
		public MinMaxSliderAttribute(float minValue, float maxValue)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class MinValueAttribute : Attribute
	{
		public MinValueAttribute(float minValue)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class MaxValueAttribute : Attribute
	{
		public MaxValueAttribute(float maxValue)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class ValidateInputAttribute : Attribute
	{
		public ValidateInputAttribute(string callbackName, string message = null)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class DropdownAttribute : Attribute
	{
		public DropdownAttribute(string valuesName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class AnimatorParamAttribute : Attribute
	{
		public AnimatorParamAttribute(string animatorName)
		{
		}

		public AnimatorParamAttribute(string animatorName, AnimatorControllerParameterType animatorParamType)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class ResizableTextAreaAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class ShowAssetPreviewAttribute : Attribute
	{
		public ShowAssetPreviewAttribute(int width = 64, int height = 64)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class SceneAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class ShowNativePropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ButtonAttribute : Attribute
	{
		/// <summary>
		/// The text is ignored here. In NaughtyAttributes it is kept as Text and shown on the
		/// button in place of the method name.
		/// </summary>
		public ButtonAttribute(string text = null)
		{
		}
	}
}
