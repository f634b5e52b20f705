/*
 * Turns the object to face toward or away from the camera each time CameraController raises
 * CameraUpdated, optionally ignoring one axis. The handler is subscribed only while the component
 * is enabled. Objects with a Renderer start disabled and are enabled only while visible, so hidden
 * ones skip the work. In world space, with no parent, or with no axis locked, the direction is
 * scaled by lockAxis to zero the locked component. Otherwise the direction is flattened onto a
 * plane whose normal is the locked axis rotated by the parent, and the parent's up is used as the
 * up vector.
 */
using System;
using Cinemachine;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
	[AddComponentMenu("ENA/Sprite Billboard")]
	public class SpriteBillboard : MonoBehaviour
	{
		private enum ForwardMode
		{
			ForwardTowardsCamera,
			ForwardAwayFromCamera
		}

		[SerializeField, Tooltip("When true: flip the game object scale along the X axis on start.")]
		private bool flip;
	
		[SerializeField, Tooltip("The axis by which to rotate the object by"), DropdownAttribute(nameof(GetVectorValues))]
		private Vector3 lockAxis = new Vector3(1, 0, 1);
	
		[SerializeField]
		private Space axisSpace;
	
		[SerializeField, Tooltip("Set the desired forward direction orientation for this transform.")]
		private ForwardMode forwardMode = ForwardMode.ForwardTowardsCamera;

		private bool hasRenderer;

		private DropdownList<Vector3> GetVectorValues()
		{
			var list = new DropdownList<Vector3>();

			// Each option holds 0 on the axis to drop; None keeps all three components, which
			// sends the handler down the simple scaling branch.
			list.Add("None", new Vector3(1, 1, 1));
			list.Add("X", new Vector3(0, 1, 1));
			list.Add("Y", new Vector3(1, 0, 1));
			list.Add("Z", new Vector3(1, 1, 0));

			return list;
		}

		private void Start()
		{
			if (flip)
			{
				transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
			}

			// Disabling here also unsubscribes the handler through OnDisable until OnBecameVisible
			// enables it again.
			if (TryGetComponent<Renderer>(out _))
			{
				enabled = false;
				hasRenderer = true;
			}
		}

		private void OnEnable()
		{
			CameraController.CameraUpdated += CameraControllerOnCameraUpdated;
		}

		private void OnDisable()
		{
			CameraController.CameraUpdated -= CameraControllerOnCameraUpdated;
		}

		private void CameraControllerOnCameraUpdated(CinemachineBrain brain)
		{
			Vector3 diff = GetDifference(brain);

			if (axisSpace == Space.World || transform.parent == null || Vector3.Distance(lockAxis, Vector3.one) < 0.01f)
			{
				Quaternion rot = Quaternion.LookRotation(Vector3.Scale(diff, lockAxis));
				transform.rotation = rot;
			}
			else
			{
				Quaternion rot = Quaternion.LookRotation(Vector3.ProjectOnPlane(diff, GetProjectionNormal()), transform.parent.up);
				transform.rotation = rot;
			}
		}

		private void OnBecameVisible()
		{
			if (this.hasRenderer)
			{
				enabled = true;
			}
		}
		private void OnBecameInvisible()
		{
			if (this.hasRenderer)
			{
				enabled = false;
			}
		}

		private Vector3 GetProjectionNormal()
		{
			if (transform.parent == null)
			{
				// For the Y option, (1,1,1) minus (1,0,1) gives (0,1,0), the normal of the plane
				// the direction is flattened onto.
				return Vector3.one - lockAxis;
			}
			
			return transform.parent.rotation * (Vector3.one - lockAxis);
		}

		private Vector3 GetDifference(CinemachineBrain brain)
		{
			switch (forwardMode)
			{
				case ForwardMode.ForwardTowardsCamera:
					return MathExtensions.GetVectorDifference(transform.position, brain.transform.position);
				case ForwardMode.ForwardAwayFromCamera:
					return MathExtensions.GetVectorDifference(brain.transform.position, transform.position);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
