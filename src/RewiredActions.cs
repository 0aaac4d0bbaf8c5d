using System;
using UnityEngine;

// The program's input action ids, as in the input data file (Data/Input.xml).
public static class RewiredActions
{
    public const int Steer = 0, Throttle = 1, Brake = 2, Handbrake = 3, Ignition = 30, Starter = 31, IgnitionKey = 330, Siren = 397,
        InputDebug = 500, Vertical = 600, Strafe = 601, Run = 602, ZoomCameraHold = 603, ZoomCameraX = 604, ZoomCameraY = 605, CameraSpeed = 606;
}

// Marks an int list of action ids, picked in the inspector from the constants of the given type.
[AttributeUsage(AttributeTargets.Field)]
public class ActionIdPropertyAttribute : PropertyAttribute
{
    public Type ActionsType { get; }
    public ActionIdPropertyAttribute(Type actionsType) { ActionsType = actionsType; }
}

// The action ids that the camera actions read.
public static class Actions
{
    public const int Run = RewiredActions.Run, ZoomCameraHold = RewiredActions.ZoomCameraHold, ZoomCameraX = RewiredActions.ZoomCameraX,
        ZoomCameraY = RewiredActions.ZoomCameraY, Vertical = RewiredActions.Vertical, Strafe = RewiredActions.Strafe, CameraSpeed = RewiredActions.CameraSpeed;
}
