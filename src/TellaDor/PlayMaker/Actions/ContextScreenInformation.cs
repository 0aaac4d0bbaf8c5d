/*
 * Builds a HUDInfoScreenData from the inspector's background flag, the posX value, and two FSM
 * object variables holding statistics screen data and exercise results, then stores it in
 * ScreenDataContainer.
 */
using TellaDor.HUD;
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace TellaDor.PlayMaker.Actions
{
    [ActionCategory("JALTALOR InfoScreen")]
    [Tooltip("Sets positioning and display screen")]
    public partial class ContextScreenInformation : ContextFsmStateAction
    {
        public bool background;
        public FsmObject ScreenDataContainer;
        public FsmObject StatisticsScreenData;
        public FsmObject EndResults;

        public override void ExecuteContextOperation()
        {
            HUDInfoScreenData screenData = ScriptableObject.CreateInstance<HUDInfoScreenData>();
            screenData.background = background;
            screenData.position = posX;
            // If either variable is empty or holds the wrong type, the as cast leaves that field
            // null instead of throwing.
            screenData.statsScreenData = StatisticsScreenData.Value as HUDExcerciseStatisticsScreenData;
            screenData.exerciseResults = EndResults.Value as ExerciseResult;
            ScreenDataContainer.Value = screenData;

            Finish();
        }
    }
}
