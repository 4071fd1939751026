// Stand-in for the engine's Input System package (UnityEngine.InputSystem and .LowLevel), which no
// registry serves: devices of named controls, the input events that host/ queues, onEvent observers,
// the actions asset, and PlayerInput's pairing and message routing, as ../shared/STANDIN.md sets out.
// Only the members that src/ and host/ call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>One control changing on one device.</summary>
    public struct InputEventPtr
    {
        internal InputControl control;
        internal bool press;
        public bool HasButtonPress() => press;
        public IEnumerable<InputControl> GetAllButtonPresses() => press ? new[] { control } : Array.Empty<InputControl>();
    }
}

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public InputDevice device;
        internal object value = 0f;
        internal bool pressed => value is float f && f >= 0.5f;
    }

    public class InputDevice
    {
        public readonly string layout;
        internal readonly Dictionary<string, InputControl> controls = new();

        protected InputDevice(string layout, IEnumerable<string> names)
        {
            this.layout = layout;
            foreach (var name in names) controls[name] = new InputControl { device = this };
        }

        public InputControl this[string name] => controls.GetValueOrDefault(name);
    }

    public class Keyboard : InputDevice
    {
        public Keyboard() : base("Keyboard", "abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString())
            .Concat(new[] { "space", "enter", "upArrow", "downArrow", "leftArrow", "rightArrow" })) { }
    }

    public class Gamepad : InputDevice
    {
        public float lowFrequency, highFrequency;

        public Gamepad() : base("Gamepad", new[] { "buttonSouth", "buttonNorth", "buttonEast", "buttonWest", "leftShoulder",
            "rightShoulder", "leftTrigger", "rightTrigger", "start", "select", "leftStick", "rightStick" }) { }

        /// <summary>
        /// Only records the two speeds; the library's SetMotorSpeeds drives the pad's rumble
        /// motors.
        /// </summary>
        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            this.lowFrequency = lowFrequency;
            this.highFrequency = highFrequency;
        }
    }

    public static class InputControlPath
    {
        /// <summary>Finds the control that a path such as &lt;Keyboard&gt;/a names on the device.</summary>
        public static InputControl TryFindControl(InputDevice device, string path) =>
            path.StartsWith("<" + device.layout + ">/") ? device[path[(device.layout.Length + 3)..]] : null;
    }

    public class InputBinding
    {
        /// <summary>name is "negative" or "positive" on the parts of a 1D axis, else empty.</summary>
        public string path, action, groups = "", name = "";
        /// <summary>
        /// Returns path as is, whereas the library gives the override path when one is set.
        /// </summary>
        public string effectivePath => path;
        public static InputBinding MaskByGroup(string group) => new() { groups = group };
        public bool Matches(InputBinding binding) => binding.groups.Split(';').Contains(groups);
    }

    public class InputControlScheme
    {
        public string name, bindingGroup;
    }

    public class InputActionMap
    {
        public List<InputBinding> bindings = new();
    }

    public class InputActionAsset
    {
        public List<InputActionMap> actionMaps = new();
        public List<InputControlScheme> controlSchemes = new();
    }

    public class InputValue
    {
        internal object value;
        public T Get<T>() => (T)value;
    }

    public static class InputSystem
    {
        static List<Observer> observers = new();
        static Queue<(InputControl control, object value)> queue = new();

        public static Observer onEvent => new();

        /// <summary>Queues a change of the control to a float (buttons) or a Vector2 (sticks) for the next frame.</summary>
        public static void QueueEvent(InputControl control, object value) => queue.Enqueue((control, value));

        internal static void Process()
        {
            while (queue.TryDequeue(out var e))
            {
                var ev = new InputEventPtr { control = e.control, press = !e.control.pressed && e.value is float f && f >= 0.5f };
                e.control.value = e.value;
                foreach (var p in PlayerInput.all.ToList()) p.Route(e.control, ev.press);
                foreach (var o in observers.ToList().Where(o => o.where(ev))) o.call(ev);
            }
        }

        public class Observer : IDisposable
        {
            internal Func<InputEventPtr, bool> where = e => true;
            internal Action<InputEventPtr> call;

            public Observer Where(Func<InputEventPtr, bool> predicate)
            {
                where = predicate;
                return this;
            }

            public IDisposable Call(Action<InputEventPtr> action)
            {
                call = action;
                observers.Add(this);
                return this;
            }

            public void Dispose() => observers.Remove(this);
        }
    }

    public class PlayerInput : Component
    {
        public static List<PlayerInput> all = new();
        public InputActionAsset actions;
        public string currentControlScheme;
        public InputDevice[] devices = { };

        /// <summary>
        /// playerIndex and splitScreenIndex are ignored here, and no player index is assigned as
        /// the library does.
        /// </summary>
        public static PlayerInput Instantiate(GameObject original, int playerIndex, string controlScheme, int splitScreenIndex, InputDevice pairWithDevice)
        {
            var input = Object.Instantiate(original).GetComponentInChildren<PlayerInput>();
            input.currentControlScheme = controlScheme;
            input.devices = new[] { pairWithDevice };
            all.Add(input);
            return input;
        }

        public static PlayerInput FindFirstPairedToDevice(InputDevice device) => all.FirstOrDefault(p => p.devices.Contains(device));

        /// <summary>Sends "On" + action for each binding of this player's scheme that the changed control matches:
        /// axis parts and sticks on every change, buttons on a press only.</summary>
        internal void Route(InputControl control, bool press)
        {
            if (!devices.Contains(control.device)) return;
            var scheme = InputBinding.MaskByGroup(actions.controlSchemes.First(s => s.name == currentControlScheme).bindingGroup);
            var bindings = actions.actionMaps.SelectMany(m => m.bindings).Where(scheme.Matches).ToList();
            foreach (var binding in bindings.Where(b => InputControlPath.TryFindControl(control.device, b.path) == control))
            {
                var value = control.value;
                if (binding.name != "")
                    value = bindings.Where(b => b.action == binding.action && InputControlPath.TryFindControl(control.device, b.path)?.pressed == true)
                        .Sum(b => b.name == "negative" ? -1f : 1f);
                else if (value is float && !press) continue;
                gameObject.SendMessage("On" + char.ToUpper(binding.action[0]) + binding.action[1..], new InputValue { value = value });
            }
        }
    }
}
