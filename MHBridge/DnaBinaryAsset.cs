/*
 * Holds a byte array as a Unity asset; Create stores the given array itself, not a copy.
 */
using UnityEngine;
namespace MHBridge
{
    public sealed class DnaBinaryAsset : ScriptableObject
    {
        [SerializeField, HideInInspector] byte[] bytes;
        public byte[] Bytes => bytes;
        public static DnaBinaryAsset Create(byte[] data)
        {
            var a = CreateInstance<DnaBinaryAsset>(); a.bytes = data; return a;
        }
    }
}
