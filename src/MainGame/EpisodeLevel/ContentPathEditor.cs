using System.Drawing.Design;

namespace BrariTro.Episode1.Levels
{
    /// <summary>
    /// The level editor's picker for content paths (named by the [Editor] attributes of the level configs;
    /// its dialog belongs to the level editor, which is not part of the game).
    /// </summary>
    public class ContentPathEditor : UITypeEditor
    {
    }
}
