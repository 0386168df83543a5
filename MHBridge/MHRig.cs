/*
 * Wraps three native handles created in sequence: a DNA handle, rig logic built from it, and an
 * instance built from the rig. Loading either from a file path or from a byte buffer goes through
 * one shared setup routine, which reports failure by returning null and setting the static
 * LastError. The accessors read counts, names and neutral data from the DNA or rig handle. The
 * instance operations write controls, run the calculation and copy outputs into caller-supplied
 * arrays. Dispose releases all three handles.
 */
using System;
using UnityEngine;

namespace MHBridge
{
    public sealed class MHRig : IDisposable
    {
        public static string LastError { get; private set; } = "";
        public IntPtr DnaHandle => _dna;

        /// <summary>
        /// True only while all three handles are nonzero, so it turns false once Dispose has run.
        /// </summary>
        public bool IsValid => _dna != IntPtr.Zero && _rig != IntPtr.Zero && _inst != IntPtr.Zero;

        IntPtr _dna = IntPtr.Zero, _rig = IntPtr.Zero, _inst = IntPtr.Zero;

        /// <summary>
        /// The private constructor means instances come only from the load methods, which return
        /// null instead of throwing.
        /// </summary>
        private MHRig() { }

        public static MHRig LoadFromFile(string path, int dataLayer = MHBridgeNative.LAYER_ALL)
            => Finish(MHBridgeNative.MHR_LoadDNA(path, dataLayer), $"MHR_LoadDNA('{path}')");

        public static MHRig LoadFromMemory(byte[] dnaBytes, int dataLayer = MHBridgeNative.LAYER_ALL)
        {
            // Rejects a null or zero-length buffer before any native call, leaving an explanatory
            // LastError.
            if (dnaBytes == null || dnaBytes.Length == 0) { LastError = "DNA byte buffer is null/empty."; return null; }
            return Finish(MHBridgeNative.MHR_LoadDNAFromMemory(dnaBytes, dnaBytes.Length, dataLayer), "MHR_LoadDNAFromMemory");
        }

        /// <summary>
        /// Each step depends on the previous handle; on any failure the handles already created are
        /// destroyed in reverse order before returning null, so a failed load holds nothing open.
        /// </summary>
        private static MHRig Finish(IntPtr dna, string what)
        {
            if (dna == IntPtr.Zero) { LastError = $"{what} failed: {MHBridgeNative.GetLastError()}"; return null; }
            IntPtr rig = MHBridgeNative.MHR_CreateRigLogic(dna);
            if (rig == IntPtr.Zero)
            {
                LastError = $"MHR_CreateRigLogic failed: {MHBridgeNative.GetLastError()}";
                MHBridgeNative.MHR_DestroyDNA(dna);
                return null;
            }
            IntPtr inst = MHBridgeNative.MHR_CreateInstance(rig);
            if (inst == IntPtr.Zero)
            {
                LastError = $"MHR_CreateInstance failed: {MHBridgeNative.GetLastError()}";
                MHBridgeNative.MHR_DestroyRigLogic(rig);
                MHBridgeNative.MHR_DestroyDNA(dna);
                return null;
            }
            // Success clears any message left by an earlier failed load.
            LastError = "";
            return new MHRig { _dna = dna, _rig = rig, _inst = inst };
        }

        // ---- DNA accessors ----
        public int LODCount          => MHBridgeNative.MHR_GetLODCount(_dna);
        public int GuiControlCount   => MHBridgeNative.MHR_GetGUIControlCount(_dna);
        public int RawControlCount   => MHBridgeNative.MHR_GetRawControlCount(_dna);
        public int JointCount        => MHBridgeNative.MHR_GetJointCount(_dna);
        public int BlendShapeChannelCount => MHBridgeNative.MHR_GetBlendShapeChannelCount(_dna);
        public int AnimatedMapCount  => MHBridgeNative.MHR_GetAnimatedMapCount(_dna);
        /// <summary>
        /// Unlike the other counts, this one is read from the rig handle rather than the DNA.
        /// </summary>
        public int JointOutputFloatCount => MHBridgeNative.MHR_GetJointOutputFloatCount(_rig);
        public string JointName(int i)              => MHBridgeNative.GetJointName(_dna, i);
        public string RawControlName(int i)         => MHBridgeNative.GetRawControlName(_dna, i);
        public string GuiControlName(int i)         => MHBridgeNative.GetGUIControlName(_dna, i);
        public string BlendShapeChannelName(int i)  => MHBridgeNative.GetBlendShapeChannelName(_dna, i);
        public string AnimatedMapName(int i)        => MHBridgeNative.GetAnimatedMapName(_dna, i);
        public int JointParentIndex(int i) => MHBridgeNative.MHR_GetJointParentIndex(_dna, i);
        public int GetNeutralJointRotation(int i, float[] out3) => MHBridgeNative.MHR_GetNeutralJointRotation(_dna, i, out3);
        // Serialized DNA bytes of the currently loaded DNA.
        public byte[] WriteDna(int dataLayer)
        {
            byte[] b = MHBridgeNative.WriteDna(_dna, dataLayer);
            // A null result marks failure; nothing is thrown, so callers must check for null and
            // read LastError.
            if (b == null) LastError = $"MHR_WriteDNA failed: {MHBridgeNative.GetLastError()}";
            return b;
        }

        /// <summary>
        /// Yields 0.01 when the DNA's translation unit is centimetres, so 150 becomes 1.5; any
        /// other unit yields 1.
        /// </summary>
        public float TranslationScale => MHBridgeNative.MHR_GetTranslationUnit(_dna) == MHBridgeNative.TRANSLATION_CM ? 0.01f : 1f;
        /// <summary>
        /// The array's length is passed as its capacity, so buf must be non-null and sized by the
        /// caller; the native int result is returned unchanged.
        /// </summary>
        public int GetNeutralJointValues(float[] buf) => MHBridgeNative.MHR_GetNeutralJointValues(_rig, buf, buf.Length);

        // ---- instance ops ----
        public int LOD { get => MHBridgeNative.MHR_GetLOD(_inst); set => MHBridgeNative.MHR_SetLOD(_inst, value); }
        public void SetGuiControl(int index, float value)   => MHBridgeNative.MHR_SetGUIControl(_inst, index, value);
        public void SetRawControl(int index, float value)   => MHBridgeNative.MHR_SetRawControl(_inst, index, value);
        public void SetRawControls(float[] src, int count)  => MHBridgeNative.MHR_SetRawControls(_inst, src, count);
        public void MapGuiToRawControls()                    => MHBridgeNative.MHR_MapGUIToRawControls(_rig, _inst);
        public void Calculate()                              => MHBridgeNative.MHR_Calculate(_rig, _inst);
        /// <summary>
        /// Each output getter fills the caller's array up to its length and returns the native
        /// result; these read from the instance, so they reflect the last Calculate call.
        /// </summary>
        public int GetJointOutputs(float[] buf)      => MHBridgeNative.MHR_GetJointOutputs(_inst, buf, buf.Length);
        public int GetBlendShapeOutputs(float[] buf) => MHBridgeNative.MHR_GetBlendShapeOutputs(_inst, buf, buf.Length);
        public int GetAnimatedMapOutputs(float[] buf)=> MHBridgeNative.MHR_GetAnimatedMapOutputs(_inst, buf, buf.Length);

        /// <summary>
        /// Releases the instance, then the rig logic, then the DNA, the reverse of creation.
        /// Zeroing each handle makes repeated calls do nothing. The class has no finalizer, so
        /// handles are freed only here.
        /// </summary>
        public void Dispose()
        {
            if (_inst != IntPtr.Zero) { MHBridgeNative.MHR_DestroyInstance(_inst);  _inst = IntPtr.Zero; }
            if (_rig  != IntPtr.Zero) { MHBridgeNative.MHR_DestroyRigLogic(_rig);   _rig  = IntPtr.Zero; }
            if (_dna  != IntPtr.Zero) { MHBridgeNative.MHR_DestroyDNA(_dna);        _dna  = IntPtr.Zero; }
        }
    }
}
