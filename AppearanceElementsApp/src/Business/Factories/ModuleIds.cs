/*
 * Holds fixed module Guid values, exposed as static properties on a struct that has no instance
 * state.
 */
using Jalsavo.DataVault.Entities.Base;

namespace AppearanceElementsApp.Business.Factories;

internal struct ModuleIds
{
    /// <summary>
    /// Each getter parses its string into a new Guid on every access. Values compare equal across
    /// calls but are not cached.
    /// </summary>
    public static Guid SurfaceBrilliance => new Guid("81bbcb5a-206f-4d94-ab52-7c2911275860");
    public static Guid EffectFinish => new Guid("ae5dd839-20de-4348-88dc-b7fe7248772c");
    public static Guid Texture => new Guid("37ea67bd-9f2c-460b-bbc7-4fff34886c91");
    public static Guid CrossCutAdhesion => new Guid("ef5cb694-4423-4853-8950-21d0c25cfb33");
    public static Guid LinearScratch => new Guid("c0956c75-139d-4721-9034-a4baacd4f0ad");
    public static Guid PolishingQuality => new Guid("55e7a0e4-26fc-4637-aecb-7e78a0625d55");
    public static Guid VisualDemo => new Guid("21f239b9-3b47-468b-84f4-9f7a6f37d79d");
} 
