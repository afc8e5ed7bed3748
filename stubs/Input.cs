// Stand-in for Unity's Input System: InputValue, InputAction(Reference), Keyboard, and the host's side of the
// devices: InputSystem.Send delivers an action as PlayerInput does in Send Messages mode.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object value;
        internal InputValue(object value) { this.value = value; }
        public TValue Get<TValue>() where TValue : struct => value is TValue v ? v : default;
    }

    public class InputAction
    {
        // The value each action carries now, by action name.
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public string name { get; }
        public InputAction(string name) { this.name = name; }
        public TValue ReadValue<TValue>() where TValue : struct => values.TryGetValue(name, out var v) && v is TValue t ? t : default;
    }

    public class InputActionReference : Object
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => new InputActionReference { action = action };
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl backquoteKey { get; } = new KeyControl();
    }

    public static class InputSystem
    {
        // The host's side: the action takes the value and "On" + its name is sent with it to the player's object.
        public static void Send(GameObject player, string actionName, object value = null)
        {
            InputAction.values[actionName] = value;
            player.SendMessage("On" + actionName, new InputValue(value));
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        int pressedFrame = -1;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        // The host's side: a press, seen during the next frame.
        public void Press() => pressedFrame = Time.frameCount + 1;
    }
}
