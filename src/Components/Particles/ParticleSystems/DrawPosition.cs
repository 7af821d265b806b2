/*
 * Enums for particle systems: the layer a system is drawn in, relative to fluid, background items,
 * platforms and characters, and its blend state.
 */
using BrariTro.Episode1.Components.Particles;

namespace BrariTro.Episode1.Components.Particles.ParticleSystems
{
    public enum DrawPosition
    {
        BeforeFluid, BeforeBackgroundItems, BeforePlatforms, BeforeCharacters, AfterCharacters
    }
}

namespace BrariTro.Episode1.Components.Particles
{
    public enum BlendStateEnum
    {
        Additive, AlphaBlend, NonPremultiplied, Opaque, Other
    }
}
