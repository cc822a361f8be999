// Stand-in for the Unity engine: the components, input, physics queries, log and attributes that
// src/ uses, written from its calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// An orthographic 2D camera on a fixed 1920×1080 screen, orthographic size 5, its position at the screen's centre.
/// </summary>
public class Camera : Component
{
    private const float PixelsPerUnit = 108f;

    public Vector3 WorldToScreenPoint(Vector3 p)
    {
        var c = transform.position;
        return new Vector3((p.x - c.x) * PixelsPerUnit + 960, (p.y - c.y) * PixelsPerUnit + 540, p.z - c.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 p)
    {
        var c = transform.position;
        return new Vector3((p.x - 960) / PixelsPerUnit + c.x, (p.y - 540) / PixelsPerUnit + c.y, p.z + c.z);
    }
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
}

public class SpriteRenderer : Component
{
    public Color color = new Color(1, 1, 1, 1);
}

public class Collider2D : Component
{
}

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public Transform transform => collider.transform;
}

public static class Physics2D
{
    /// <summary>
    /// The nearest circle on a masked layer that the ray meets within distance; collider null when none.
    /// </summary>
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
    {
        var d = direction.normalized;
        var hit = new RaycastHit2D();
        foreach (var c in Object.FindObjectsOfType<CircleCollider2D>().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
        {
            var to = (Vector2)c.transform.position - origin;
            var along = to.x * d.x + to.y * d.y;
            var across = to.x * to.x + to.y * to.y - along * along;
            if (across > c.radius * c.radius)
            {
                continue;
            }
            var inside = (float)Math.Sqrt(c.radius * c.radius - across);
            var at = Math.Max(0, along - inside);
            if (along + inside >= 0 && at <= distance)
            {
                hit.collider = c;
                distance = at;
            }
        }
        return hit;
    }
}

public struct LayerMask
{
    private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player" };
    public int value;

    public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);

    public static int GetMask(params string[] layerNames) => layerNames.Sum(n => 1 << NameToLayer(n));

    public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
}

public enum KeyCode
{
    W,
    A,
    S,
    D
}

/// <summary>
/// What is held is set by the start and the tests in place of a keyboard and mouse.
/// </summary>
public static class Input
{
    public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
    public static bool leftButtonHeld;
    public static Vector3 mousePosition;
    private static bool _leftWasHeld;
    private static bool _leftDown;

    public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
    public static bool GetMouseButton(int button) => button == 0 && leftButtonHeld;
    public static bool GetMouseButtonDown(int button) => button == 0 && _leftDown;

    internal static void NextFrame()
    {
        _leftDown = leftButtonHeld && !_leftWasHeld;
        _leftWasHeld = leftButtonHeld;
    }
}

/// <summary>
/// One line a message to standard error, as a built game writes its log file.
/// </summary>
public static class Debug
{
    public static void Log(object message) => Console.Error.WriteLine(message);
    public static void LogWarning(object message) => Console.Error.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);

    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
    {
    }
}

public class SerializeField : Attribute
{
}

public class HeaderAttribute : Attribute
{
    public HeaderAttribute(string header)
    {
    }
}
