namespace SetupLanbero.Utils.MExtension
{
    /// <summary>
    /// Glyphs of the Segoe MDL2 Assets font, by code point.
    /// </summary>
    public enum LanberoIconCode
    {
        Close = 0xE8BB,
        Copy = 0xE8C8,
        Minimize = 0xE921,
        Maximize = 0xE922,
        Restore = 0xE923,
        Warning = 0xE7BA,
        Error = 0xEA39
    }
}
