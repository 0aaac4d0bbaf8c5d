using System;

namespace TellaDor.Services.Infraction
{
    // The exercise's infractions: each breach reported by the vehicle's infraction components, counted by id.
    public interface IInfractionService
    {
        void SubscribeAnyInfraction(Action<InfractionEventData> onInfraction);
        void UnSubscribeAnyInfraction(Action<InfractionEventData> onInfraction);
    }
}
