/*
 * Randomizes a transform's position, rotation and scale once in Awake, with results that repeat
 * for the same hash and event ID. A root System.Random is seeded from SaveRandomizerHashes by hash
 * type and the event ID, and it hands a fresh seed to each of three local functions in a fixed
 * order. Each channel either keeps its current value, draws each axis within a min/max range, or
 * picks one entry from a list, and the inspector shows only the fields the chosen mode uses. A
 * selection gizmo previews the list's candidate positions.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace ObraNex.ENA4 {
    [AddComponentMenu("ENA/ Save Randomizer/Save Random Transform")]
    public class SaveRandomizerTransform : MonoBehaviour {
        /// <summary>
        /// UseCurrent leaves a channel untouched; the other two choose between the min/max fields
        /// and the value arrays.
        /// </summary>
        private enum RandomizeType { UseCurrent, RandomInRange, RandomFromCollection }
        
        [SerializeField, BoxGroup("SaveRandomizer Values"), Tooltip("Determines what circumstances the random event is consistent with.")] 
        private SaveRandomizerHashes.HashType hashType = SaveRandomizerHashes.HashType.SaveFile;
        
        [SerializeField, BoxGroup("SaveRandomizer Values"), Tooltip("The token that seeds this event. Events with the same hash and id have identical outcomes.")] 
        private string eventID = "event_id";
        
        [SerializeField, BoxGroup("Position")] 
        private RandomizeType postionType;
        
        /// <summary>
        /// World writes Target.position and Self writes Target.localPosition.
        /// </summary>
        [SerializeField, ShowIf(nameof(DoesSetPosition)), BoxGroup("Position")] 
        private Space positionSpace = Space.Self;
        
        [SerializeField, ShowIf(nameof(DoesSetPositionByRange)), BoxGroup("Position")]
        private Vector3 positionMin;
        
        [SerializeField, ShowIf(nameof(DoesSetPositionByRange)), BoxGroup("Position")]
        private Vector3 positionMax;
        
        /// <summary>
        /// Must hold at least one entry when used, since with an empty array the index 0 from
        /// random.Next(0) is out of range.
        /// </summary>
        [SerializeField, ShowIf(nameof(DoesSetPositionByCollection)), BoxGroup("Position")]
        private Vector3[] positionValues = new Vector3[1];

        [SerializeField, BoxGroup("Rotation")] 
        private RandomizeType rotationType;
        
        [SerializeField, ShowIf(nameof(DoesSetRotation)), BoxGroup("Rotation")] 
        private Space rotationSpace = Space.Self;
        
        [SerializeField, ShowIf(nameof(DoesSetRotationByRange)), BoxGroup("Rotation")]
        private Vector3 rotationMin;
        
        [SerializeField, ShowIf(nameof(DoesSetRotationByRange)), BoxGroup("Rotation")]
        private Vector3 rotationMax;
        
        [SerializeField, ShowIf(nameof(DoesSetRotationByCollection)), BoxGroup("Rotation")]
        private Vector3[] rotationValues = new Vector3[1];

        [SerializeField, BoxGroup("Scale")] 
        private RandomizeType scaleType;
        
        /// <summary>
        /// When true one drawn value fills all three axes so proportions are kept; when false each
        /// axis is drawn separately from scaleMin and scaleMax.
        /// </summary>
        [SerializeField, ShowIf(nameof(DoesSetScale)), BoxGroup("Scale")] 
        private bool scalesUniformly = true;
        
        /// <summary>
        /// Scale has no space option and is always written to localScale.
        /// </summary>
        [SerializeField, ShowIf(nameof(DoesSetScaleByFullRange)), BoxGroup("Scale")]
        private Vector3 scaleMin = Vector3.zero;
        
        [SerializeField, ShowIf(nameof(DoesSetScaleByFullRange)), BoxGroup("Scale")]
        private Vector3 scaleMax = Vector3.one;
        
        [SerializeField, ShowIf(nameof(DoesSetScaleByUniformRange)), BoxGroup("Scale")]
        private float scaleUniformMin = 0f;
        
        [SerializeField, ShowIf(nameof(DoesSetScaleByUniformRange)), BoxGroup("Scale")]
        private float scaleUniformMax = 1f;
        
        [SerializeField, ShowIf(nameof(DoesSetScaleByCollection)), BoxGroup("Scale")]
        private Vector3[] scaleValues = new Vector3[1];

        [SerializeField, BoxGroup("Optional"), Tooltip("When set will randomize the target transform values instead of the transform of this game object.")]
        private Transform targetOverride;

        private int BaseHash => SaveRandomizerHashes.GetHashByType(hashType);
        
        /// <summary>
        /// Unity's overloaded != treats a destroyed override as null, so the component falls back
        /// to its own transform.
        /// </summary>
        private Transform Target => targetOverride != null ? targetOverride : transform;

        /// <summary>
        /// These flags drive the NaughtyAttributes ShowIf attributes by name, so renaming one needs
        /// its nameof reference to follow; Randomize tests the enums directly and does not use
        /// them.
        /// </summary>
        private bool DoesSetPosition => postionType != RandomizeType.UseCurrent;
        private bool DoesSetPositionByRange => postionType == RandomizeType.RandomInRange;
        private bool DoesSetPositionByCollection => postionType == RandomizeType.RandomFromCollection;
        
        private bool DoesSetRotation => rotationType != RandomizeType.UseCurrent;
        private bool DoesSetRotationByRange => rotationType == RandomizeType.RandomInRange;
        private bool DoesSetRotationByCollection => rotationType == RandomizeType.RandomFromCollection;
        
        private bool DoesSetScale => scaleType != RandomizeType.UseCurrent;
        private bool DoesSetScaleByFullRange => scaleType == RandomizeType.RandomInRange && !scalesUniformly;
        private bool DoesSetScaleByUniformRange => scaleType == RandomizeType.RandomInRange && scalesUniformly;
        private bool DoesSetScaleByCollection => scaleType == RandomizeType.RandomFromCollection;

        /// <summary>
        /// Awake runs before any Start, so other components see the randomized placement from their
        /// own Start onward.
        /// </summary>
        private void Awake() {
            Randomize();
        }

        private void Randomize() {
            // Each channel returns on UseCurrent without drawing from its Random, which is
            // harmless because every channel has its own instance.
            void SetRandomPosition(System.Random random) {
                if (postionType == RandomizeType.UseCurrent) {
                    return;
                }
                
                // The default arm is only reached by a value outside the three declared
                // RandomizeType members.
                Vector3 position = postionType switch {
                    RandomizeType.RandomInRange => GetRangeResult(random, positionMin, positionMax),
                    RandomizeType.RandomFromCollection => positionValues[random.Next(positionValues.Length)],
                    _ => throw new ArgumentOutOfRangeException()
                };
                
                switch (positionSpace) {
                    case Space.World:
                        Target.position = position;
                        break;
                    case Space.Self:
                        Target.localPosition = position;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            void SetRandomRotation(System.Random random) {
                if (rotationType == RandomizeType.UseCurrent) {
                    return;
                }
                
                Quaternion rotation = rotationType switch {
                    RandomizeType.RandomInRange => Quaternion.Euler(GetRangeResult(random, rotationMin, rotationMax)),
                    RandomizeType.RandomFromCollection => Quaternion.Euler(rotationValues[random.Next(rotationValues.Length)]),
                    _ => throw new ArgumentOutOfRangeException()
                };
                
                switch (rotationSpace) {
                    case Space.World:
                        Target.rotation = rotation;
                        break;
                    case Space.Self:
                        Target.localRotation = rotation;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            void SetRandomScale(System.Random random) {
                if (scaleType == RandomizeType.UseCurrent) {
                    return;
                }
                Vector3 scale = scaleType switch {
                    RandomizeType.RandomInRange => scalesUniformly ? 
                        Vector3.one * random.NextRange(scaleUniformMin, scaleUniformMax) : 
                        GetRangeResult(random, scaleMin, scaleMax),
                    RandomizeType.RandomFromCollection => scaleValues[random.Next(scaleValues.Length)],
                    _ => throw new ArgumentOutOfRangeException()
                };
                
                Target.localScale = scale;
            }
            
            // A child seed is drawn for every channel, even UseCurrent ones, always in position,
            // rotation, scale order, so changing one channel's mode or range never shifts the
            // values another channel receives; reordering these lines changes every outcome for
            // existing hashes and IDs.
            System.Random rootRandom = SaveRandomizer.GetRandomInstance(BaseHash, eventID);
            SetRandomPosition(new System.Random(rootRandom.Next()));
            SetRandomRotation(new System.Random(rootRandom.Next()));
            SetRandomScale(new System.Random(rootRandom.Next()));
        }

        /// <summary> Performs three NextRange executions to make a Vector3; </summary>
        private Vector3 GetRangeResult(System.Random random, Vector3 min, Vector3 max) {
            float x = random.NextRange(min.x, max.x);
            float y = random.NextRange(min.y, max.y);
            float z = random.NextRange(min.z, max.z);
            
            return new Vector3(x, y, z);
        }
        
        // Tooling
        
        private void OnDrawGizmosSelected() {
            // Only list-based positions get a preview; range mode draws nothing.
            if (DoesSetPositionByCollection) {
                foreach (Vector3 potentialPosition in positionValues) {
                    switch (positionSpace) {
                        case Space.World:
                            // The 1 by 2 by 1 cube is raised one unit so its base sits on the
                            // candidate point: its centre at y+1 with half-height 1 puts the
                            // bottom at y.
                            Gizmos.DrawCube(potentialPosition + Vector3.up, new Vector3(1, 2, 1));
                            break;
                        case Space.Self:
                            // Target.position minus Target.localPosition is the world point local
                            // coordinates are offset from, which matches the parent's origin when
                            // the parent has no rotation or scale.
                            Gizmos.DrawCube((Target.position - Target.localPosition) + potentialPosition + Vector3.up, new Vector3(1, 2, 1));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
