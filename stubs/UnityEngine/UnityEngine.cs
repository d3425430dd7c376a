// Stand-in for the Unity engine's core (UnityEngine): objects, hierarchy, components and the
// coroutine frame loop, with only what the plug-in, the example host and the tests call. Like
// Unity's own API it carries no nullable annotations.
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; } = "";

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, new InstantiateParameters());

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, new InstantiateParameters { parent = parent });

    /// <summary>
    /// Copies the whole GameObject under the original with every component, so the copy works on
    /// its own: references inside the copied hierarchy point into the copy, and events start with
    /// no listeners.
    /// </summary>
    public static T Instantiate<T>(T original, InstantiateParameters parameters) where T : Object
    {
        var source = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var copy = CopyTree(source, parameters.parent, map);
        copy.name = source.name + "(Clone)";
        // Unlike Unity, which copies only serialized fields and keeps persistent event listeners,
        // this stub copies every field shallowly through MemberwiseClone and gives each event a
        // fresh empty instance.
        foreach (var component in map.Values.OfType<Component>().Where(c => !(c is Transform)))
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(component);
                    if (value is UnityEventBase)
                        field.SetValue(component, Activator.CreateInstance(value.GetType()));
                    else if (value is Object o && map.TryGetValue(o, out var mapped))
                        field.SetValue(component, mapped);
                }
            }
        }
        // Unlike Unity, no Awake runs on the clones.
        return (T)map[original];
    }

    static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(source.name, false);
        copy.SetActive(source.activeSelf);
        map[source] = copy;
        foreach (var component in source.components)
        {
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
            map[component] = clone;
        }
        copy.transform.children = new List<Transform>();
        copy.transform.parent = null;
        copy.transform.SetParent(parent);
        foreach (var child in source.transform.children)
            CopyTree(child.gameObject, copy.transform, map);
        return copy;
    }

    /// <summary>Takes a GameObject out of its hierarchy at once.</summary>
    public static void Destroy(Object obj)
    {
        // Unlike Unity, which destroys at the end of the frame and also removes components, this
        // stub only detaches a GameObject at once and leaves a component passed here in place.
        if (obj is GameObject g)
            g.transform.SetParent(null);
    }
}

public struct InstantiateParameters
{
    public Transform parent;
}

public sealed class GameObject : Object
{
    public readonly List<Component> components = new();
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name) : this(name, true) { }

    internal GameObject(string name, bool withTransform)
    {
        this.name = name;
        if (withTransform)
            components.Add(new RectTransform { gameObject = this });
    }

    public Transform transform => (Transform)components[0];

    /// <summary>
    /// Unlike Unity, deactivating sends no OnDisable and stops no coroutines.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    /// <summary>Runs the new component's Awake, as Unity does.</summary>
    public T AddComponent<T>() where T : Component, new() => SendAwake(AttachComponent(new T()));

    /// <summary>Adds a component without waking it, for a host that builds it first.</summary>
    public T AttachComponent<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public static T SendAwake<T>(T component) where T : Component
    {
        component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>() where T : class => GetComponentsInChildren<T>(false).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => Walk(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

    IEnumerable<GameObject> Walk(bool includeInactive)
    {
        if (!includeInactive && !activeSelf)
            yield break;
        yield return this;
        foreach (var child in transform.children.ToList())
            foreach (var g in child.gameObject.Walk(includeInactive))
                yield return g;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public class Transform : Component
{
    public Transform parent;
    public List<Transform> children = new();

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    /// <summary>Follows an "A/B" path of child names; null when a step is missing.</summary>
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (var step in path.Split('/'))
            t = t?.children.FirstOrDefault(c => c.name == step);
        return t;
    }

    public int GetSiblingIndex() => parent?.children.IndexOf(this) ?? 0;

    public void SetSiblingIndex(int index)
    {
        if (parent == null)
            return;
        parent.children.Remove(this);
        parent.children.Insert(Math.Min(Math.Max(index, 0), parent.children.Count), this);
    }
}

public class RectTransform : Transform
{
    public Vector2 offsetMin, offsetMax;
    public Vector3 localScale = Vector3.one, anchoredPosition3D;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class Coroutine
{
    internal readonly MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new();
    internal bool stopped;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        stack.Push(routine);
    }

    /// <summary>Moves the innermost routine one step; a yielded IEnumerator runs nested until it ends.</summary>
    internal void Step()
    {
        try
        {
            var top = stack.Peek();
            if (!top.MoveNext())
                stack.Pop();
            else if (top.Current is IEnumerator inner)
                stack.Push(inner);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"[Error:Unity] coroutine failed: {e}");
            stack.Clear();
        }
        stopped |= stack.Count == 0;
    }
}

public class MonoBehaviour : Behaviour
{
    static readonly List<Coroutine> running = new();

    /// <summary>Runs the first step at once, as Unity does; later steps run a frame each.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine(this, routine);
        running.Add(coroutine);
        coroutine.Step();
        running.RemoveAll(c => c.stopped);
        return coroutine;
    }

    /// <summary>The coroutine running now ends after its current step.</summary>
    public void StopAllCoroutines()
    {
        foreach (var coroutine in running.Where(c => c.owner == this))
            coroutine.stopped = true;
    }

    /// <summary>One frame of the host's loop; false once no coroutine is left.</summary>
    public static bool RunFrame()
    {
        foreach (var coroutine in running.ToList())
        {
            if (!coroutine.stopped)
                coroutine.Step();
        }
        running.RemoveAll(c => c.stopped);
        return running.Count > 0;
    }
}

public abstract class CustomYieldInstruction : IEnumerator
{
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
}

public sealed class WaitWhile : CustomYieldInstruction
{
    readonly Func<bool> predicate;
    public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
    public override bool keepWaiting => predicate();
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);
    public static Vector2 up => new(0, 1);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new(1, 1, 1);
}

public class Sprite : Object { }

public class CanvasGroup : Behaviour { }

public static class Resources
{
    /// <summary>
    /// Does nothing here; Unity's version returns an AsyncOperation and frees unreferenced assets.
    /// </summary>
    public static void UnloadUnusedAssets() { }
}
