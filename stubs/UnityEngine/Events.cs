// Stand-in for Unity's events (UnityEngine.Events): listeners added at run time, invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase { }

public class UnityEvent : UnityEventBase
{
    readonly List<UnityAction> listeners = new();
    public void AddListener(UnityAction call) => listeners.Add(call);
    /// <summary>
    /// Adding a listener during Invoke makes List.ForEach throw here; Unity defers it.
    /// </summary>
    public void Invoke() => listeners.ForEach(l => l());
}

public class UnityEvent<T0> : UnityEventBase
{
    readonly List<UnityAction<T0>> listeners = new();
    public void AddListener(UnityAction<T0> call) => listeners.Add(call);
    public void Invoke(T0 arg0) => listeners.ForEach(l => l(arg0));
}
