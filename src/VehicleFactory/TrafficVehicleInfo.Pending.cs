namespace VehicleFactory
{
    // The traffic vehicle ids (area 11 holds the full TrafficVehicleInfo; drop this file when merging it).
    public static class TrafficVehicleInfo
    {
        public enum Id { Car, Van, Truck, Bus, Ambulance, Police, FireTruck, Train, CRV, Mixta3CX }
    }
}
