// Stand-in for the EasyButtons inspector plugin: the [Button] marker only (no inspector here).
using System;

namespace EasyButtons
{
    public enum ButtonMode { AlwaysEnabled, EnabledInPlayMode, DisabledInPlayMode }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
        public ButtonAttribute(ButtonMode mode = ButtonMode.AlwaysEnabled) { Mode = mode; }

        public ButtonMode Mode { get; }
    }
}
