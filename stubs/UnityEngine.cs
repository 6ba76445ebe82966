// A stand-in for the Unity engine, written from what the game calls: objects, components, messages,
// Instantiate and Destroy, and a frame loop (Engine) that a host drives. No rendering, physics or assets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    bool destroyed;
    static readonly List<Object> pending = new();

    // Destroys take effect when the frame ends; until then the object is still there.
    public static void Destroy(Object obj) => pending.Add(obj);

    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static void CarryOutDestroys()
    {
        foreach (var obj in pending.ToList()) obj.Kill();
        pending.Clear();
    }

    internal virtual void Kill() => destroyed = true;

    internal virtual Object Clone() => (Object)MemberwiseClone();

    static bool Gone(Object obj) => obj is null || obj.destroyed;

    public static bool operator ==(Object a, Object b) => Gone(a) ? Gone(b) : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    // Copies the whole object; fields that point inside the original point at the copy's own parts.
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
    {
        var copies = new Dictionary<Object, Object>();
        var copy = original.Copy(copies);
        foreach (var component in copies.Values.OfType<Component>())
            for (var type = component.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var field in type.GetFields(Members | BindingFlags.DeclaredOnly))
                    if (field.GetValue(component) is Object target && copies.TryGetValue(target, out var own))
                        field.SetValue(component, own);
        copy.transform.SetParent(parent);
        copy.transform.position = position;
        foreach (var behaviour in copies.Values.OfType<MonoBehaviour>()) behaviour.Send("Awake");
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = new();
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public Transform transform { get; }

    public GameObject(string name)
    {
        this.name = name;
        transform = Add(new Transform());
        all.Add(this);
    }

    internal bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => activeSelf = value;

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = Add(new T());
        component.Send("Awake");
        return component;
    }

    T Add<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public void SendMessage(string methodName, object value)
    {
        foreach (var component in components.ToList()) component.Send(methodName, value);
    }

    internal GameObject Copy(Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
        copies[this] = copy;
        copies[transform] = copy.transform;
        foreach (var component in components.Skip(1)) copies[component] = copy.Add((Component)component.Clone());
        foreach (var child in transform.children) child.gameObject.Copy(copies).transform.SetParent(copy.transform);
        return copy;
    }

    internal override void Kill()
    {
        base.Kill();
        all.Remove(this);
        transform.SetParent(null);
        foreach (var component in components.ToList()) component.Kill();
        foreach (var child in transform.children.ToList()) child.gameObject.Kill();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public bool CompareTag(string tag) => gameObject.tag == tag;

    // Calls a message method by name, private or not, as the engine does.
    internal void Send(string method, params object[] args) =>
        GetType().GetMethod(method, Members)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);

    internal override void Kill()
    {
        base.Kill();
        gameObject.components.Remove(this);
    }
}

public class Transform : Component
{
    internal Transform parent;
    internal readonly List<Transform> children = new();
    public Vector3 position;
    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        parent?.children.Add(this);
    }
}

public class MonoBehaviour : Component { }

public class ScriptableObject : Object { }

public class Sprite : Object { }

public class Collider2D : Component { }

public class MeshCollider : Component { }

public class AudioSource : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

// A perspective camera looking along +z, with a 60 degree vertical field of view over a 1920x1080 screen.
public class Camera : Component
{
    const float Width = 1920, Height = 1080, FieldOfView = 60;

    public static Camera main => GameObject.all.Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

    // z is the distance from the camera.
    public Vector3 ScreenToWorldPoint(Vector3 point)
    {
        float height = 2 * point.z * MathF.Tan(FieldOfView * MathF.PI / 360), width = height * Width / Height;
        var eye = transform.position;
        return new Vector3(eye.x + (point.x / Width - 0.5f) * width, eye.y + (point.y / Height - 0.5f) * height, eye.z + point.z);
    }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

// Rotation is not modelled.
public struct Quaternion
{
    public static readonly Quaternion identity;
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

// Set by the host: anyKey while a key or mouse button is held, anyKeyDown on the frame it is pressed.
public static class Input
{
    public static bool anyKey { get; set; }
    public static bool anyKeyDown { get; set; }
    public static Vector3 mousePosition { get; set; }
}

public static class Random
{
    static readonly System.Random generator = new();
    public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header) { }
}

public class CreateAssetMenuAttribute : Attribute
{
    public string fileName, menuName;
}

// The frame loop, for a host.
public static class Engine
{
    static readonly HashSet<MonoBehaviour> started = new();

    // Destroys what the last scene held, as loading a scene does.
    public static void NewScene()
    {
        foreach (var obj in GameObject.all.ToList()) obj.Kill();
        started.Clear();
    }

    // One frame: Start on active behaviours not yet started, then the host's input, Update on every
    // active behaviour, and the frame's destroys.
    public static void Frame(float deltaTime, Action input = null)
    {
        Object.CarryOutDestroys();
        Time.deltaTime = deltaTime;
        foreach (var behaviour in Running()) if (started.Add(behaviour)) behaviour.Send("Start");
        input?.Invoke();
        foreach (var behaviour in Running()) behaviour.Send("Update");
        Object.CarryOutDestroys();
    }

    static List<MonoBehaviour> Running() =>
        GameObject.all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
}
