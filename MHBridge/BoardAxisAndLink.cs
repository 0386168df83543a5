/*
 * Serializable data records: one maps an axis from a source range to a destination range on a
 * target; the other links two controls' X or Y axes by scale and mode.
 */
using System;
using UnityEngine;

namespace MHBridge
{
    [Serializable]
    public struct BoardAxis
    {
        public bool   active;
        public string target;
        public float  srcMin, srcMax, dstMin, dstMax;
    }

    public enum BoardLinkMode { Offset, Mirror }

    [Serializable]
    public struct BoardLink
    {
        public string fromControl;
        public bool   fromAxisY;
        public string toControl;
        public bool   toAxisY;
        public float  scale;
        public BoardLinkMode mode;
    }
}
