// Interfaces that the context actions name and whose services belong to later areas.
namespace TellaDor.Services.Interop
{
    public interface IInterOpResult { }
}

namespace TellaDor.Services.TrainingManager
{
    public interface ITrainingManagerGlobalService
    {
        void Clear();
    }
}

namespace TellaDor.Util { }
namespace TellaDor.Services.Serialization { }
namespace TellaDor.Services.Network { }
namespace TellaDor.Interfaces.Orchestrator { }
