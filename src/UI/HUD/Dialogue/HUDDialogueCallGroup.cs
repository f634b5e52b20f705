/*
 * Shows a group of call portraits with shadows. Choosing a primary subject moves it to the top of
 * the draw order, either at once or with an animation that eases all subjects and paper clips out
 * to offset poses, reorders at the peak, and eases back. Rest poses are captured once, and
 * LateUpdate keeps each shadow on its subject.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using NaughtyAttributes;
using LMirman.Utilities;

namespace ObraNex.ENA4.UI.HUD.Dialogue
{
	public class HUDDialogueCallGroup : MonoBehaviour
	{
		[Header("Components")]
		[SerializeField] private HUDDialogueCallSubject[] subjects = new HUDDialogueCallSubject[2];

		[SerializeField] private RectTransform[] shadowContainers = new RectTransform[2]; // Root shadow container
		[SerializeField] private RectTransform[] shadowPositioners = new RectTransform[2]; // Internal shadow object that follows its subject

		[SerializeField] private RectTransform[] paperClipRects = new RectTransform[2];

		[Header("Animation")]
		[SerializeField, Range(0, 1)] private float animationTime = 0.2f;
		[SerializeField] private Ease enterCurve = Ease.InOutQuad;
		[SerializeField] private Ease exitCurve = Ease.OutQuad;

		// Movement offsets for when a subject is shown as primary
		[SerializeField] private Vector2[] subjectOffsets = new Vector2[2];
		[SerializeField] private Vector3[] subjectRotationOffsets = new Vector3[2];

		[SerializeField] private Vector2 clipOffset;
		[SerializeField] private Vector3 clipRotationOffset;

		private int lastPrimary = -1;

		private bool hasBaseLayout;
		private (Vector2, Quaternion) baseClipLayout; private (Vector2, Quaternion) offsetClipLayout;
		private (Vector2, Quaternion)[] baseSubjectLayout; private (Vector2, Quaternion)[] offsetSubjectLayout;

		private void Awake()
		{
			// A length mismatch is only logged; LateUpdate and LayoutPrimary still index shadows
			// by subject index.
			if(subjects.Length != shadowContainers.Length || subjects.Length != shadowPositioners.Length)
			{
				Debug.LogError("Misalignment between shadows and subject count!");
			}
			// Rest poses are captured here from the current transforms, so the subjects must be in
			// their resting layout when the object wakes.
			ValidateBaseValues();
		}

		private void LateUpdate()
		{
			for (int i = 0; i < subjects.Length; i++)
			{
				RectTransform shadow = shadowPositioners[i];
				RectTransform source = subjects[i].RectTransform;
				// This is copied in LateUpdate, so the shadow matches wherever the subject ended
				// up this frame, including mid-animation.
				shadow.anchoredPosition = source.anchoredPosition;
				shadow.localRotation = source.localRotation;
			}
		}

		public HUDDialogueCallSubject GetCallSubject(int index)
		{
			if(!index.InBounds(subjects)) return null;
            return subjects[index];
		}

		public void SetPrimarySubject(int index, bool immediate)
		{
			if(!index.InBounds(subjects)) return;

			// Reselecting the current primary, or asking for an immediate change, cancels any
			// running animation and snaps to the final order and rest poses.
			if(immediate || lastPrimary == index)
			{
                StopAllCoroutines();
                LayoutPrimary(index);
				SetBasePositions();
			}
			else
			{
                StopAllCoroutines();
                StartCoroutine(AnimatePrimary(index));
			}

			lastPrimary = index;
		}
		private IEnumerator AnimatePrimary(int index)
		{
			try
			{
				float timer = 0;
				// The animation runs two phases of animationTime each. For example, 0.2 s at 0.05
				// s per frame gives four frames out and four frames back; with animationTime 0
				// both loops are skipped.
				while(timer < animationTime)
				{
					timer += Time.deltaTime;
					float t = DOVirtual.EasedValue(0f, 1f, Mathf.Clamp01(timer / animationTime), enterCurve);
					Animate(t);
					yield return null;
				}
				timer = 0;
				// The draw order is swapped at the peak of the motion, when every subject is at
				// its offset.
				LayoutPrimary(index);
				while(timer < animationTime)
				{
					timer += Time.deltaTime;
					float t = DOVirtual.EasedValue(1f, 0f, Mathf.Clamp01(timer / animationTime), exitCurve);
					Animate(t);
					yield return null;
				}
			}
			finally
			{
				LayoutPrimary(index);
				SetBasePositions();
			}
		}
		private void LayoutPrimary(int index)
		{
			// Put all objects at the top of the stack, except the primary, and keep the order that it was
			for (int i = shadowContainers.Length - 1; i >= 0; i--)
			{
				// Iterating backwards leaves lower indices on top. With two subjects under one
				// parent and primary 1, the order ends as shadow 0, subject 0, shadow 1, subject
				// 1, with each shadow just below its subject.
				shadowContainers[i].SetAsLastSibling();
				subjects[i].transform.SetAsLastSibling();
			}

			// Place the primary subject on top
			shadowContainers[index].SetAsLastSibling();
			subjects[index].transform.SetAsLastSibling();
		}
		private void SetBasePositions()
		{
			ValidateBaseValues();
			
			for (int i = 0; i < subjects.Length; i++)
			{
				RectTransform subject = subjects[i].RectTransform;
				(Vector2 pos, Quaternion rot) = baseSubjectLayout[i];
				subject.anchoredPosition = pos;
				subject.localRotation = rot;
			}
		}

		private void ValidateBaseValues()
		{
			// Values are computed once, and later layout edits are only picked up through the
			// Recompute Cached Values inspector button.
			if(hasBaseLayout) return;
			ComputeBaseValues();
		}

		[Button("Recompute Cached Values")]
		private void ComputeBaseValues()
		{
			hasBaseLayout = true;

			baseSubjectLayout = new (Vector2, Quaternion)[subjects.Length];
			offsetSubjectLayout = new (Vector2, Quaternion)[subjects.Length];
			
			for (int i = 0; i < subjects.Length; i++)
			{
				RectTransform subject = subjects[i].RectTransform;

				(Vector2, Quaternion) subBase = (subject.anchoredPosition, subject.localRotation);
				baseSubjectLayout[i] = subBase;

				// The offset pose adds subjectOffsets[i] to the position and applies
				// subjectRotationOffsets[i] after the rest rotation, so both arrays need at least
				// as many entries as there are subjects.
				offsetSubjectLayout[i] = (subBase.Item1 + subjectOffsets[i], subBase.Item2 * Quaternion.Euler(subjectRotationOffsets[i]));
			}

			// Only the first paper clip's pose is captured, and Animate moves every clip between
			// that one base and its offset.
			RectTransform clipRect = paperClipRects[0];

			baseClipLayout = (clipRect.anchoredPosition, clipRect.localRotation);
			offsetClipLayout = (baseClipLayout.Item1 + clipOffset.Rotate(baseClipLayout.Item2.eulerAngles.z), baseClipLayout.Item2 * Quaternion.Euler(clipRotationOffset));
		}

		private void Animate(float t)
		{
			for (int i = 0; i < subjects.Length; i++)
			{
				RectTransform subject = subjects[i].RectTransform;

				(Vector2, Quaternion) subBase = baseSubjectLayout[i];
				(Vector2, Quaternion) subOffset = offsetSubjectLayout[i];

				subject.anchoredPosition = Vector2.Lerp(subBase.Item1, subOffset.Item1, t);
				subject.localRotation = Quaternion.Lerp(subBase.Item2, subOffset.Item2, t);
			}
			foreach(RectTransform clipRect in paperClipRects)
			{
				clipRect.anchoredPosition = Vector2.Lerp(baseClipLayout.Item1, offsetClipLayout.Item1, t);
				clipRect.localRotation = Quaternion.Lerp(baseClipLayout.Item2, offsetClipLayout.Item2, t);
			}
		}
	}
}
