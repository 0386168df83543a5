/*
 * Serializable data for a face board, baked into a FaceBoardAsset. Every shape has a rest position
 * in board space, a colour and polygon contours whose points are offsets from that rest position.
 * Controls add two axes, axis vectors and a hit frame. In FaceBoardElement, extentsMin and
 * extentsMax fit the board into the view, decorations are drawn fixed, and controls are drawn and
 * picked at the handle positions held in the board state.
 */
using System;
using UnityEngine;
namespace MHBridge
{
    [Serializable] public class Contour
    {
        public Vector2[] pts;
        /// <summary>
        /// Consecutive contours with equal group values are filled as one path, so overlapping
        /// contours in a group combine by the non-zero rule.
        /// </summary>
        public int group;
    }
    [Serializable] public class BoardShape
    {
        public string name;
        public Vector2 rest;
        public Contour[] contours;
        public Color32 color;
    }
    [Serializable] public class BoardControl : BoardShape
    {
        /// <summary>
        /// Only controls with an active axis can be picked or highlighted on hover.
        /// </summary>
        public bool DrivesAnything => x.active || y.active;
        public BoardAxis x, y;
        public Vector2 axisX, axisY;
        /// <summary>
        /// Frame is in board space at the rest position, and Pick shifts it by the handle's current
        /// displacement.
        /// </summary>
        public Rect frame;
    }
    public sealed class FaceBoardAsset : ScriptableObject
    {
        [Tooltip("Board offset from the head origin, in the DNA's units (centimetres).")]
        public Vector3 originOffset;
        [Tooltip("Minimum and maximum board-space extents.")]
        public Vector2 extentsMin, extentsMax;
        [Tooltip("Source format tag from faceboard.json, such as \"MH.6\".")]
        public string rigDef;
        [Tooltip("Static backdrop polygons, including the head outline, frames, and labels.")]
        public BoardShape[] decorations;
        [Tooltip("Interactive handles rendered over the decorations.")]
        public BoardControl[] controls;
        [Tooltip("Relations for linked handles that have no corresponding DNA control. Names are resolved when the board drives the face.")]
        public BoardLink[] links;
    }
}
