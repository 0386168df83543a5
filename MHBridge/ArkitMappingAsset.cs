using System;
using System.Collections.Generic;
using UnityEngine;

namespace MHBridge
{
    /// <summary>
    /// The ARKit to DNA-control mapping as an inspector-editable asset.
    /// </summary>
    /// <remarks>
    /// This asset makes the ARKit to raw-control table visible and editable in the Inspector. When an asset is supplied it answers for every
    /// ARKit shape, a missing asset keeps the built-in table, and removing or emptying an entry means "drive nothing".
    /// </remarks>
    [CreateAssetMenu(fileName = "MHArkitMapping", menuName = "MHBridge/ARKit Mapping", order = 201)]
    public sealed class ArkitMappingAsset : ScriptableObject
    {
        /// <summary>The project path where the MHB editor customisation layer ensures the built-in mapping asset exists.</summary>
        public const string DefaultPath = "Assets/MHBridge/Settings/MHArkitMapping.asset";

        /// <summary>One raw DNA control that an ARKit shape's weight drives.</summary>
        [Serializable]
        public struct ControlTarget
        {
            [Tooltip("Full raw control name in the DNA, such as CTRL_expressions.jawOpen.")]
            public string control;

            [Tooltip("Multiplier applied to the ARKit weight before it reaches this control.")]
            public float scale;

            public ControlTarget(string control, float scale)
            {
                this.control = control;
                this.scale = scale;
            }
        }

        /// <summary>One inspector-visible ARKit shape mapping row.</summary>
        [Serializable]
        public sealed class ShapeMapping
        {
            [Tooltip("ARKit blend shape name, such as JawOpen. Matching is case-insensitive.")]
            public string arkitShape;

            public ControlTarget[] targets;
        }

        [Tooltip("Maps ARKit blend shapes to raw controls. If empty, no controls are driven. Use Reset to Built-in Mapping to populate it.")]
        public ShapeMapping[] shapes = new ShapeMapping[0];

        // Lookup built from `shapes` on first use and after every edit. Deliberately not serialized.
        private Dictionary<string, MHArkitDefaultMapping.Target[]> _lookup;

        /// <summary>Returns the raw-control targets for an ARKit shape, false when unmapped. A null or empty name is unmapped.</summary>
        public bool TryGet(string arkitName, out MHArkitDefaultMapping.Target[] targets)
        {
            // A null or empty name is rejected before the lookup is built, so these calls never
            // trigger a rebuild.
            if (string.IsNullOrEmpty(arkitName))
            {
                targets = null;
                return false;
            }

            // The lookup is built lazily. OnValidate, OnEnable and ResetToBuiltIn clear it, so the
            // next call rebuilds it from the current rows.
            if (_lookup == null)
            {
                RebuildLookup();
            }

            // Keys go through the same normalization as the built-in table, so names match here
            // exactly as they do there.
            return _lookup.TryGetValue(MHArkitDefaultMapping.Key(arkitName), out targets);
        }

        /// <summary>
        /// Resolves through an optional asset first: a null asset delegates wholly to the code table, a non-null asset answers for every ARKit shape instead of
        /// merging, so an asset that is left empty drives nothing even where the code table has a mapping for the shape.
        /// </summary>
        public static bool Resolve(ArkitMappingAsset asset, string arkitName, out MHArkitDefaultMapping.Target[] targets)
        {
            // There is no merge. A non-null asset without a row for the shape reports it unmapped,
            // even when the code table maps it.
            return asset == null ? MHArkitDefaultMapping.TryGet(arkitName, out targets) : asset.TryGet(arkitName, out targets);
        }

        /// <summary>How many mapping rows the asset currently holds.</summary>
        public int ShapeCount => shapes == null ? 0 : shapes.Length;

        /// <summary>(Re)builds the internal lookup from the editable mapping rows.</summary>
        public void RebuildLookup()
        {
            var lookup = new Dictionary<string, MHArkitDefaultMapping.Target[]>();
            if (shapes != null)
            {
                foreach (var shape in shapes)
                {
                    // Rows without a usable shape name are skipped entirely, so they leave the
                    // shape unmapped rather than mapped to nothing.
                    if (shape == null || string.IsNullOrWhiteSpace(shape.arkitShape))
                    {
                        continue;
                    }

                    // A row with null targets still registers its shape, and TryGet then returns
                    // true with an empty array.
                    var rawTargets = shape.targets ?? new ControlTarget[0];
                    var targets = new List<MHArkitDefaultMapping.Target>(rawTargets.Length);
                    foreach (var target in rawTargets)
                    {
                        // Blank control names are dropped and the rest are trimmed. A row whose
                        // controls are all blank therefore maps to an empty array.
                        if (!string.IsNullOrWhiteSpace(target.control))
                        {
                            targets.Add(new MHArkitDefaultMapping.Target(target.control.Trim(), target.scale));
                        }
                    }

                    // Rows whose names normalize to the same key overwrite each other, and the
                    // last row wins.
                    lookup[MHArkitDefaultMapping.Key(shape.arkitShape)] = targets.ToArray();
                }
            }

            // The lookup is built in a local and assigned only at the end, so a partly built
            // dictionary is never stored.
            _lookup = lookup;
        }

        /// <summary>Copies the built-in code mapping back into this asset, discarding edits. Keeps the asset's GUID.</summary>
        public void ResetToBuiltIn()
        {
            var builtIn = MHArkitDefaultMapping.Snapshot();
            shapes = new ShapeMapping[builtIn.Count];
            for (var i = 0; i < builtIn.Count; i++)
            {
                // Targets are copied into fresh ControlTarget arrays, so later inspector edits to
                // these rows do not write into the built-in Target arrays.
                var copiedTargets = new ControlTarget[builtIn[i].Value.Length];
                for (var j = 0; j < copiedTargets.Length; j++)
                {
                    copiedTargets[j] = new ControlTarget(builtIn[i].Value[j].Control, builtIn[i].Value[j].Scale);
                }

                shapes[i] = new ShapeMapping { arkitShape = builtIn[i].Key, targets = copiedTargets };
            }

            // The lookup is cleared because the old one still reflects the discarded rows.
            _lookup = null;
        }

        /// <summary>
        /// Inspector edits change the rows, so the lookup is dropped and rebuilt on next use.
        /// </summary>
        private void OnValidate()
        {
            _lookup = null;
        }

        private void OnEnable()
        {
            _lookup = null;
        }
    }
}
