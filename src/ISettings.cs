/// <summary>
/// Marker of the settings assets that the configuration serves by type.
/// </summary>
public interface ISettings
{
}
