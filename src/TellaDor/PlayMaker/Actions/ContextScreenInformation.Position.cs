/*
 * Adds a horizontal HUD position to the action, centred by default.
 */
using TellaDor.HUD;

namespace TellaDor.PlayMaker.Actions
{
    public partial class ContextScreenInformation
    {
        public HUDScreenPosition posX = HUDScreenPosition.CENTER;
    }
}
