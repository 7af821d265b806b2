using Microsoft.Xna.Framework.Graphics;

namespace BrariTro.Episode1.Util
{
    /// <summary>
    /// Makes a model draw with an effect of the game's own instead of the one it was built with.
    /// </summary>
    public static class ChangeEffect
    {
        /// <summary>
        /// Sets the effect of every mesh part of the model; a texture of the replaced
        /// skinned effect is kept when the new one has none.
        /// </summary>
        public static void ReplaceEffectsUsedByModel(Model model, Effect effect)
        {
            SkinnedEffect skinned = effect as SkinnedEffect;
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    SkinnedEffect old = part.Effect as SkinnedEffect;
                    if (skinned != null && skinned.Texture == null && old != null)
                    {
                        skinned.Texture = old.Texture;
                    }
                    part.Effect = effect;
                }
            }
        }
    }
}
