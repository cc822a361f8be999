/*
 * Holds one player's state, serialized to and from JSON by NetWork. The local Player rewrites the
 * movement fields every frame. FormerlySerializedAs keeps values saved under the capitalized
 * names.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DefaultNamespace
{
    [System.Serializable]
    public class PlayerInformation
    {
        [FormerlySerializedAs("Username")] public string username;
        [FormerlySerializedAs("ID")] public string id;
        [FormerlySerializedAs("Position")] public Vector2 position;
        [FormerlySerializedAs("Rotation")] public Quaternion rotation;
        [FormerlySerializedAs("Velocity")] public Vector2 velocity;
        [FormerlySerializedAs("Damage")] public float damage;
        /// <summary>
        /// For remote players, a true value makes PlayForTick call AnotherPlayer.Shot on every
        /// poll.
        /// </summary>
        [FormerlySerializedAs("Shooting")] public bool shooting;
    }
}
