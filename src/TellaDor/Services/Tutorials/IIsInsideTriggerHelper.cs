namespace TellaDor.Services.Tutorials
{
    public interface IIsInsideTriggerHelper
    {
        bool IsInsideTrigger(string triggerName, string vehicleName);
    }
}

namespace TellaDor.Creators.TrainingManager { }
