// Stand-in for System.Drawing.Design.UITypeEditor (System.Drawing.Design.dll, Windows desktop only).
// The level configs name it in [Editor] attributes for the level editor's property grid; the game
// and XmlSerializer only need the type to exist.
namespace System.Drawing.Design
{
    public class UITypeEditor
    {
    }
}
