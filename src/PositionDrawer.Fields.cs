/*
 * Holds the drawer's colour (red by default) and its queue of positions.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PositionDrawer
{
	public Color c = Color.red;
	Queue<Vector3> positionQueue;
}
