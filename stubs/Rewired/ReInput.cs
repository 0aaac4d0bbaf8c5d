// Stand-in for Rewired (input library): the ReInput entry point and the InputManager component that loads the input data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static int sampledFrame = -1;
        static double lastTime;
        public static bool isReady { get; private set; }
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();
        public static ControllerHelper controllers { get; } = new ControllerHelper();
        // Raised before each frame's sampling: custom controllers write their element values here.
        public static event Action InputSourceUpdateEvent;

        static ReInput() { EngineLoop.ResetHook += Clear; }

        internal static void Clear()
        {
            isReady = false; sampledFrame = -1; lastTime = 0; InputSourceUpdateEvent = null;
            players.list.Clear(); mapping.actions.Clear(); controllers.list.Clear();
        }

        // Samples every player once per frame (on the input manager's early Update, or on the first query of the frame).
        internal static void Update()
        {
            if (!isReady || sampledFrame == Time.frameCount) return;
            sampledFrame = Time.frameCount;
            double now = Time.timeAsDouble, dt = Math.Max(0, now - lastTime);
            lastTime = now;
            InputSourceUpdateEvent?.Invoke();
            foreach (var p in players.list) p.Sample(now, dt);
            foreach (var p in players.list.ToList()) p.Dispatch();
        }

        public class PlayerHelper
        {
            internal readonly List<Player> list = new List<Player>();
            public Player GetPlayer(string name) => list.FirstOrDefault(p => p.name == name);
        }

        public class MappingHelper
        {
            internal readonly List<InputAction> actions = new List<InputAction>();
            public IEnumerable<InputAction> Actions => actions;
            public InputAction GetAction(int id) => actions.FirstOrDefault(a => a.id == id);
            public InputAction GetAction(string name) => actions.FirstOrDefault(a => a.name == name);
            public int GetActionId(string name) => GetAction(name)?.id ?? -1;
        }

        public class ControllerHelper
        {
            internal readonly List<Controller> list = new List<Controller>();
            public CustomController GetCustomController(string name) => list.OfType<CustomController>().FirstOrDefault(c => c.name == name);

            // A device is plugged in: it joins the players whose data names its controller.
            public Joystick ConnectJoystick(string name)
            {
                // Rewired has no such call and finds joysticks itself; here a repeated name reuses
                // the joystick, and every player whose maps fit it gets it assigned.
                var j = list.OfType<Joystick>().FirstOrDefault(c => c.name == name) ?? Add(new Joystick(), name, ControllerType.Joystick);
                foreach (var p in players.list)
                    if (p.controllers.maps.list.Any(m => m.Fits(j))) p.controllers.Add(j);
                return j;
            }

            internal T Add<T>(T c, string name, ControllerType type) where T : Controller
            {
                c.id = list.Count; c.name = name; c.type = type;
                list.Add(c);
                return c;
            }
        }

        // Reads the data: <Action id name type category/>, <Player id name/> holding <Map controller category [name] [allActions]
        // [enabled]> with <Element index|key action [scale]/>, and <CustomController name player/>.
        internal static void Load(string file)
        {
            Clear();
            var root = XDocument.Load(file).Root;
            foreach (var a in root.Elements("Action"))
                mapping.actions.Add(new InputAction
                {
                    id = (int)a.Attribute("id"), name = (string)a.Attribute("name"), categoryId = (int?)a.Attribute("category") ?? 0,
                    type = (string)a.Attribute("type") == "Axis" ? InputActionType.Axis : InputActionType.Button
                });
            var devices = new Controller[] { controllers.Add(new Keyboard(), "Keyboard", ControllerType.Keyboard), controllers.Add(new Mouse(), "Mouse", ControllerType.Mouse) };
            foreach (var c in root.Elements("CustomController")) controllers.Add(new CustomController(), (string)c.Attribute("name"), ControllerType.Custom);
            foreach (var pe in root.Elements("Player"))
            {
                var p = new Player { id = (int)pe.Attribute("id"), name = (string)pe.Attribute("name") };
                players.list.Add(p);
                foreach (var me in pe.Elements("Map"))
                {
                    var m = new ControllerMap
                    {
                        controllerType = Enum.Parse<ControllerType>((string)me.Attribute("controller")), categoryName = (string)me.Attribute("category"),
                        controllerName = (string)me.Attribute("name"), allActions = (bool?)me.Attribute("allActions") ?? false,
                        enabled = (bool?)me.Attribute("enabled") ?? true
                    };
                    foreach (var e in me.Elements("Element"))
                        m.elements.Add(new ActionElementMap
                        {
                            actionId = (int)e.Attribute("action"), scale = (float?)e.Attribute("scale") ?? 1f,
                            elementIndex = e.Attribute("key") != null ? (int)Enum.Parse<KeyCode>((string)e.Attribute("key")) : (int)e.Attribute("index")
                        });
                    p.controllers.maps.list.Add(m);
                }
                foreach (var device in devices)
                    if (p.controllers.maps.list.Any(m => m.Fits(device))) p.controllers.Add(device);
            }
            foreach (var c in root.Elements("CustomController"))
                players.GetPlayer((string)c.Attribute("player"))?.controllers.Add(controllers.GetCustomController((string)c.Attribute("name")));
            isReady = true;
        }
    }

    // Rewired's scene component: loads the input data on Awake and samples input before other scripts update.
    [DefaultExecutionOrder(-30000)]
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Rewired's InputManager keeps its data serialized on the component, but this stub reads
        /// the XML file at this path; if the file is missing, ReInput stays not ready.
        /// </summary>
        public string dataFile;

        void Awake()
        {
            if (File.Exists(dataFile)) ReInput.Load(dataFile);
            else Debug.LogError("[Rewired] input data not found: " + dataFile);
        }

        void Update() => ReInput.Update();
        void OnDestroy() => ReInput.Clear();
    }
}
