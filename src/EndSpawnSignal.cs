/*
 * Carries no data; sending this type is itself the signal.
 */
using UnityEngine;
using Zenject;

public class EndSpawnSignal
{
}
