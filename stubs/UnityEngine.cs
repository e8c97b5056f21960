// A stand-in for the Unity engine, not its code: the members that the scripts in
// src/Assets/Scripts call, and the engine's part that runs them (frames, coroutines, plain 2D motion and overlap).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute { }
public class HideInInspector : Attribute { }
public class RangeAttribute : Attribute
{
    public RangeAttribute(float min, float max) { }
}

public enum KeyCode { Space }
public enum ForceMode2D { Impulse }
[Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2 }

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    /// <summary>
    /// A zero vector gives NaN components here, unlike Unity, which returns a zero vector when the
    /// length is too small to normalize.
    /// </summary>
    public Vector2 normalized => this * (1 / MathF.Sqrt(x * x + y * y));
    public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public static class Random
{
    static readonly System.Random random = new System.Random();
    public static int Range(int min, int max) => random.Next(min, max);
}

public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
}

public static class Input
{
    internal static KeyCode? pressed;
    // The host presses a key: GetKeyDown is true for it during the next frame only.
    public static void Press(KeyCode key) => pressed = key;
    public static bool GetKeyDown(KeyCode key) => pressed == key;
}

public class WaitForSeconds
{
    public readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class GameObject
{
    public string name, tag;
    bool active = true;
    public bool activeInHierarchy => active && (transform.parent?.gameObject.activeInHierarchy ?? true);
    internal List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        Engine.objects.Add(this);
    }

    public Transform transform => GetComponent<Transform>();
    public void SetActive(bool value) => active = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    /// <summary>
    /// A tag that no object carries gives null in this stub, unlike Unity, which throws for a tag
    /// not defined in the project.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) =>
        Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.tag == tag);
}

public class Component
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;

    internal Component CopyTo(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class Transform : Component
{
    public Vector3 position;
    public Transform parent;
    public Vector3 localScale = new Vector3(1, 1, 1);
}

public class Camera : Component
{
    public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
}

public class Animator : Component
{
    public readonly List<string> triggers = new List<string>();
    public void SetTrigger(string name) => triggers.Add(name);
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public RigidbodyConstraints2D constraints;

    // Mass 1: an impulse adds to the velocity.
    public void AddForce(Vector2 force, ForceMode2D mode) { velocity.x += force.x; velocity.y += force.y; }

    internal void Move(float seconds)
    {
        if (constraints.HasFlag(RigidbodyConstraints2D.FreezePositionX)) velocity.x = 0;
        if (constraints.HasFlag(RigidbodyConstraints2D.FreezePositionY)) velocity.y = 0;
        var p = transform.position;
        transform.position = new Vector3(p.x + velocity.x * seconds, p.y + velocity.y * seconds, p.z);
    }
}

// A circle of this radius around its transform.
public class Collider2D : Component
{
    public float radius = 0.5f;
    internal List<Collider2D> touching = new List<Collider2D>();

    public bool IsTouching(Collider2D other)
    {
        float dx = transform.position.x - other.transform.position.x, dy = transform.position.y - other.transform.position.y;
        return dx * dx + dy * dy < (radius + other.radius) * (radius + other.radius);
    }
}

public class MonoBehaviour : Component
{
    internal bool started;

    public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);

    /// <summary>
    /// The copy keeps the original's name and ignores rotation and any child objects. Unity appends
    /// (Clone) to the name and copies the whole hierarchy.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = new GameObject(original.name) { tag = original.tag };
        copy.components = original.components.Select(c => c.CopyTo(copy)).ToList();
        copy.transform.position = position;
        return copy;
    }
}

// The player's part: the scene, simulated time and its frames.
public static class Engine
{
    public static readonly List<GameObject> objects = new List<GameObject>();
    static float time;
    static readonly List<(IEnumerator routine, float at)> routines = new List<(IEnumerator, float)>();

    public static void Clear()
    {
        objects.Clear();
        routines.Clear();
    }

    public static void Frame(float seconds)
    {
        var fresh = Active<MonoBehaviour>().Where(b => !b.started).ToList();
        fresh.ForEach(b => Call(b, "Awake"));
        fresh.ForEach(b => { b.started = true; Call(b, "Start"); });
        Active<MonoBehaviour>().ForEach(b => Call(b, "Update"));
        Active<Rigidbody2D>().ForEach(b => b.Move(seconds));
        foreach (var body in Active<Rigidbody2D>())
        {
            var own = body.GetComponent<Collider2D>();
            if (own == null) continue;
            var now = Active<Collider2D>().Where(c => c != own && own.IsTouching(c)).ToList();
            foreach (var b in body.gameObject.components.OfType<MonoBehaviour>())
            {
                foreach (var c in own.touching.Except(now)) Call(b, "OnTriggerExit2D", c);
                // Overlaps reach only OnTriggerStay2D and OnTriggerExit2D here. Unlike Unity, no
                // OnTriggerEnter2D is sent when a touch begins.
                foreach (var c in now) Call(b, "OnTriggerStay2D", c);
            }
            own.touching = now;
        }
        time += seconds;
        foreach (var r in routines.Where(r => r.at <= time).ToList())
        {
            routines.Remove(r);
            Resume(r.routine);
        }
        Input.pressed = null;
    }

    // Runs a coroutine to its next yield; after a WaitForSeconds it goes on once that time has passed.
    internal static void Resume(IEnumerator routine)
    {
        if (routine.MoveNext()) routines.Add((routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
    }

    static List<T> Active<T>() => objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();

    static void Call(MonoBehaviour target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
}
