/*
 * Keeps one spawned ScreenSpaceEffect per template prefab under its own RectTransform, creating
 * and initializing it on first request. If no instance exists yet, the static entry point loads
 * the manager prefab from Resources, and the manager's Awake then registers itself as the shared
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObraNex.ENA4.UI
{
    public class ScreenSpaceEffectManager : MonoBehaviour
    {
        private static ScreenSpaceEffectManager instance;

        private readonly Dictionary<GameObject, ScreenSpaceEffect> screenSpaceTable =
            new Dictionary<GameObject, ScreenSpaceEffect>();

        private RectTransform rectTransform;

        private void Awake()
        {
            instance = this;
            rectTransform = GetComponent<RectTransform>();
        }

        private ScreenSpaceEffect GetScreenSpaceEffect(GameObject template)
        {
            // An entry can point at an effect whose object was destroyed elsewhere, for example by
            // FadeEffectEmitter.StopThenDestroy. Unity's null check catches that, and the stale
            // key is removed so a new copy is spawned.
            if (screenSpaceTable.TryGetValue(template, out var screenSpaceEffect))
            {
                if (screenSpaceEffect != null)
                    return screenSpaceEffect;
                screenSpaceTable.Remove(template);
            }
            
            var spawned = Instantiate(template, rectTransform);
            screenSpaceEffect = spawned.GetComponent<ScreenSpaceEffect>();

            if (screenSpaceEffect == null)
            {
                // The spawned copy is destroyed before throwing so no untracked object is left
                // under the manager.
                Destroy(spawned);
                throw new System.Exception("The template game object does not have a ScreenSpaceEffect component!");
            }
            
            screenSpaceTable.Add(template, screenSpaceEffect);
            screenSpaceEffect.Initialize();
            return screenSpaceEffect;
        }

        public static ScreenSpaceEffect FindScreenSpaceEffect(GameObject template)
        {
            if (instance == null)
                Instantiate(Resources.Load<GameObject>("Screen Space Effect Manager"));

            return instance.GetScreenSpaceEffect(template);
        }

        public static void DestroyScreenSpaceEffect(GameObject template)
        {
            if (instance == null)
                return;

            if (!instance.screenSpaceTable.TryGetValue(template, out var screenSpaceEffect))
                return;

            Destroy(screenSpaceEffect.gameObject);
            instance.screenSpaceTable.Remove(template);
        }

        public static bool IsScreenSpaceEffect(GameObject template)
        {
            return template != null && template.GetComponent<ScreenSpaceEffect>() != null;
        }
    }
}
