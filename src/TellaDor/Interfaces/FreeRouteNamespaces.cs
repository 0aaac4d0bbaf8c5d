// Namespaces the free-route manager imports; the types it uses from them live in TellaDor.Services.
namespace TellaDor.Interfaces.Aws { }
namespace TellaDor.Interfaces.Generic { }
namespace TellaDor.Interfaces.LocalizationService { }
namespace TellaDor.Interfaces.TMController { }
namespace TellaDor.Interfaces.TrainingManager { }
namespace UtilsUnity { }
