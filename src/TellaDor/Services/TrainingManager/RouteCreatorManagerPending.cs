namespace TellaDor.Services.TrainingManager
{
    // Stands for RouteCreatorManager.cs (area 13) until that file compiles; delete this file when it does.
    public class RouteCreatorManager : UnityEngine.MonoBehaviour { }
}
namespace RouteCreator { }
