/*
 * Asset holding a sprite table indexed first by viewing direction and then by animation frame,
 * which DirectionalSprite reads.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4.Rendering
{
    [CreateAssetMenu(menuName = "ENA Dream BBQ/Directional Sprite Frames", fileName = "Directional Sprite Frames")]
    public class DirectionalSpriteFrames : ScriptableObject
    {
        /// <summary>
        /// DirectionalSprite divides 360 degrees by this array's length, so the length sets how
        /// many equal angular slices there are.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_directionFrames")]
        private DirectionSpriteFrames[] directionFrames;
        public DirectionSpriteFrames[] DirectionFrames => directionFrames;

        [Serializable]
        public class DirectionSpriteFrames
        {
            [SerializeField, FormerlySerializedAs("_frames")]
            private Sprite[] frames;
            public Sprite[] Frames => frames;
        }
    }
}
