namespace GarteZo.Localization
{
    /// <summary>
    /// Marker type for IStringLocalizer&lt;Strings&gt;. Its full name is the base name of the
    /// embedded resources Strings.resx (Russian, the default) and Strings.uk.resx (Ukrainian).
    /// </summary>
    public class Strings
    {
    }
}
