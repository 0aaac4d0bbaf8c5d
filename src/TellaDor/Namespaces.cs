// Namespaces and an interface that the program's files name.
namespace TellaDor.Services.Interop
{
    public interface IInterOpResult { }
}

namespace TellaDor.Util { }
namespace TellaDor.Services.Serialization { }
namespace TellaDor.Services.Network { }
namespace TellaDor.Interfaces.Orchestrator { }
