/*
 * Base for components that turn a save-file value into a true/false state and announce it through
 * UnityEvents. Subclasses supply GetStateMet. When autoEvaluate is set, this class subscribes in
 * Start to the mutation event of the chosen data bank and re-evaluates on each mutation. It fires
 * its events only when the state changes, and mutations that arrive while the component is
 * disabled are remembered and evaluated on the next OnEnable.
 */
using System;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4
{
	public abstract class SaveStateComponent : MonoBehaviour
	{
		[BoxGroup("Data Value")]
		[Tooltip("The data bank the data is found within. In most cases should be \"Generic\"")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		protected DataType dataType;

		[BoxGroup("Data Value")]
		[Tooltip("The unique key used to identify this variable on save file")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		protected string key = "save_data_key";

		[BoxGroup("Evaluation")]
		[Tooltip("Invoked on every evaluation with a parameter of (true) if the condition was met and (false) if the condition was not met.")]
		[SerializeField]
		protected UnityEvent<bool> StateEvent;

		[Tooltip("Invoked on every evaluation with a parameter of (false) if the condition was met and (true) if the condition was not met.")]
		[Foldout("Extra Events")]
		[SerializeField]
		protected UnityEvent<bool> StateInverseEvent;

		[Tooltip("Invoked ONLY on evaluations where the condition was met.")]
		[Foldout("Extra Events")]
		[SerializeField]
		protected UnityEvent StateTrueEvent;

		[Tooltip("Invoked ONLY on evaluations where the condition was NOT met.")]
		[Foldout("Extra Events")]
		[SerializeField]
		protected UnityEvent StateFalseEvent;

		[BoxGroup("Evaluation")]
		[Tooltip("When true will evaluate the state when the save data is modified.\n\nCan be false if you don't expect the value to change from other scripts.\n\nA value of false will still evaluate when this component starts.")]
		[SerializeField, DisableIf(nameof(IsPlaying))]
		protected bool autoEvaluate = true;

		/// <summary>
		/// The subscription lasts from Start to OnDestroy rather than from enable to disable, so a
		/// disabled component still hears mutations and defers them through this flag.
		/// </summary>
		private bool dataMutated = false;
		/// <summary>
		/// Tells subclasses that a write to the save file will come back through OnDataMutated, so
		/// they need not update their state themselves.
		/// </summary>
		protected bool isSubscribed;

		protected bool IsPlaying => Application.isPlaying;

		/// <summary>
		/// Starts false, so SetVisibleStateIfChanged(false) fires nothing until a first state has
		/// been shown with SetVisibleState.
		/// </summary>
		[PublicAPI]
		public bool CurrentState { get; private set; }

		#region Lifecycle

		protected virtual void OnEnable()
		{
			if (dataMutated)
			{
				SetVisibleStateIfChanged(GetStateMet());
				dataMutated = false;
			}
		}

		protected virtual void Start()
		{
			Subscribe();
		}

		protected virtual void OnDestroy()
		{
			Unsubscribe();
		}

		#endregion

		public void Evaluate()
		{
			SetVisibleStateIfChanged(GetStateMet());
		}

		#region State Methods

		protected void SetVisibleStateIfChanged(bool value)
		{
			if (value == CurrentState) return;
			SetVisibleState(value);
		}

		protected void SetVisibleState(bool value)
		{
			// The state is stored before the events run, so listeners reading CurrentState see the
			// new value. StateEvent and StateInverseEvent fire on every call, then exactly one of
			// the true/false events.
			CurrentState = value;

			StateEvent?.Invoke(value);
			StateInverseEvent?.Invoke(!value);

			if (value)
			{
				StateTrueEvent?.Invoke();
			}
			else
			{
				StateFalseEvent?.Invoke();
			}
		}

		protected abstract bool GetStateMet();

		#endregion

		#region Event

		private void OnDataMutated()
		{
			if (isActiveAndEnabled)
			{
				SetVisibleStateIfChanged(GetStateMet());
			}
			else
			{
				dataMutated = true;
			}
		}

		private void Subscribe()
		{
			if (!autoEvaluate) return;
			switch (dataType)
			{
				case DataType.Generic:
					SaveFileUpdated.GenericDataMutated += OnDataMutated;
					break;
				case DataType.Dialogue:
				// Both dialogue banks share one mutation event.
				case DataType.DialogueLocal:
					SaveFileUpdated.DialogueDataMutated += OnDataMutated;
					break;
				case DataType.InputGuide:
					SaveFileUpdated.InputGuideDataMutated += OnDataMutated;
					break;
				default:
					// An unknown data type throws here, during Start, before isSubscribed is set.
					throw new ArgumentOutOfRangeException();
			}

			isSubscribed = true;
		}

		private void Unsubscribe()
		{
			// This guard makes OnDestroy do nothing when autoEvaluate was off or Start never ran.
			if (!isSubscribed) return;
			switch (dataType)
			{
				case DataType.Generic:
					SaveFileUpdated.GenericDataMutated -= OnDataMutated;
					break;
				case DataType.Dialogue:
				case DataType.DialogueLocal:
					SaveFileUpdated.DialogueDataMutated -= OnDataMutated;
					break;
				case DataType.InputGuide:
					SaveFileUpdated.InputGuideDataMutated -= OnDataMutated;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			isSubscribed = false;
		}

		#endregion
	}
}
