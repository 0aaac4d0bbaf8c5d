public static class StringUtils
{
    public static string AddExtension(string name, string extension) =>
        string.IsNullOrEmpty(extension) ? name : name + (extension.StartsWith(".") ? extension : "." + extension);
}
