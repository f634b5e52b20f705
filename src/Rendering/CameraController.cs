/*
 * This runs the main camera as a scene singleton. Initialize, called from Awake or earlier by
 * CameraControllerInitializer, claims the static instance or destroys a second controller. It then
 * caches the Cinemachine brain and the FMOD listener, hides the player cursor and detaches the
 * object from its parent. Each LateUpdate shows the view-model camera only while the first-person
 * virtual camera is live outside a cutscene. It then sets cursor visibility from dialogue and
 * overlay state, and raises CameraUpdated for each subscriber. The first-person camera has to be
 * registered after Initialize has run.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using ObraNex.ENA4.UI;
using ObraNex.ENA4.UI.HUD.Dialogue;
using UnityEngine;

namespace ObraNex.ENA4.Rendering
{
    /// <summary>
    /// The heart of the player's 3D perspective. Handles main camera logic, viewmodels, and other pertinent graphical features.
    /// Based on the standard cinemachine settings with second camera support
    /// </summary>
    [RequireComponent(typeof(StudioListener), typeof(CinemachineBrain))]
    public class CameraController : MonoBehaviour
    {
        /// <summary>
        /// Starting with an empty handler keeps the event non-null, so RunCameraUpdated can call
        /// GetInvocationList without a check.
        /// </summary>
        public static event Action<CinemachineBrain> CameraUpdated = _ => {};
        
        [SerializeField] private Camera mainCamera;
        [SerializeField] private Camera viewModelCamera;
        [SerializeField] private Camera worldInterfaceCamera;

        /// <summary>
        /// Lets Initialize run from both the early initializer and Awake while doing its setup only
        /// once.
        /// </summary>
        private bool initialized;
        
        private static CameraController instance;

        /// <summary>
        /// Static, so registrations made while no controller exists are kept.
        /// </summary>
        private static readonly List<GameObject> AttenuationObjects = new List<GameObject>();

        private CinemachineBrain brain;
        private StudioListener studioListener;

        //Chache for first person camera for glasses detection
        private CinemachineVirtualCamera firstPersonCamera;

        /// <summary>
        /// These read through instance, so they fail if used before any controller has initialized.
        /// </summary>
        public static CinemachineBrain MainBrain => instance.brain;
        public static Camera MainCamera => instance.mainCamera;
        public static Camera WorldInterfaceCamera => instance.worldInterfaceCamera;

        private void Awake()
        {
            Initialize();
        }

        private void LateUpdate()
        {
            bool viewModelCameraEnabled = !GameContext.InCutscene && firstPersonCamera && brain.ActiveVirtualCamera == firstPersonCamera;
            // During a blend, the view model shows only once the blend weight passes 0.5. For
            // example, it shows at 0.6 but stays hidden at 0.4.
            viewModelCamera.enabled =  viewModelCameraEnabled && (brain.ActiveBlend == null || brain.ActiveBlend.BlendWeight > 0.5f);;

            // The cursor is revealed when dialogue asks for it, or when an overlay is active and
            // its interface takes input. Otherwise it stays hidden.
            CursorState.SetPlayerCursorHideState(!(HUDDialogue.RevealCursor
                                                   || GameOverlays.OverlayActive && GameOverlays.Instance.ActiveInterface.RevealInput));

            RunCameraUpdated();
        }

        private void RunCameraUpdated()
        {
            foreach (Action<CinemachineBrain> action in CameraUpdated.GetInvocationList())
            {
                try
                {
                    // Each subscriber is called separately, so an exception in one is logged and
                    // the rest still run.
                    action.DynamicInvoke(brain);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }

        private void OnDestroy()
        {
            // Shows the cursor again so it is not left hidden once this controller is gone.
            CursorState.SetPlayerCursorHideState(false);
        }

        public void Initialize()
        {
            if (initialized)
            {
                return;
            }
            
            //If there's already an instance, destroy this
            if (instance != null && instance != this)
            {
                // The later controller removes its own GameObject and returns before touching
                // instance, so the first one stays in charge.
                Debug.LogWarning("There are multiple main cameras in this scene. Consider disabling or destroying one.");
                Destroy(gameObject);
                return;
            }

            //Set up singleton
            instance = this;

            studioListener = GetComponent<StudioListener>();
            brain = GetComponent<CinemachineBrain>();
            CursorState.SetPlayerCursorHideState(true);

            //Detach from any parent
            transform.SetParent(null);
            UpdateAttenuationObject();

            initialized = true;
        }

        private void SetFirstPersonCamera(CinemachineVirtualCamera virtualCamera)
        {
            firstPersonCamera = virtualCamera;
        }

        private void UpdateAttenuationObject()
        {
            //Scuffed solution, but don't care
            while (AttenuationObjects.Count > 0 && AttenuationObjects[0] == null)
            {
                // Only entries at the front that compare equal to null, including destroyed
                // objects, are removed. A dead entry further back stays until everything before it
                // is gone.
                AttenuationObjects.RemoveAt(0);
            }
        }

        /// <summary>
        /// Duplicates are ignored. The list is tidied only when a controller instance exists.
        /// </summary>
        public static void AddAttenuationObject(GameObject target)
        {
            if (!AttenuationObjects.Contains(target))
            {
                AttenuationObjects.Add(target);
            }
            
            if (instance)
            {
                instance.UpdateAttenuationObject();
            }
        }

        public static void RemoveAttenuationObject(GameObject target)
        {
            if (AttenuationObjects.Contains(target))
            {
                AttenuationObjects.Remove(target);
            }
            
            if (instance)
            {
                instance.UpdateAttenuationObject();
            }
        }

        /// <summary>
        /// Because instance is set in Initialize, calling this before the controller has
        /// initialized logs an error and drops the camera.
        /// </summary>
        public static void SetFirstPersonCameraOnInstance(CinemachineVirtualCamera virtualCamera)
        {
            if (instance)
            {
                instance.SetFirstPersonCamera(virtualCamera);
            }
            else
            {
                Debug.LogError("Tried accessing camera instance but none was set. This is likely due to calling in Awake or OnEnable, use Start instead.");
            }
        }
    }
}
