// Stand-in for the Unity engine: the scene, its objects and frames, written from the calls of src/.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

/// <summary>
/// The loaded scene and its frames, run by the start and the tests.
/// </summary>
public static class Engine
{
    public const float FixedDeltaTime = 0.02f;
    internal static readonly List<GameObject> Objects = new List<GameObject>();
    private static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> Routines = new();
    internal static readonly List<(GameObject obj, double at)> Doomed = new();
    internal static double _time;
    private static double _fixedTime;

    /// <summary>
    /// Unloads the scene and lets go of every key and button.
    /// </summary>
    public static void Clear()
    {
        Objects.Clear();
        Routines.Clear();
        Doomed.Clear();
        _time = _fixedTime = 0;
        Input.heldKeys.Clear();
        Input.leftButtonHeld = false;
        Input.mousePosition = default;
    }

    /// <summary>
    /// A GameObject kept out of the scene, to be copied by Instantiate.
    /// </summary>
    public static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        Objects.Remove(prefab);
        return prefab;
    }

    public static void Frame(float deltaTime)
    {
        _time += deltaTime;
        Input.NextFrame();
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => !b.started && b.Running))
        {
            b.started = true;
            b.Call("Start");
        }
        while (_fixedTime + FixedDeltaTime <= _time)
        {
            _fixedTime += FixedDeltaTime;
            Call("FixedUpdate");
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.transform.position += body.velocity * FixedDeltaTime;
            }
        }
        Call("Update");
        foreach (var r in Routines.Where(r => r.at <= _time).ToList())
        {
            Routines.Remove(r);
            if (r.owner.Running)
            {
                Step(r.owner, r.routine);
            }
        }
        foreach (var d in Doomed.Where(d => d.at <= _time).ToList())
        {
            Doomed.Remove(d);
            Objects.Remove(d.obj);
        }
    }

    private static void Call(string method)
    {
        foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.started))
        {
            b.Call(method);
        }
    }

    /// <summary>
    /// Runs a coroutine to its next yield: WaitForSeconds resumes it after that time, anything else next frame.
    /// </summary>
    internal static void Step(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine.MoveNext())
        {
            Routines.Add((owner, routine, _time + (routine.Current is WaitForSeconds w ? w.seconds : 1e-6)));
        }
    }
}

public class Object
{
    public static GameObject Instantiate(GameObject original)
    {
        return Instantiate(original, null);
    }

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        return Instantiate(original, original.transform.position, original.transform.rotation);
    }

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        copy.components.AddRange(original.components.Select(c => c.Clone(copy)));
        foreach (var b in copy.components.OfType<MonoBehaviour>())
        {
            b.Call("Awake");
        }
        return copy;
    }

    public static void Destroy(GameObject obj, float t = 0)
    {
        Engine.Doomed.Add((obj, Engine._time + t));
    }

    /// <summary>
    /// Nothing to do: the game has one scene.
    /// </summary>
    public static void DontDestroyOnLoad(GameObject target)
    {
    }

    /// <summary>
    /// The components of type T on the scene's active objects, in creation order.
    /// </summary>
    public static T[] FindObjectsOfType<T>()
    {
        return Engine.Objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToArray();
    }
}

public class GameObject : Object
{
    public string name;
    public string tag = "Untagged";
    public int layer;
    public readonly Transform transform;
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        Engine.Objects.Add(this);
    }

    public bool activeSelf { get; private set; } = true;

    public void SetActive(bool value)
    {
        activeSelf = value;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        (component as MonoBehaviour)?.Call("Awake");
        return component;
    }

    public T GetComponent<T>()
    {
        return components.OfType<T>().FirstOrDefault();
    }

    public static GameObject FindWithTag(string tag)
    {
        return Engine.Objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string name => gameObject.name;

    public T GetComponent<T>()
    {
        return gameObject.GetComponent<T>();
    }

    public bool CompareTag(string tag)
    {
        return gameObject.tag == tag;
    }

    /// <summary>
    /// A copy with the same field values, on another object.
    /// </summary>
    internal Component Clone(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    public Vector3 up => rotation * Vector3.up;
}

public class MonoBehaviour : Component
{
    internal bool started;

    /// <summary>
    /// In the scene and active: only then do its messages and coroutines run.
    /// </summary>
    internal bool Running => gameObject.activeSelf && Engine.Objects.Contains(gameObject);

    /// <summary>
    /// Sends a message such as Awake or Update, found by name whether private or public.
    /// </summary>
    internal void Call(string method)
    {
        if (Running)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public void StartCoroutine(IEnumerator routine)
    {
        Engine.Step(this, routine);
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}
