// Stand-in for keijiro's VJUI Knob (a rotary UI control): a Selectable holding a value that reports its changes.
using UnityEngine.Events;
using UnityEngine.UI;

namespace VJUI
{
    public class Knob : Selectable
    {
        class ValueChangedEvent : UnityEvent<float> { }

        float knobValue;
        public Graphic graphic;
        public UnityEvent<float> onValueChanged = new ValueChangedEvent();

        public float value {
            get { return knobValue; }
            set {
                if (knobValue == value) return;
                knobValue = value;
                onValueChanged?.Invoke(value);
            }
        }
    }
}
