using Microsoft.Xna.Framework;

namespace BrariTro.Episode1.Components
{
    /// <summary>
    /// Interface for components which should be reloadable.
    /// </summary>
    public interface IConfigComponent : IGameComponent
    {
        void UpdateWorld();
        void ReloadConfig();
    }
}
