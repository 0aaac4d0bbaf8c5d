/*
 * Answers distance queries about radar stimuli on demand; Update and FinalizeInScene do nothing.
 * Both queries clear the shared result fields first and then scan the current stimuli. The array
 * returned by HasEntitiesInThisDistances is the same instance on every call, so the next query
 * overwrites it.
 */
using Perception.Stimulus;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Perception.Sensor
{
    [System.Serializable]
    public class ProximityRadarSensor : SensorBase
    {
        bool[] _hasEntitiesInThisDistances = new bool[3];
        bool _hasAnyEntityInFrontOf = false;
        float _offsetDistanceToEntity = 3;

        public IEnumerable<RadarStimulus> EntitiesDetected { get; set; }

        public void Init(IEnumerable<RadarStimulus> entitiesDetected)
        {
            EntitiesDetected = entitiesDetected;
        }

        public override void Update()
        {
        }

        public override void FinalizeInScene()
        {
        }

        /// <summary>
        /// distances needs at least three entries, from nearest to farthest. Entities at distance 0
        /// are skipped, and the first entity within distances[0] returns at once. With {2,5,10}, an
        /// entity at 4 gives [false,true,false]; if one at 1.5 follows, the result is
        /// [true,true,false].
        /// </summary>
        public bool[] HasEntitiesInThisDistances(float[] distances)
        {
            ResetParams();
            foreach (var entity in EntitiesDetected)
            {
                if (entity.distance != 0)
                {
                    if (entity.distance <= distances[0])
                    {
                        _hasEntitiesInThisDistances[0] = true;
                        return _hasEntitiesInThisDistances;
                    }

                    if (entity.distance <= distances[1])
                    {
                        _hasEntitiesInThisDistances[1] = true;
                    }
                    else
                    {
                        // The outer band is set only for entities beyond distances[1].
                        if (!_hasEntitiesInThisDistances[2] && entity.distance <= distances[2])
                        {
                            _hasEntitiesInThisDistances[2] = true;
                        }
                    }
                }
            }

            return _hasEntitiesInThisDistances;
        }

        /// <summary>
        /// Unlike the banded query, this one does not skip entities at distance 0, so they always
        /// count as in front.
        /// </summary>
        public bool HasAnyEntityInFrontOf(float distance)
        {
            ResetParams();
            foreach (var entity in EntitiesDetected)
            {
                if (entity.distance <= distance)
                {
                    _hasAnyEntityInFrontOf = true;
                    return _hasAnyEntityInFrontOf;
                }
            }

            return _hasAnyEntityInFrontOf;
        }

        /// <summary>
        /// Clears both fields, and so also any array an earlier caller still holds.
        /// </summary>
        private void ResetParams()
        {
            for (int i = 0; i < _hasEntitiesInThisDistances.Length; i++)
            {
                _hasEntitiesInThisDistances[i] = false;
            }

            _hasAnyEntityInFrontOf = false;
        }
    }
}
