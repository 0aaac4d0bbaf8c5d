using System.Collections.Generic;
using System.Linq;
using VehicleDynamics;

namespace TellaDor.Services
{
    // The rear-view mirrors of the user's vehicles: randomizing turns each off its regulated pose; the check says whether all
    // are back on it.
    public class RearviewService : IRearviewService
    {
        readonly IVehicleService vehicles;

        public RearviewService(IVehicleService vehicles) { this.vehicles = vehicles; }

        IEnumerable<RearviewMirrors> Mirrors => vehicles.SelectMany(v => v.GetComponentsInVehicle<RearviewMirrors>());

        public bool CheckMirrorsRegulation() => Mirrors.All(m => m.Regulated);

        public void RandomizeMirrorsRegulation()
        {
            foreach (var mirrors in Mirrors) mirrors.Misadjust();
        }
    }
}
