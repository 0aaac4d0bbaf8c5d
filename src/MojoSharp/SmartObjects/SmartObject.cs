using System.Collections.Generic;
using System.Linq;
using MojoSharp.Compilator;
using MojoSharp.IO;
using MojoSharp.Machine;
using TrainingManager;
using UnityEngine;
using VehicleDynamics;
using Zenject;

namespace MojoSharp.SmartObjects
{
    // A scene object that exercise scripts act on and that carries its own scripts. A script runs when the moment its
    // MethodName names comes (OnStart, OnUpdate, OnTriggerEnter, OnTriggerExit, OnHit), on that method's machine.
    public class SmartObject : MonoBehaviour
    {
        [Inject] DiContainer container;
        [Inject] IVehicleService vehicles;
        protected readonly Dictionary<string, VirtualMachine> machines = new Dictionary<string, VirtualMachine>();
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public List<TMScript> Scripts { get; } = new List<TMScript>();

        // The machines are made here, on the main thread, as the exercise loads (a machine's Init opens the exercise again).
        public void AddScripts(IEnumerable<TMScript> scripts)
        {
            if (scripts == null) return;
            Scripts.AddRange(scripts);
            texts.Clear();
            foreach (var method in Scripts.Select(s => s.MethodName).Where(m => m != null && !machines.ContainsKey(m)).ToList())
            {
                var machine = machines[method] = new VirtualMachine();
                machine.Init();
                machine.Inject(container);
            }
        }

        // Compiles the method's scripts (their code, or the file the editor saved it in, read once) and runs them on the method's
        // machine thread, unless it is still running or the exercise is over.
        protected void RunScripts(string method)
        {
            if (!texts.TryGetValue(method, out var code))
                texts[method] = code = string.Join("\n", Scripts.Where(s => s.MethodName == method)
                    .Select(s => string.IsNullOrEmpty(s.Code) ? FileIO.ReadScript(s.Folder, s.FileName) : s.Code));
            if (code.Trim().Length == 0 || VirtualMachine.exerciseFinished) return;
            Debug.Log($"[Mojo] {name}: {method}");
            machines[method].Run(Compiler.Compile(code));
        }

        protected bool IsTrainee(Collider other) => vehicles.MainVehicle != null && other.transform.IsChildOf(vehicles.MainVehicle.Model3D.transform);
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
            RunScripts("OnStart");
        }

        void Update()
        {
            if (ExerciseUpdateExecute) RunScripts("OnUpdate");
        }
    }

    // A trigger zone; its halo is a child marker sized like the zone, shown when visible. Its scripts run as the trainee's
    // vehicle enters or leaves it.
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

        void OnTriggerEnter(Collider other) { if (IsTrainee(other)) RunScripts("OnTriggerEnter"); }
        void OnTriggerExit(Collider other) { if (IsTrainee(other)) RunScripts("OnTriggerExit"); }
    }

    // A free route's entity: its OnHit scripts run as the trainee's vehicle hits it; FinishThread ends their machine's run.
    public class SmartFreeRoute : SmartObject
    {
        public GameObject ParentObject { get; set; }
        public void FinishThread() { if (machines.TryGetValue("OnHit", out var machine)) machine.FinishThread = true; }
        void OnTriggerEnter(Collider other) { if (IsTrainee(other)) RunScripts("OnHit"); }
    }
}
