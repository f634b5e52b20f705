/*
 * Invokes UnityEvents when the sibling DirectionalSprite shows given frame indices, listening to
 * its OnSpriteUpdated event between OnEnable and OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ObraNex.ENA4.Rendering
{
    [RequireComponent(typeof(DirectionalSprite))]
    public class DirectionalSpriteEvent : MonoBehaviour
    {
        [System.Serializable]
        private class SpriteEvent
        {
            [SerializeField]
            public int[] triggerFrames;
            public UnityEvent onTrigger;
        }
        
        [SerializeField] private List<SpriteEvent> spriteEvents = new List<SpriteEvent>();

        private DirectionalSprite directionalSprite;
        private void OnEnable()
        {
            if (TryGetComponent(out directionalSprite))
            {
                directionalSprite.OnSpriteUpdated += SpriteChanged;
            }
        }

        /// <summary>
        /// Only refills the reference if it is null; the event subscription itself is made in
        /// OnEnable.
        /// </summary>
        private void LateUpdate()
        {
            if (directionalSprite == null)
            {
                directionalSprite = GetComponent<DirectionalSprite>();
            }
        }

        /// <summary>
        /// Matches the frame index only, not the direction, so a listed frame fires again when the
        /// viewing direction changes while that frame is showing; a frame listed twice in one entry
        /// fires that entry twice.
        /// </summary>
        private void SpriteChanged(Sprite sprite, int frame, int angleIndex)
        {
            foreach (var e in spriteEvents)
            {
                foreach (var i in e.triggerFrames)
                {
                    if (i == frame)
                    {
                        e.onTrigger.Invoke();
                    }
                }
            }
        }
        
        private void OnDisable()
        {
            directionalSprite.OnSpriteUpdated -= SpriteChanged;
        }
    }
}
