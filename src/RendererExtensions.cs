/*
 * Sets one float or colour shader property through a MaterialPropertyBlock, so it applies to this
 * renderer alone without changing its shared materials.
 */
using System;

using UnityEngine;

public static class RendererExtensions
{
    [Obsolete("Functionality is provided by base UserInterfaceObject.")]
    public static void ApplyPerMaterialProperty(this Renderer renderer, string name, float property)
    {
        var propBlock = new MaterialPropertyBlock();
        // The current block is read first so properties already set on the renderer are kept;
        // setting back a fresh block would wipe them.
        renderer.GetPropertyBlock(propBlock);
        propBlock.AddFloat(name, property);
        renderer.SetPropertyBlock(propBlock);
    }

    [Obsolete("Functionality is provided by base UserInterfaceObject.")]
    public static void ApplyPerMaterialProperty(this Renderer renderer, string name, Color property)
    {
        var propBlock = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(propBlock);
        propBlock.AddColor(name, property);
        renderer.SetPropertyBlock(propBlock);
    }
}
