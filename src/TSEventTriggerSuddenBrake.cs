/*
 * A trigger that, on its first entry, waits until a car has reserved the configured starting
 * point, switches that car's AI off, holds it stopped for stopTime seconds, then restores its AI.
 * It never spawns a car of its own.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TSEventTriggerSuddenBrake : TSEventTrigger
{
	public float stopTime = 10f;
	/// <summary>
	/// Built once in Awake, so changing stopTime later does not change the wait.
	/// </summary>
	private WaitForSeconds stopWait;

	private void OnTriggerEnter()
	{
		// isTriggered is set inside the coroutine and never cleared here, so the trigger fires
		// only once.
		if (!isTriggered)
		{
			StartCoroutine(CheckForPointsCarReference());
		}
	}

	public override void Awake()
	{
		base.Awake();
		stopWait = new WaitForSeconds(stopTime);
	}

	public override void InitializeMe()
	{
		// This replaces the base setup instead of calling it.
		spawnCarOnStartingPoint = false;
	}

	private IEnumerator CheckForPointsCarReference()
	{
		isTriggered = true;
		// Polls once per frame until a car reserves the starting point; if tAI is already set, the
		// loop is skipped.
		while (tAI == null)
		{
			if (manager.lanes[startingPoint.lane].points[startingPoint.point].carwhoReserved != null)
			{
				tAI = manager.lanes[startingPoint.lane].points[startingPoint.point].carwhoReserved;
				nav = tAI.GetComponent<TSNavigation>();
				break;
			}
			yield return null;
		}
		DisableCarAI();
		tAI.GetComponent<TSSimpleCar>().OnAIUpdate(0f, 1f, 0f, false);
		yield return stopWait;
		EnableCarAI();
		// Cleared so the next run looks up a fresh car.
		tAI = null;
	}
}
