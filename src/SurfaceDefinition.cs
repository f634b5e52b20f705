/*
 * Serializable surface descriptor holding a SurfaceType. The private constructor means only
 * Default, set to Concrete, is built in code, and other instances come from serialized fields.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ObraNex.ENA4
{
    [Serializable]
    [PublicAPI]
    public class SurfaceDefinition
    {
        public static readonly SurfaceDefinition Default = new SurfaceDefinition(SurfaceType.Concrete);

        [SerializeField]
        private SurfaceType surfaceType;

        public SurfaceType Type => surfaceType;

        private SurfaceDefinition(SurfaceType type)
        {
            surfaceType = type;
        }
    }
}
