/*
 * Picks a billboard sprite each late frame from the camera's direction around the object and from
 * time-based animation. It writes the sprite to a child sprite renderer and raises OnSpriteUpdated
 * only when the direction or frame index changes. The frame table comes from a
 * DirectionalSpriteFrames asset whose directions are spread evenly over 360 degrees.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace ObraNex.ENA4.Rendering
{
    public class DirectionalSprite : MonoBehaviour
    {
        public delegate void SpriteUpdated(Sprite sprite, int frame, int angleIndex);

        public event SpriteUpdated OnSpriteUpdated;

        [Required]
        [Tooltip("The sprite renderer to display sprites. Should be a different object set as the child of this one.")]
        [SerializeField, FormerlySerializedAs("_spriteRenderer")]
        private SpriteRenderer spriteRenderer;

        [Required] [SerializeField, FormerlySerializedAs("_frames")]
        private DirectionalSpriteFrames frames;
        
        [SerializeField,Range(0f,30f)] private float frameRate;

        private int lastAngleIndex = -1;
        private int lastUsedFrame = 0;

        private void LateUpdate()
        {
            Camera mainCamera = CameraController.MainCamera;
            Vector3 camOffset = Vector3.ProjectOnPlane(transform.position - mainCamera.transform.position, transform.up);
            
            // angles go from -180/180 clockwise around us
            float angleToCamera = Vector3.SignedAngle(transform.forward, camOffset, Vector3.up) + 180;
            
            // Each direction covers an equal slice, and the rounding plus modulo wraps the top end
            // back to 0; with 8 directions, 350 degrees gives 350/45 ≈ 7.8, which rounds to 8, and
            // 8 % 8 is 0.
            float radialSize = 360f / frames.DirectionFrames.Length;
            int angleIndex = Mathf.RoundToInt(angleToCamera / radialSize) % frames.DirectionFrames.Length;
            
            int frameCount = frames.DirectionFrames[angleIndex].Frames.Length;
            // The frame loops over the chosen direction's own frame count; frameRate 12 at time
            // 1.3 with 4 frames gives 15.6 % 4 = 3.6, so frame 3, and a frameRate of 0 holds frame
            // 0.
            int frame = Mathf.FloorToInt((Time.time * frameRate) % frameCount);

            if (lastAngleIndex != angleIndex || lastUsedFrame != frame)
            {
                lastAngleIndex = angleIndex;
                lastUsedFrame = frame;

                Sprite sprite = frames.DirectionFrames[angleIndex].Frames[frame];
                spriteRenderer.sprite = sprite;
                OnSpriteUpdated?.Invoke(sprite, frame, angleIndex);
            }
        }
    }
}
