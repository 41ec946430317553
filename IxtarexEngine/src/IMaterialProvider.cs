/*
 * Exposes a set of materials, lets a named material be overridden, optionally keeping its original
 * parameters, and raises an event when materials change.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public interface IMaterialProvider
    {
        IEnumerable<Material> Materials { get; }
        void OverrideMaterial(string name, Material material, bool keepOriginalParameters);
        event EventHandler OnMaterialsChanged;
    }
}
