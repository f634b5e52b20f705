/*
 * Instantiates UI prefabs under the last-woken HUD instance, optionally keeping at most one live
 * copy per template. Callers without a reference go through the static wrapper, which returns null
 * while no instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.UI.HUD {
    public class HUDRuntimeInterface : MonoBehaviour {
        private static HUDRuntimeInterface instance;

        private readonly Dictionary<GameObject, GameObject> createdInterfaces =
            new Dictionary<GameObject, GameObject>();

        private void Awake() {
            instance = this;
        }

        /// <summary>
        /// Copies are always parented to the static instance, not to the object this is called on.
        /// </summary>
        public GameObject CreateInterface(GameObject template, bool useExclusiveManagement = true) {
            if (!useExclusiveManagement) {
                // These copies are untracked: each call makes a new one, and later exclusive calls
                // never return it.
                return Instantiate(template, instance.transform);
            }

            if (!createdInterfaces.ContainsKey(template)) {
                GameObject g = Instantiate(template, instance.transform);
                createdInterfaces.Add(template, g);
                return g;
            }

            // Unity's null check is also true for a destroyed object, so a template whose copy was
            // destroyed gets a fresh one in the same slot.
            if (createdInterfaces[template] == null) {
                GameObject g = Instantiate(template, instance.transform);
                createdInterfaces[template] = g;
                return g;
            }

            return createdInterfaces[template];
        }

        public static GameObject CreateInterfaceOnInstance(GameObject template, bool useExclusiveManagement = true) {
            return instance == null ? null : instance.CreateInterface(template, useExclusiveManagement);
        }
    }
}
