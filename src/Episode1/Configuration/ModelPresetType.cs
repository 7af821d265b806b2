namespace BrariTro.Episode1.Configuration
{
    /// <summary>
    /// What a preset stands for.
    /// </summary>
    public enum ModelPresetType
    {
        Level,
        Character,
        Textures
    }
}
