namespace TellaDor.Services
{
    public interface ILocalizationService
    {
        string Get(string key);
    }
}
