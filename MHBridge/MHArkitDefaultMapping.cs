using System;
using System.Collections.Generic;

namespace MHBridge
{
    /// <summary>
    /// The built-in ARKit to DNA-control mapping: the 52 ARKit blend shapes, each driving the raw
    /// <c>CTRL_expressions.*</c> controls of the same meaning at scale 1.
    /// </summary>
    /// <remarks>
    /// Every control named here is one of <c>MHFaceClipDriver.ControlRawNames</c>. Shapes are matched by <see cref="Key"/>,
    /// so lookups ignore case and surrounding spaces. Callers only ever receive copies of the table.
    /// </remarks>
    public static class MHArkitDefaultMapping
    {
        /// <summary>One raw DNA control that an ARKit shape's weight drives, with the multiplier applied to the weight.</summary>
        public readonly struct Target
        {
            /// <summary>Full raw control name in the DNA, such as CTRL_expressions.jawOpen.</summary>
            public readonly string Control;

            /// <summary>Multiplier applied to the ARKit weight before it reaches <see cref="Control"/>.</summary>
            public readonly float Scale;

            /// <summary>Creates a target for a raw control and a weight multiplier.</summary>
            public Target(string control, float scale)
            {
                Control = control;
                Scale = scale;
            }
        }

        /// <summary>
        /// Shape prepends this to every control name and gives each target scale 1. Shapes with
        /// several controls drive all of them equally. Eye In and Out map by direction:
        /// eyeLookInLeft goes to eyeLookRightL, eyeLookInRight to eyeLookLeftR.
        /// </summary>
        private const string Prefix = "CTRL_expressions.";

        // The built-in table, in Apple's order, with the ARKit names as Apple writes them.
        private static readonly KeyValuePair<string, Target[]>[] Table =
        {
            Shape("eyeBlinkLeft", "eyeBlinkL"),
            Shape("eyeLookDownLeft", "eyeLookDownL"),
            Shape("eyeLookInLeft", "eyeLookRightL"),
            Shape("eyeLookOutLeft", "eyeLookLeftL"),
            Shape("eyeLookUpLeft", "eyeLookUpL"),
            Shape("eyeSquintLeft", "eyeSquintInnerL"),
            Shape("eyeWideLeft", "eyeWidenL"),
            Shape("eyeBlinkRight", "eyeBlinkR"),
            Shape("eyeLookDownRight", "eyeLookDownR"),
            Shape("eyeLookInRight", "eyeLookLeftR"),
            Shape("eyeLookOutRight", "eyeLookRightR"),
            Shape("eyeLookUpRight", "eyeLookUpR"),
            Shape("eyeSquintRight", "eyeSquintInnerR"),
            Shape("eyeWideRight", "eyeWidenR"),
            Shape("jawForward", "jawFwd"),
            Shape("jawLeft", "jawLeft"),
            Shape("jawRight", "jawRight"),
            Shape("jawOpen", "jawOpen"),
            Shape("mouthClose", "mouthLipsTogetherUL", "mouthLipsTogetherUR", "mouthLipsTogetherDL", "mouthLipsTogetherDR"),
            Shape("mouthFunnel", "mouthFunnelUL", "mouthFunnelUR", "mouthFunnelDL", "mouthFunnelDR"),
            Shape("mouthPucker", "mouthLipsPurseUL", "mouthLipsPurseUR", "mouthLipsPurseDL", "mouthLipsPurseDR"),
            Shape("mouthLeft", "mouthLeft"),
            Shape("mouthRight", "mouthRight"),
            Shape("mouthSmileLeft", "mouthCornerPullL"),
            Shape("mouthSmileRight", "mouthCornerPullR"),
            Shape("mouthFrownLeft", "mouthCornerDepressL"),
            Shape("mouthFrownRight", "mouthCornerDepressR"),
            Shape("mouthDimpleLeft", "mouthDimpleL"),
            Shape("mouthDimpleRight", "mouthDimpleR"),
            Shape("mouthStretchLeft", "mouthStretchL"),
            Shape("mouthStretchRight", "mouthStretchR"),
            Shape("mouthRollLower", "mouthLowerLipRollInL", "mouthLowerLipRollInR"),
            Shape("mouthRollUpper", "mouthUpperLipRollInL", "mouthUpperLipRollInR"),
            Shape("mouthShrugLower", "jawChinRaiseDL", "jawChinRaiseDR"),
            Shape("mouthShrugUpper", "jawChinRaiseUL", "jawChinRaiseUR"),
            Shape("mouthPressLeft", "mouthPressUL", "mouthPressDL"),
            Shape("mouthPressRight", "mouthPressUR", "mouthPressDR"),
            Shape("mouthLowerDownLeft", "mouthLowerLipDepressL"),
            Shape("mouthLowerDownRight", "mouthLowerLipDepressR"),
            Shape("mouthUpperUpLeft", "mouthUpperLipRaiseL"),
            Shape("mouthUpperUpRight", "mouthUpperLipRaiseR"),
            Shape("browDownLeft", "browDownL"),
            Shape("browDownRight", "browDownR"),
            Shape("browInnerUp", "browRaiseInL", "browRaiseInR"),
            Shape("browOuterUpLeft", "browRaiseOuterL"),
            Shape("browOuterUpRight", "browRaiseOuterR"),
            Shape("cheekPuff", "mouthCheekBlowL", "mouthCheekBlowR"),
            Shape("cheekSquintLeft", "eyeCheekRaiseL"),
            Shape("cheekSquintRight", "eyeCheekRaiseR"),
            Shape("noseSneerLeft", "noseWrinkleL"),
            Shape("noseSneerRight", "noseWrinkleR"),
            Shape("tongueOut", "tongueOut"),
        };

        // Lookup by Key(name) into Table.
        private static readonly Dictionary<string, Target[]> Lookup = BuildLookup();

        /// <summary>The normalized lookup key for an ARKit shape name: trimmed and lower-cased (invariant); null gives "".</summary>
        public static string Key(string name)
        {
            // Example: " JawOpen " becomes "jawopen".
            return name == null ? string.Empty : name.Trim().ToLowerInvariant();
        }

        /// <summary>Returns a copy of the raw-control targets for an ARKit shape, false when unmapped. A null or empty name is unmapped.</summary>
        public static bool TryGet(string arkitName, out Target[] targets)
        {
            Target[] found;
            if (string.IsNullOrEmpty(arkitName) || !Lookup.TryGetValue(Key(arkitName), out found))
            {
                targets = null;
                return false;
            }

            // Target is an immutable struct, so cloning the array fully detaches the caller from
            // the table.
            targets = (Target[])found.Clone();
            return true;
        }

        /// <summary>The whole built-in table in Apple's order, ARKit names as written, as copies the caller may edit freely.</summary>
        public static List<KeyValuePair<string, Target[]>> Snapshot()
        {
            var copy = new List<KeyValuePair<string, Target[]>>(Table.Length);
            foreach (var entry in Table)
            {
                // Lookup shares its arrays with Table, so each entry is cloned to keep caller
                // edits out of both.
                copy.Add(new KeyValuePair<string, Target[]>(entry.Key, (Target[])entry.Value.Clone()));
            }

            return copy;
        }

        private static KeyValuePair<string, Target[]> Shape(string arkitName, params string[] controls)
        {
            var targets = new Target[controls.Length];
            for (var i = 0; i < controls.Length; i++)
            {
                targets[i] = new Target(Prefix + controls[i], 1f);
            }

            return new KeyValuePair<string, Target[]>(arkitName, targets);
        }

        private static Dictionary<string, Target[]> BuildLookup()
        {
            // An ordinal comparer is enough because Key has already normalised case and spaces.
            var lookup = new Dictionary<string, Target[]>(Table.Length, StringComparer.Ordinal);
            foreach (var entry in Table)
            {
                // The indexer, unlike Add, does not throw when two names normalise alike; the
                // later entry wins.
                lookup[Key(entry.Key)] = entry.Value;
            }

            return lookup;
        }
    }
}
