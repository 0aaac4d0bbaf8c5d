using System.Collections.Generic;
using TrainingManager;
using UnityEngine;

namespace MojoSharp.SmartObjects
{
    // A scene object that exercise scripts act on and that carries its own scripts.
    public class SmartObject : MonoBehaviour
    {
        public List<TMScript> Scripts { get; } = new List<TMScript>();

        public void AddScripts(IEnumerable<TMScript> scripts) { if (scripts != null) Scripts.AddRange(scripts); }
    }

    public class SmartUserVehicle : SmartObject { }

    // The exercise itself: OnStart starts it and switches its per-frame script execution on.
    public class SmartExercise : SmartObject
    {
        public bool Started { get; private set; }
        public bool ExerciseUpdateExecute { get; set; }

        public void OnStart()
        {
            Started = true;
            ExerciseUpdateExecute = true;
        }
    }

    // A trigger zone; its halo is a child marker sized like the zone, shown when visible.
    public class SmartTrigger : SmartObject
    {
        public GameObject Halo { get; private set; }
        public HaloType HaloType { get; private set; }

        public void SetHalo(HaloType halo, Vector3 size, Vector3 offset, bool visible)
        {
            HaloType = halo;
            if (Halo == null)
            {
                Halo = new GameObject("Halo");
                Halo.transform.SetParent(transform, false);
            }
            Halo.transform.localPosition = offset;
            Halo.transform.localScale = size;
            Halo.SetActive(visible && halo != HaloType.None);
        }
    }
}
