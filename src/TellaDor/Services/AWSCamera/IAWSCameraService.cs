/*
 * Declares the camera service's contract and two small services beside it. SpecialScreenService
 * keeps, for each special screen id, the pixel rectangle it was last shown at, and forgets it when
 * the screen is hidden. GlobalCameraService reads the display layout from the configuration once,
 * in its constructor, so later configuration changes are not seen.
 */
using System;
using TellaDor.Services.AWSCamera;
using UnityEngine;

namespace TellaDor.Services
{
    // The scene's cameras: the driving view on the vehicle's pivots, the bus passenger inset, external views and impairments.
    public interface IAWSCameraService : ISceneService, IDisposable
    {
        Transform MainCamera { get; }
        ILogicCamera MainLogicCamera { get; }
        GameObject CurrentPivot { get; }
        event CameraPivotChanged OnCameraPivotChanged;
        event CeilingChanged OnCeilingChanged;
        void EnablePassengerCamera(bool enable);
        Pivot FirstPivot(PIVOT_TYPE pType);
        void SetDrivingCamera();
        void SetCamera(PIVOT_TYPE pivotType);
        void SetCamera(PIVOT_TYPE pivotType, int position);
        void ChangeToCameraAndPivot(int posCamera, PIVOT_TYPE pivotType);
        void OnBreathalyerLevel(BreathalyzerLevel level);
        void OnTirednessLevel(TirednessLevel level);
        void OnNextTirednessLevel(bool nextLevel);
        void OnNextBreathalyerLevel(bool nextLevel);
    }

    public enum SpecialScreenID { PassengerCam }

    public interface ISpecialScreenService
    {
        void ShowScreen(SpecialScreenID id, int x, int y, int w, int h);
        void HideScreen(SpecialScreenID id);
    }

    // Screens shown over the main view (e.g. the passenger camera inset), kept with their pixel rectangles.
    public class SpecialScreenService : ISpecialScreenService
    {
        /// <summary>
        /// Holds one rectangle per id: showing an id again replaces its rectangle, and hiding an id
        /// that is not shown does nothing.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<SpecialScreenID, (int x, int y, int w, int h)> shown = new System.Collections.Generic.Dictionary<SpecialScreenID, (int, int, int, int)>();
        public void ShowScreen(SpecialScreenID id, int x, int y, int w, int h) => shown[id] = (x, y, w, h);
        public void HideScreen(SpecialScreenID id) => shown.Remove(id);
        /// <summary>
        /// Returns false, with a default rectangle, while the id is hidden or was never shown.
        /// </summary>
        public bool TryGetScreen(SpecialScreenID id, out (int x, int y, int w, int h) rect) => shown.TryGetValue(id, out rect);
    }

    public interface IGlobalCameraService
    {
        bool IsMultiDisplay { get; }
        int NumLogicScreens();
    }

    // The display layout from the configuration: Camera_MultiDisplay (one display per screen) and Camera_LogicScreens.
    public class GlobalCameraService : IGlobalCameraService
    {
        readonly bool multi;
        readonly int screens = 1;
        public GlobalCameraService(TellaDor.Configuration.IConfiguration configuration)
        {
            configuration.TryGetValue("Camera_MultiDisplay", out multi);
            // A missing, zero or negative Camera_LogicScreens leaves the default of one screen; a
            // value of 3 gives three logic screens.
            if (configuration.TryGetValue("Camera_LogicScreens", out int n) && n > 0) screens = n;
        }
        public bool IsMultiDisplay => multi;
        public int NumLogicScreens() => screens;
    }
}
