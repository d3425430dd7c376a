// Stand-in for Unity's UI controls (UnityEngine.UI): a Button clicks, a Toggle notifies each change.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Selectable : MonoBehaviour
{
    /// <summary>
    /// A plain field here; Unity's setter also updates the control's visual state.
    /// </summary>
    public bool interactable = true;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick = new();
}

public class Toggle : Selectable
{
    public class ToggleEvent : UnityEvent<bool> { }

    public ToggleEvent onValueChanged = new();
    bool value;

    public bool isOn
    {
        get => value;
        set
        {
            if (this.value == value)
                return;
            this.value = value;
            onValueChanged.Invoke(value);
        }
    }
}

public class Image : MonoBehaviour
{
    public Sprite? sprite;
}
