namespace TellaDor.Services.SceneryService
{
    // The exercise's scenery (injected into the camera service; it calls nothing on it).
    public interface ISceneryService { }

    public class SceneryService : ISceneryService { }
}
