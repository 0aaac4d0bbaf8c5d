/// <summary>
/// String extensions that append a file extension, adding the dot only when the extension lacks
/// one.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// A null or empty extension returns the name unchanged.
    /// </summary>
    public static string AddExtension(this string name, string extension) =>
        string.IsNullOrEmpty(extension) ? name : name + (extension.StartsWith(".") ? extension : "." + extension);

    // name + suffix + extension, e.g. ("CamerasConfig", "0", "csv") -> "CamerasConfig0.csv".
    public static string AddExtension(this string name, string suffix, string extension) => AddExtension(name + suffix, extension);
}
