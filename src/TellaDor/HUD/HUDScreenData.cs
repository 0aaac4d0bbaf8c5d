/*
 * ScriptableObject data holders for HUD screens: statistics rows, an exercise to confirm with its
 * parameters, and info-screen layout and results.
 */
using System.Collections.Generic;
using MojoSharp.Machine;
using UnityEngine;

namespace TellaDor.HUD
{
    public enum HUDScreenPosition { LEFT, CENTER, RIGHT }

    // Data handed to the HUD screens through FSM object variables.
    public class HUDExcerciseStatisticsScreenData : ScriptableObject
    {
        public ResultsRows Stats;
    }

    public class HUDExerciseConfirmScreenData : ScriptableObject
    {
        public IExerciseConfiguration ExerciseConfiguration;
        public IDictionary<string, string> Params;
    }

    public class HUDInfoScreenData : ScriptableObject
    {
        public bool background;
        /// <summary>
        /// Places the info screen at the left, the centre or the right.
        /// </summary>
        public HUDScreenPosition position;
        public HUDExcerciseStatisticsScreenData statsScreenData;
        public ExerciseResult exerciseResults;
    }

    public class ExerciseResult : ScriptableObject
    {
    }
}
