// Stand-in for Object.Instantiate (UnityEngine): copies a hierarchy and its serialized fields, remapping inner references.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		private sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public bool Equals(Object x, Object y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(Object obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			if (Object.IsNull(parent))
			{
				parent = null;
			}
			if (original is ScriptableObject scriptable)
			{
				ScriptableObject copy = ScriptableObject.CreateUninitialized(scriptable.GetType());
				SerializedFields.CopyFields(scriptable, copy, null, 0);
				copy.name = scriptable.name + "(Clone)";
				copy.hideFlags = scriptable.hideFlags;
				EngineHost.AwakeScriptable(copy);
				return copy;
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = (Object)SerializedFields.CreateObject(original.GetType());
				SerializedFields.CopyFields(original, copy, null, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(new ReferenceComparer());
			List<Component> sourceComponents = new List<Component>();
			GameObject root = CloneTree(source, map, sourceComponents);
			foreach (Component component in sourceComponents)
			{
				SerializedFields.CopyFields(component, map[component], map, 0);
			}
			root.name = source.name + "(Clone)";

			Transform rootTransform = root.m_Transform;
			Transform sourceTransform = source.m_Transform;
			SceneData scene = parent != null ? parent.m_GameObject.m_Scene : SceneManager.ActiveData;
			bool template = parent != null && parent.m_GameObject.m_IsTemplate;
			EngineHost.SetSceneOfTree(root, scene, template);
			if (parent != null)
			{
				rootTransform.m_Parent = parent;
				parent.m_Children.Add(rootTransform);
				if (hasPose)
				{
					rootTransform.position = position;
					rootTransform.rotation = rotation;
				}
				else if (worldPositionStays)
				{
					rootTransform.position = sourceTransform.position;
					rootTransform.rotation = sourceTransform.rotation;
				}
			}
			else
			{
				EngineHost.AddRoot(root);
				if (hasPose)
				{
					rootTransform.m_LocalPosition = position;
					rootTransform.m_LocalRotation = rotation;
				}
				else if ((object)sourceTransform.m_Parent != null)
				{
					rootTransform.m_LocalPosition = sourceTransform.position;
					rootTransform.m_LocalRotation = sourceTransform.rotation;
					rootTransform.m_LocalScale = sourceTransform.lossyScale;
				}
			}
			rootTransform.OnParentChanged();
			EngineHost.RefreshTree(root);
			return original is GameObject ? (Object)root : map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<Component> sourceComponents)
		{
			GameObject clone = new GameObject(source.name, true);
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.hideFlags = source.hideFlags;
			map[source] = clone;

			Transform sourceTransform = source.m_Transform;
			if (sourceTransform.GetType() != typeof(Transform))
			{
				clone.AddComponent(sourceTransform.GetType());
				sourceComponents.Add(sourceTransform);
			}
			Transform transform = clone.m_Transform;
			transform.m_LocalPosition = sourceTransform.m_LocalPosition;
			transform.m_LocalRotation = sourceTransform.m_LocalRotation;
			transform.m_LocalScale = sourceTransform.m_LocalScale;
			map[sourceTransform] = transform;

			foreach (Component component in source.m_Components)
			{
				if ((object)component == sourceTransform || component.m_Destroyed)
				{
					continue;
				}
				Component copy = clone.AddComponentInternal(component.GetType());
				if (component is Behaviour behaviour)
				{
					((Behaviour)copy).m_Enabled = behaviour.m_Enabled;
				}
				map[component] = copy;
				sourceComponents.Add(component);
			}
			foreach (Transform child in sourceTransform.m_Children)
			{
				if (child.m_GameObject.m_Destroyed)
				{
					continue;
				}
				GameObject childClone = CloneTree(child.m_GameObject, map, sourceComponents);
				childClone.m_Transform.m_Parent = transform;
				transform.m_Children.Add(childClone.m_Transform);
			}
			return clone;
		}
	}
}
