/*
 * Connects the screen shake Timeline signal, loaded from Resources, to playing the first shake of
 * a ScreenShakeEmitter. It adds a SignalReceiver if none exists and falls back to an emitter on
 * the same object. A reaction already set up for that signal is left in place.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Timeline;

namespace ObraNex.ENA4.Rendering
{
    [Obsolete("This component has been superseded by the ScreenShakeTrack and ScreenShakeListener component. You are highly encouraged to use those instead.")]
    public class ScreenShakeSignalListener : MonoBehaviour
    {
        [SerializeField]
        private ScreenShakeEmitter screenShaker;

        private SignalReceiver signalReceiver;

        private void Awake()
        {
            if (!TryGetComponent(out signalReceiver))
            {
                signalReceiver = gameObject.AddComponent<SignalReceiver>();
            }

            if (screenShaker == null)
            {
                screenShaker = GetComponent<ScreenShakeEmitter>();
            }

            SignalAsset asset = Resources.Load<SignalAsset>("Signals/Screen Shake");

            // Returning early keeps a reaction that was already set up from being replaced.
            if (signalReceiver.GetReaction(asset) != null)
            {
                return;
            }

            var unityEvent = new UnityEvent();
            // The listener reads the field when it fires, so it always plays index 0 on whichever
            // emitter is assigned at that time.
            unityEvent.AddListener(() => { screenShaker.PlayShake(0); });
            signalReceiver.AddReaction(asset, unityEvent);
        }
    }
}
