namespace TellaDor.Scenarios
{
    // The program's parts as error sources (the application id of a reported error).
    public enum ScenarioAppID { PROXIMITY_COLLISION = 1, CAMERA_SERVICE = 2, CAMERA_BEHAVIOUR = 3 }
}
