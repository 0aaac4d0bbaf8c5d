namespace TellaDor.Services
{
    public interface ILocalizationService
    {
        string Get(string key);
        // The current language's setting of that type (e.g. its speed limits), or null.
        T GetSetting<T>() where T : ConfigurableSetting => null;
        void AddSetting(ConfigurableSetting setting) { }
    }
}
