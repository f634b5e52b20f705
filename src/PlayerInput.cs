/*
 * Spawns the "Input Manager" prefab from Resources once, before the first scene loads.
 */
using UnityEngine;

namespace ObraNex.ENA4
{
    public static class PlayerInput
    {
        /// <summary>
        /// Creates the input manager
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CreateInput()
        {
            Object.Instantiate(Resources.Load<GameObject>("Input Manager"));
        }
    }
}
