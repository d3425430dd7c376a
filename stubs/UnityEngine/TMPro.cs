// Stand-in for TextMeshPro's dropdown (TMPro): options, and a value whose set notifies.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public class TMP_Dropdown : Selectable
{
    public class DropdownEvent : UnityEvent<int> { }

    public DropdownEvent onValueChanged = new();
    public List<string> options = new();
    int current;

    public int value
    {
        get => current;
        set
        {
            // Unlike TMP, there is no clamping to the options, and an unchanged value still
            // notifies.
            SetValueWithoutNotify(value);
            onValueChanged.Invoke(current);
        }
    }

    public void ClearOptions() => options.Clear();

    public void AddOptions(List<string> names) => options.AddRange(names);

    public void SetValueWithoutNotify(int input) => current = input;
}
