/*
 * Declares the native entry points of the MHBridgeRig library and a few managed wrappers over
 * them, passing DNA, rig, instance and blob handles as opaque IntPtr values. A DNA handle comes
 * from a path or a byte array; a rig is created from a DNA handle, and an instance from a rig.
 * Controls are set on an instance; MHR_MapGUIToRawControls and MHR_Calculate take both rig and
 * instance, and results are read back into arrays the caller supplies. Text and blob results use a
 * caller buffer with an explicit capacity, or a native pointer that the wrappers read but never
 * free.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MHBridge
{
    /// <summary>P/Invoke surface of MHBridgeRig.dll. Keep signatures in sync with MHBridgeRig.cpp.</summary>
    public static class MHBridgeNative
    {
        /// <summary>
        /// Every import resolves against this library name with the C calling convention from CC; a
        /// mismatch with the native exports would corrupt the stack on return.
        /// </summary>
        const string DLL = "MHBridgeRig";
        const CallingConvention CC = CallingConvention.Cdecl;

        // Data layers
        public const int LAYER_DESCRIPTOR = 1;
        /// <summary>
        /// These layer codes are passed as the dataLayer argument of MHR_LoadDNA,
        /// MHR_LoadDNAFromMemory and MHR_WriteDNA; LAYER_ALL is 0 and sits apart from the numbered
        /// layers 1 to 5.
        /// </summary>
        public const int LAYER_DEFINITION = 2;
        public const int LAYER_BEHAVIOR = 3;
        public const int LAYER_GEOMETRY = 4;
        public const int LAYER_ALL = 0;
        public const int LAYER_RUNTIME = 5;

        // Unit enums
        public const int TRANSLATION_CM = 0;
        /// <summary>
        /// The translation and rotation codes both reuse 0 and 1, so a bare int is only meaningful
        /// next to the call that produced it.
        /// </summary>
        public const int TRANSLATION_M = 1;
        public const int ROTATION_DEGREES = 0;
        public const int ROTATION_RADIANS = 1;

        /// <summary>
        /// Both return a pointer to native text; the public wrappers near the end copy it into a
        /// managed string and do not release it.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] static extern IntPtr MHR_GetLastError();
        [DllImport(DLL, CallingConvention = CC)] static extern IntPtr MHR_GetVersion();

        // DNA file/memory I/O
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        public static extern IntPtr MHR_LoadDNA(string path, int dataLayer);
        /// <summary>
        /// The array is marshalled as a pointer to its first byte, and size tells the native side
        /// how many bytes to read, so it must not exceed data.Length.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern IntPtr MHR_LoadDNAFromMemory(byte[] data, int size, int dataLayer);
        /// <summary>
        /// Releases a handle from either DNA loader; the handle must not be used afterwards.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_DestroyDNA(IntPtr dna);

        // Rig + instance
        [DllImport(DLL, CallingConvention = CC)]
        public static extern IntPtr MHR_CreateRigLogic(IntPtr dna);
        /// <summary>
        /// Rig handles come from MHR_CreateRigLogic with a DNA handle and are released here.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_DestroyRigLogic(IntPtr rig);
        /// <summary>
        /// An instance is built from a rig handle and is the target of the control setters and
        /// output readers below.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern IntPtr MHR_CreateInstance(IntPtr rig);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_DestroyInstance(IntPtr inst);

        // Blob output
        [DllImport(DLL, CallingConvention = CC)]
        public static extern IntPtr MHR_WriteDNA(IntPtr dna, int dataLayer);
        /// <summary>
        /// Gives the byte length that WriteDna uses to size its managed buffer before copying.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetBlobSize(IntPtr blob);
        /// <summary>
        /// outBuf is copied back after the call because of [Out]; cap is the number of bytes the
        /// native side may write.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_CopyBlob(IntPtr blob, [Out] byte[] outBuf, int cap);
        [DllImport(DLL, CallingConvention = CC)] public static extern void MHR_DestroyBlob(IntPtr blob);

        // Counts
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetLODCount(IntPtr dna);
        /// <summary>
        /// The count getters read from a DNA handle and give the valid index range for the matching
        /// name and hierarchy calls, zero-based.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetGUIControlCount(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetRawControlCount(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetJointCount(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetBlendShapeChannelCount(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetAnimatedMapCount(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetTranslationUnit(IntPtr dna);
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetRotationUnit(IntPtr dna);

        // Names into caller buffers
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetJointName(IntPtr dna, int index, StringBuilder buf, int cap);
        /// <summary>
        /// Each name getter marshals the StringBuilder as an ANSI character buffer of cap
        /// characters, which the native side fills in place.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetRawControlName(IntPtr dna, int index, StringBuilder buf, int cap);
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetGUIControlName(IntPtr dna, int index, StringBuilder buf, int cap);
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetBlendShapeChannelName(IntPtr dna, int index, StringBuilder buf, int cap);
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetAnimatedMapName(IntPtr dna, int index, StringBuilder buf, int cap);

        // Neutral pose and hierarchy
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetJointParentIndex(IntPtr dna, int index);
        /// <summary>
        /// No capacity is passed with out3, so the native side sees only the array pointer; the
        /// array must be large enough for everything it writes.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetNeutralJointTranslation(IntPtr dna, int index, [Out] float[] out3);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetNeutralJointRotation(IntPtr dna, int index, [Out] float[] out3);

        // Evaluation
        [DllImport(DLL, CallingConvention = CC)] public static extern void MHR_SetLOD(IntPtr inst, int lod);
        /// <summary>
        /// Reads back the level of detail last set on this instance.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetLOD(IntPtr inst);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_SetGUIControl(IntPtr inst, int index, float value);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_SetRawControl(IntPtr inst, int index, float value);
        /// <summary>
        /// src is only copied in because of [In]; count is the number of leading elements the
        /// native side reads.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_SetRawControls(IntPtr inst, [In] float[] src, int count);
        /// <summary>
        /// Takes both handles, unlike the per-index setters, which only need the instance.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_MapGUIToRawControls(IntPtr rig, IntPtr inst);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern void MHR_Calculate(IntPtr rig, IntPtr inst);

        // Outputs
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetJointOutputFloatCount(IntPtr rig);
        /// <summary>
        /// Each output reader takes a caller array and cap, its usable length in floats; the int
        /// result comes straight from the native side.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetJointOutputs(IntPtr inst, [Out] float[] outBuf, int cap);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetBlendShapeOutputs(IntPtr inst, [Out] float[] outBuf, int cap);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetAnimatedMapOutputs(IntPtr inst, [Out] float[] outBuf, int cap);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetNeutralJointValues(IntPtr rig, [Out] float[] outBuf, int cap);

        // Skin geometry
        [DllImport(DLL, CallingConvention = CC)] public static extern int MHR_GetMeshCount(IntPtr dna);
        /// <summary>
        /// Private like the other name imports; callers use GetMeshName below.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC, CharSet = CharSet.Ansi)]
        static extern int MHR_GetMeshName(IntPtr dna, int meshIndex, StringBuilder buf, int cap);
        /// <summary>
        /// Fills outIndices with mesh indices for one level of detail, bounded by cap.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshIndicesForLOD(IntPtr dna, int lod, [Out] int[] outIndices, int cap);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshVertexCount(IntPtr dna, int meshIndex);
        /// <summary>
        /// capFloats counts floats, not vertices, as do the normal and UV variants.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshPositions(IntPtr dna, int meshIndex, [Out] float[] outXYZ, int capFloats);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshNormals(IntPtr dna, int meshIndex, [Out] float[] outXYZ, int capFloats);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshUVs(IntPtr dna, int meshIndex, [Out] float[] outUV, int capFloats);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshTriangleIndexCount(IntPtr dna, int meshIndex);
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshTriangleIndices(IntPtr dna, int meshIndex, [Out] int[] outIndices, int cap);
        /// <summary>
        /// Its result is the natural influences argument for MHR_GetMeshSkinWeights.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshMaxInfluences(IntPtr dna, int meshIndex);
        /// <summary>
        /// outWeights and outJointIndices are filled in one call for the given influences per
        /// vertex, and vertexCapacity is measured in vertices, unlike the capFloats parameters
        /// above.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshSkinWeights(IntPtr dna, int meshIndex, int influences,
                                                        [Out] float[] outWeights, [Out] int[] outJointIndices, int vertexCapacity);

        // Mesh blendshapes
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshBlendShapeTargetCount(IntPtr dna, int meshIndex);
        /// <summary>
        /// Maps a mesh's local target index to a channel index shared with the blend shape channel
        /// names.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshBlendShapeChannelIndex(IntPtr dna, int meshIndex, int targetIndex);
        /// <summary>
        /// targetIndex is local to the mesh, from 0 to MHR_GetMeshBlendShapeTargetCount minus one.
        /// </summary>
        [DllImport(DLL, CallingConvention = CC)]
        public static extern int MHR_GetMeshBlendShapeTargetDeltas(IntPtr dna, int meshIndex, int targetIndex, [Out] float[] outXYZ, int capFloats);

        // ---- Convenience wrappers ----
        public static string GetLastError() => Marshal.PtrToStringAnsi(MHR_GetLastError()) ?? "";
        /// <summary>
        /// Marshal.PtrToStringAnsi gives null for a zero pointer, so both wrappers turn a missing
        /// string into an empty one.
        /// </summary>
        public static string GetVersion() => Marshal.PtrToStringAnsi(MHR_GetVersion()) ?? "";

        /// <summary>
        /// Serialises a DNA handle to bytes through a native blob: write, size, copy, then always
        /// destroy; any failure step yields null rather than throwing.
        /// </summary>
        public static byte[] WriteDna(IntPtr dna, int dataLayer)
        {
            IntPtr blob = MHR_WriteDNA(dna, dataLayer);
            // A zero handle means the write failed, and there is no blob to destroy, so this exit
            // sits outside the try.
            if (blob == IntPtr.Zero) return null;
            // The finally block releases the blob on every path past this point, including the
            // early null returns.
            try
            {
                int sz = MHR_GetBlobSize(blob);
                // An empty or negative size gives null instead of a zero-length array.
                if (sz <= 0) return null;
                var buf = new byte[sz];
                // A short copy is treated as failure, so callers never receive a partly filled
                // buffer.
                return MHR_CopyBlob(blob, buf, sz) == sz ? buf : null;
            }
            finally { MHR_DestroyBlob(blob); }
        }

        /// <summary>
        /// Every name wrapper uses a fresh 256-character buffer and passes its capacity as cap, so
        /// the native side writes at most that much.
        /// </summary>
        public static string GetMeshName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetMeshName(dna, i, sb, sb.Capacity); return sb.ToString(); }
        public static string GetJointName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetJointName(dna, i, sb, sb.Capacity); return sb.ToString(); }
        public static string GetRawControlName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetRawControlName(dna, i, sb, sb.Capacity); return sb.ToString(); }
        public static string GetGUIControlName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetGUIControlName(dna, i, sb, sb.Capacity); return sb.ToString(); }
        public static string GetBlendShapeChannelName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetBlendShapeChannelName(dna, i, sb, sb.Capacity); return sb.ToString(); }
        public static string GetAnimatedMapName(IntPtr dna, int i) { var sb = new StringBuilder(256); MHR_GetAnimatedMapName(dna, i, sb, sb.Capacity); return sb.ToString(); }
    }
}
