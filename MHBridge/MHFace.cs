using UnityEngine;
namespace MHBridge
{
/// <summary>
/// Same value as PoseStageOrder.
/// </summary>
[DefaultExecutionOrder(200)]
[DisallowMultipleComponent]
public sealed class MHFace : MHPoseStageBehaviour
{
    // ---- Configuration -------------------------------------------------------
    [SerializeField] [HideInInspector] private float transScale = 0.01f; // centimetres -> metres
    [SerializeField] [HideInInspector] private DnaBinaryAsset dnaAsset;
    /// <summary>
    /// bones[i] pairs with DNA joint i; each joint's output is a block of 9 floats.
    /// </summary>
    [SerializeField] [HideInInspector] private Transform[] bones;   // joint transforms, DNA joint order
    [SerializeField] [HideInInspector] private SkinnedMeshRenderer[] faceRenderers; // renderers receiving RigLogic blend shapes
    /// <summary>
    /// Parallel to faceRenderers; a missing or negative entry leaves that renderer's channels at
    /// -1, so its blend shapes get weight 0.
    /// </summary>
    [SerializeField] [HideInInspector] private int[] faceRendererMeshIndices; // DNA mesh index per renderer (parallel)
    // Per-renderer RigLogic blend-shape channel tables: channels[slot] = RigLogic output
    // channel for the mesh's blend shape at that slot. A table whose length does not match
    // the live mesh's blendShapeCount is ignored and re-derived from the DNA on load.
    [System.Serializable]
    public sealed class BlendShapeRow
    {
        public int[] channels;
    }
    [SerializeField] [HideInInspector] private BlendShapeRow[] blendShapeChannelMap; // index = renderer
    [SerializeField] private SkinnedMeshRenderer[] visibilityRenderers;   // per-LOD, index = LOD
    [SerializeField] [HideInInspector] private int[] faceSkipJoints;      // joints never driven
    [SerializeField] [HideInInspector] private int[] headNeckJoints;      // joint indices the flag below gates
    private bool[] skipMask;      // joint index -> never drive
    private bool[] headNeckMask;  // joint index -> gated by driveHeadNeck
    /// <summary>
    /// Allocated on the first reservation and dropped on every load.
    /// </summary>
    private bool[] reservedMask;  // joint index -> reserved for manual posing

    [Tooltip("Lets RigLogic drive head and neck rotation. When disabled, the body Animator drives them.")]
    public bool driveHeadNeck = false;
    [Tooltip("Uses GUI controls from the Face Board or SetGui calls. While enabled, mapped GUI values override animation clip and ARKit controls.")]
    public bool enableGuiControls = false;

    public override int PoseStageOrder => 200;
    /// <summary>
    /// Read only when the rig loads. EnsureInitialized returns early once loaded, so changes after
    /// that need ShutdownRig first.
    /// </summary>
    public void Configure(DnaBinaryAsset dna, Transform[] boneArray, float tScale,
                          SkinnedMeshRenderer[] renderers, int[] rendererMeshIndices)
    {
        dnaAsset = dna; bones = boneArray; transScale = tScale;
        faceRenderers = renderers; faceRendererMeshIndices = rendererMeshIndices;
    }

    // Stores the per-renderer channel tables (slot order); null clears them.
    public void SetBlendShapeChannelMap(int[][] perRenderer)
    {
        if (perRenderer == null) { blendShapeChannelMap = null; return; }
        // A null row becomes an empty table, which matches only a mesh with no blend shapes.
        blendShapeChannelMap = new BlendShapeRow[perRenderer.Length];
        for (int i = 0; i < perRenderer.Length; i++)
            blendShapeChannelMap[i] = new BlendShapeRow { channels = perRenderer[i] ?? System.Array.Empty<int>() };
    }
    // The head renderer that receives wrinkle weights when no visibility renderers are set.
    [SerializeField] [HideInInspector] private SkinnedMeshRenderer headRenderer;
    public void SetHeadRenderer(SkinnedMeshRenderer smr) { headRenderer = smr; }
    public SkinnedMeshRenderer HeadRenderer => headRenderer;

    // Per-LOD visibility renderers (index = LOD).
    public void SetVisibilityRenderers(SkinnedMeshRenderer[] renderers) { visibilityRenderers = renderers; }

    public void SetEyeRenderers(Renderer[] left, Renderer[] right)
    {
        eyeRenderersL = left;
        eyeRenderersR = right;
    }

    /// <summary>
    /// -1 when every LOD is hidden.
    /// </summary>
    private int MinVisibleLod() => MHLodVisibility.MinVisibleLod(visibilityRenderers);

    // Removes null entries so a missing renderer never takes part in LOD selection.
    public void PruneVisibilityRenderers() { visibilityRenderers = MHLodVisibility.Pruned(visibilityRenderers); }

    /// <summary>
    /// The masks are built from these at load, so later calls take effect only after a reload.
    /// </summary>
    public void SetDriveFilter(int[] alwaysSkip, int[] headNeck)
    {
        faceSkipJoints = alwaysSkip;
        headNeckJoints = headNeck;
    }

    // ---- Joint reservation (manual posing hand-off) -------------------------
    public bool ReserveJoint(string boneName) => SetReserved(boneName, true);
    public bool ReleaseJoint(string boneName) => SetReserved(boneName, false);
    public bool IsJointReserved(string boneName)
    {
        int i = IndexOfBone(boneName);
        // False for unknown bones, when nothing was ever reserved, or when the index lies past the
        // mask.
        return i >= 0 && reservedMask != null && i < reservedMask.Length && reservedMask[i];
    }

    private bool SetReserved(string boneName, bool reserved)
    {
        int i = IndexOfBone(boneName);
        if (i < 0) return false;
        // Releasing with no mask succeeds without allocating one.
        if (!reserved && reservedMask == null) return true;
        // jointCount is 0 before the rig loads, so every reservation then fails at the next check.
        if (reservedMask == null) reservedMask = new bool[jointCount];
        if (i >= reservedMask.Length) return false;
        reservedMask[i] = reserved;
        return true;
    }

    private int IndexOfBone(string boneName)
    {
        if (bones == null || string.IsNullOrEmpty(boneName)) return -1;
        for (int i = 0; i < bones.Length; i++)
            if (bones[i] != null && bones[i].name == boneName) return i;
        return -1;
    }

    private static bool[] BuildMask(int[] indices, int jointCount)
    {
        // Null stands for an empty mask; out-of-range indices are ignored.
        if (indices == null || indices.Length == 0) return null;
        var mask = new bool[jointCount];
        foreach (int j in indices)
            if (j >= 0 && j < jointCount) mask[j] = true;
        return mask;
    }

    // Pupil dilation: the RigLogic pupil blend-shape channels are folded onto the shader's
    // _PupilAperture ∈ [0,1]: aperture = neutral + (1-neutral)·wide - neutral·narrow, clamped,
    // where neutral is read from the eye's shared material (0.5 if absent). Written only when
    // the value changes, to eye renderers whose names start with the eye part name.
    [Tooltip("Applies RigLogic pupil dilation to eye materials that have a _PupilAperture property.")]
    public bool applyPupilDilation = true;
    /// <summary>
    /// -1 means the channel is absent; Aperture then reads 0 for it.
    /// </summary>
    private int bsPupilWideL = -1, bsPupilNarrowL = -1, bsPupilWideR = -1, bsPupilNarrowR = -1;
    [SerializeField] [HideInInspector] private UnityEngine.Renderer[] eyeRenderersL;
    [SerializeField] [HideInInspector] private UnityEngine.Renderer[] eyeRenderersR;
    private const string PupilWideL = "eye_pupilWide_L", PupilNarrowL = "eye_pupilNarrow_L";
    private const string PupilWideR = "eye_pupilWide_R", PupilNarrowR = "eye_pupilNarrow_R";
    private float lastApertureL = float.NaN, lastApertureR = float.NaN; // NaN = never pushed
    private UnityEngine.MaterialPropertyBlock pupilMpb;
    private int pupilApertureProp;

    [Tooltip("Apply RigLogic corrective blend-shape outputs to the face renderers each frame.")]
    public bool applyBlendShapes = true;
    private int bsChannelCount;             // head RigLogic blend-shape channel count
    private float[] bsOut;                  // reused output buffer for the BS call
    /// <summary>
    /// 11 vectors × 4 components = 44 wrinkle weights.
    /// </summary>
    private const int WMaskVecCount = 11;
    private const int AnimatedMapMaxLod = 1; // RigLogic provides wrinkle weights only through LOD1
    [Tooltip("Applies RigLogic wrinkle weights to wrinkle-enabled head materials.")]
    public bool applyWrinkleMaps;
    // RigLogic animated maps → the 11 shader wrinkle weight vectors (4 regions each).
    // A null region name means that component stays at weight 0.
    private static readonly string[][] WMaskRegions = new string[][]
    {
        new string[] { "head_wm1_normal.head_wm1_blink_L", "head_wm1_normal.head_wm1_blink_R", "head_wm1_normal.head_wm1_browsRaiseInner_L", "head_wm1_normal.head_wm1_browsRaiseInner_R" },
        new string[] { "head_wm1_normal.head_wm1_browsRaiseOuter_L", "head_wm1_normal.head_wm1_browsRaiseOuter_R", "head_wm1_normal.head_wm1_chinRaise_L", "head_wm1_normal.head_wm1_chinRaise_R" },
        new string[] { "head_wm1_normal.head_wm1_jawOpen", "head_wm1_normal.head_wm1_purse_DL", "head_wm1_normal.head_wm1_purse_DR", "head_wm1_normal.head_wm1_purse_UL" },
        new string[] { "head_wm1_normal.head_wm1_purse_UR", "head_wm1_normal.head_wm1_squintInner_L", "head_wm1_normal.head_wm1_squintInner_R", null },
        new string[] { "head_wm2_normal.head_wm2_browsDown_L", "head_wm2_normal.head_wm2_browsDown_R", "head_wm2_normal.head_wm2_browsLateral_L", "head_wm2_normal.head_wm2_browsLateral_R" },
        new string[] { "head_wm2_normal.head_wm2_mouthStretch_L", "head_wm2_normal.head_wm2_mouthStretch_R", "head_wm2_normal.head_wm2_neckStretch_L", "head_wm2_normal.head_wm2_neckStretch_R" },
        new string[] { "head_wm2_normal.head_wm2_noseWrinkler_L", "head_wm2_normal.head_wm2_noseWrinkler_R", null, null },
        new string[] { "head_wm3_normal.head_wm3_cheekRaiseInner_L", "head_wm3_normal.head_wm3_cheekRaiseInner_R", "head_wm3_normal.head_wm3_cheekRaiseOuter_L", "head_wm3_normal.head_wm3_cheekRaiseOuter_R" },
        new string[] { "head_wm3_normal.head_wm3_cheekRaiseUpper_L", "head_wm3_normal.head_wm3_cheekRaiseUpper_R", "head_wm3_normal.head_wm3_smile_L", "head_wm3_normal.head_wm3_smile_R" },
        new string[] { "head_wm1_normal.head_wm13_lips_DL", "head_wm1_normal.head_wm13_lips_DR", "head_wm1_normal.head_wm13_lips_UL", "head_wm1_normal.head_wm13_lips_UR" },
        new string[] { "head_wm3_normal.head_wm13_lips_DL", "head_wm3_normal.head_wm13_lips_DR", "head_wm3_normal.head_wm13_lips_UL", "head_wm3_normal.head_wm13_lips_UR" },
    };
    [Tooltip("Highest head LOD that receives animated wrinkles. RigLogic provides wrinkle weights only through LOD1.")]
    [Range(0, 7)] public int maxAnimatedWrinkleLod = 1;
    private int animMapCount;                       // AnimatedMapCount
    private float[] animMapOut;                     // reused output buffer for the call
    private string[] animMapNames;                  // DNA names, index order
    private UnityEngine.MaterialPropertyBlock wrinkleMpb;   // reused per push (no MPB allocation)
    private UnityEngine.Vector4[] wmaskValues;      // current wrinkle weight vectors
    /// <summary>True once the DNA has been loaded and the rig acquired. Callers that may run
    /// before Awake should call <see cref="EnsureInitialized"/>.</summary>
    public bool IsInitialized => _rig != null;
    /// <summary>
    /// Before load, reads give 0 and writes are dropped. Evaluate sets the rig LOD every frame from
    /// visibility, so an external write lasts only until then.
    /// </summary>
    public int LOD {
        get => _rig?.LOD ?? 0;
        set { if (_rig != null) _rig.LOD = value; }
    }
    /// <summary>Visible LOD index selected by Evaluate for drive and optional visibility renderers (-1 if hidden), while Play Mode is active.</summary>
    public int ActiveLod => _activeLod;
    public int LODCount => _rig?.LODCount ?? 1;   // DNA LOD count
    // ---- GUI controls --------------------------------------------------------
    // Index = DNA GUI-control index. Values persist across frames; Evaluate pushes every
    // value to the rig while enableGuiControls is set.
    public int GuiControlCount => guiCount;
    /// <summary>
    /// The unsigned compare rejects negative and too-large indices in one test.
    /// </summary>
    public string GetGuiName(int i) => (guiNames != null && (uint)i < (uint)guiNames.Length)
        ? guiNames[i] : "";
    public float GetGui(int i) => guiValues != null && (uint)i < (uint)guiValues.Length ? guiValues[i] : 0f;
    /// <summary>
    /// Out-of-range writes are ignored.
    /// </summary>
    public void SetGui(int i, float v) { if (guiValues != null && (uint)i < (uint)guiValues.Length) guiValues[i] = v; }
    /// <summary>Zeroes the authored GUI controls.</summary>
    public void ResetGui() { if (guiValues != null) System.Array.Clear(guiValues, 0, guiValues.Length); }
    public int IndexOfGuiControl(string name)
    {
        if (guiNames == null || string.IsNullOrEmpty(name)) return -1;
        // Exact, case-sensitive match; the first match wins.
        for (int i = 0; i < guiNames.Length; i++) if (guiNames[i] == name) return i;
        return -1;
    }
    // ---- RigLogic raw controls ---------------------------------------------------
    // Index = DNA raw-control index. Values persist across frames and are pushed to the
    // rig on every Evaluate.
    public int RawControlCount => rawCount;
    public string GetRawControlName(int i) => (rawNames != null && (uint)i < (uint)rawNames.Length)
        ? rawNames[i] : "";
    public int IndexOfRawControl(string name)
    {
        if (rawNames == null || string.IsNullOrEmpty(name)) return -1;
        for (int i = 0; i < rawNames.Length; i++) if (rawNames[i] == name) return i;
        return -1;
    }
    /// <summary>
    /// Bounded by rawCount, not the array length, because the array keeps one slot even when
    /// rawCount is 0.
    /// </summary>
    public void SetRawControl(int index, float value)
    {
        if (rawValues != null && (uint)index < (uint)rawCount) rawValues[index] = value;
    }
    /// <summary>Zeroes the authored raw controls; pair with SetRawControl calls for a new authored pose.</summary>
    public void ResetRawControls() { if (rawValues != null) System.Array.Clear(rawValues, 0, rawCount); }
    /// <summary>Sets a control by name: a GUI control if one matches, else a raw control.
    /// Returns false if the name is unknown.</summary>
    public bool SetControl(string name, float value)
    {
        // GUI names are checked first, so a name in both lists sets the GUI control.
        int gi = IndexOfGuiControl(name);
        if (gi >= 0) { SetGui(gi, value); return true; }
        int ri = IndexOfRawControl(name);
        if (ri >= 0) { SetRawControl(ri, value); return true; }
        return false;
    }
    private int guiCount;

    private MHRig _rig;
    private int _activeLod;
    private int jointFloatCount, rawCount, jointCount;
    private string[] guiNames;
    private float[] guiValues;
    private string[] rawNames;
    private float[] rawValues;
    private float[] neutral, delta, final;
    private int[][] rendererChannels;       // per face renderer: RigLogic output channel per blend shape, or -1
    private int[][] wmapIdx;                // [11][4] wmap output indices; -1 = no region → weight 0
    private int[] wmaskPropId;                // property ids ("_WMask0".."_WMask10")

    // ---- Init --------------------------------------------------------------

    void Awake()
    {
        // A missing DNA asset or a failed load disables the component.
        if (!EnsureInitialized()) { enabled = false; return; }
    }

    /// <summary>
    /// Idempotent Awake-equivalent: loads the DNA and acquires the rig
    /// on first call; returns whether the rig is ready.
    /// </summary>
    public bool EnsureInitialized()
    {
        if (_rig != null) return true;
        if (dnaAsset == null) { Debug.LogError("[MHFace] dnaAsset is not set.", this); return false; }
        _rig = MHRig.LoadFromMemory(dnaAsset.Bytes, MHBridgeNative.LAYER_ALL);
        if (_rig == null) { Debug.LogError("[MHFace] failed to load DNA: " + MHRig.LastError, this); return false; }
        jointFloatCount = _rig.JointOutputFloatCount;
        rawCount = _rig.RawControlCount;
        jointCount = _rig.JointCount;
        neutral = new float[jointFloatCount];
        delta = new float[jointFloatCount];
        final = new float[jointFloatCount];
        // Joint outputs are deltas from this neutral; Evaluate adds them back.
        _rig.GetNeutralJointValues(neutral);   // bind-pose outputs = DNA neutral
        skipMask = BuildMask(faceSkipJoints, jointCount);   // null faceSkipJoints -> nothing skipped
        headNeckMask = BuildMask(headNeckJoints, jointCount);
        reservedMask = null;   // reservations never outlive a load
        int n = bones != null ? bones.Length : 0;
        // 9 floats per joint, integer division. Example: 900 floats and 98 bones warn and drive 98
        // joints.
        if (jointFloatCount / 9 != n)
            Debug.LogWarning(
                $"[MHFace] Bone count mismatch: DNA joints={jointFloatCount / 9}, " +
                $"bones.Length={n}. Driving only {Mathf.Min(jointFloatCount / 9, n)}.", this);

        // GUI controls: names + persistent values (zeroed).
        guiCount = _rig.GuiControlCount;
        guiValues = new float[guiCount];
        guiNames = new string[guiCount];
        for (int i = 0; i < guiCount; i++) guiNames[i] = _rig.GuiControlName(i);
        rawNames = new string[rawCount];
        for (int i = 0; i < rawCount; i++) rawNames[i] = _rig.RawControlName(i);
        // A one-slot floor keeps the array non-empty; rawCount still bounds every use.
        rawValues = new float[rawCount > 0 ? rawCount : 1];

        // RigLogic head BLENDSHAPES: resolve each renderer's per-slot output channels.
        // The serialized table is used when its length matches the mesh's blend-shape
        // count; otherwise the channels are looked up from the DNA per slot.
        if (faceRenderers != null)
        {
            rendererChannels = new int[faceRenderers.Length][];
            for (int r = 0; r < faceRenderers.Length; r++)
            {
                var smr = faceRenderers[r];
                Mesh mesh = smr != null ? smr.sharedMesh : null;
                if (mesh == null) { rendererChannels[r] = System.Array.Empty<int>(); continue; }
                int slotCount = mesh.blendShapeCount;
                var chans = (blendShapeChannelMap != null && r < blendShapeChannelMap.Length
                                ? blendShapeChannelMap[r]?.channels : null);
                // A serialized table is used only when its length equals the live mesh's
                // blend-shape count.
                if (chans != null && chans.Length == slotCount) { rendererChannels[r] = chans; continue; }
                rendererChannels[r] = new int[slotCount];
                int rendererMeshIndex = (faceRendererMeshIndices != null && r < faceRendererMeshIndices.Length)
                    ? faceRendererMeshIndices[r] : -1;
                for (int k = 0; k < slotCount; k++)
                    rendererChannels[r][k] = rendererMeshIndex >= 0
                        ? MHBridgeNative.MHR_GetMeshBlendShapeChannelIndex(_rig.DnaHandle, rendererMeshIndex, k)
                        : -1;
            }
        }
        bsChannelCount = _rig.BlendShapeChannelCount;
        bsOut = new float[bsChannelCount > 0 ? bsChannelCount : 1];
        // Resolve pupil-dilation channels by exact name. Missing ⇒ -1 ⇒ contributes 0.
        if (bsChannelCount > 0)
        {
            for (int i = 0; i < bsChannelCount; i++)
            {
                var nm = _rig.BlendShapeChannelName(i);
                if (nm == PupilWideL) bsPupilWideL = i;
                else if (nm == PupilNarrowL) bsPupilNarrowL = i;
                else if (nm == PupilWideR) bsPupilWideR = i;
                else if (nm == PupilNarrowR) bsPupilNarrowR = i;
            }
            pupilMpb = new UnityEngine.MaterialPropertyBlock();
            pupilApertureProp = UnityEngine.Shader.PropertyToID("_PupilAperture");
            // Searched once, only when none were assigned; inactive children are included.
            if (eyeRenderersL == null || eyeRenderersL.Length == 0) eyeRenderersL = FindEyeRenderers("eyeLeft");
            if (eyeRenderersR == null || eyeRenderersR.Length == 0) eyeRenderersR = FindEyeRenderers("eyeRight");
        }

        animMapCount = _rig.AnimatedMapCount;
        animMapOut = new float[animMapCount > 0 ? animMapCount : 1];
        animMapNames = new string[animMapCount];
        for (int i = 0; i < animMapCount; i++) animMapNames[i] = _rig.AnimatedMapName(i);

        wmapIdx = new int[WMaskVecCount][];
        wmaskValues = new UnityEngine.Vector4[WMaskVecCount];
        // A region name absent on this rig leaves its channel at -1 (weight 0); the count of
        // such gaps is reported once.
        int missingRegions = 0;
        wmaskPropId = new int[WMaskVecCount];
        for (int v = 0; v < WMaskVecCount; v++)
        {
            wmaskPropId[v] = UnityEngine.Shader.PropertyToID("_WMask" + v);
            wmapIdx[v] = new int[4];
            for (int c = 0; c < 4; c++)
            {
                string region = WMaskRegions[v][c];
                // A null region gives -1 without counting as missing.
                int idx = string.IsNullOrEmpty(region) ? -1 : System.Array.IndexOf(animMapNames, region);
                wmapIdx[v][c] = idx;
                if (idx < 0 && !string.IsNullOrEmpty(region)) missingRegions++;
            }
        }
        // Reported only if wrinkle maps are enabled at load; enabling them later gives no warning.
        if (missingRegions > 0 && applyWrinkleMaps)
            Debug.LogWarning($"[MHFace] {missingRegions} wrinkle region name(s) not found among " +
                             $"the {animMapCount} animated maps.", this);
        wrinkleMpb = new UnityEngine.MaterialPropertyBlock();
        return true;
    }

    // ---- Per-frame ----------------------------------------------------------

    protected override void RunPoseStage() => Evaluate();

    /// <summary>Drives all mapped face bones for the currently active visible LOD and, when enabled, applies mapped blend shapes and wrinkle maps.</summary>
    public void Evaluate()
    {
        if (_rig == null) return;
        int active = 0;
        // In Edit Mode, drive always uses LOD0 whatever is visible.
        if (Application.isPlaying)
        {
            active = MinVisibleLod();
            _activeLod = active;
            if (active < 0) return;   // every LOD hidden ⇒ no renderer is drawn; skip driving
        }
        else _activeLod = 0;
        // The clamp also covers a visible LOD beyond the DNA's LOD count.
        _rig.LOD = Mathf.Clamp(active, 0, LODCount - 1);
        // Raw values are pushed before the GUI mapping, so the mapping runs last for the controls
        // it writes.
        if (rawCount > 0) _rig.SetRawControls(rawValues, rawCount);   // after the LOD set
        // GUI overlay: push every value, then map GUI to raw controls.
        if (enableGuiControls && guiValues != null)
        {
            for (int i = 0; i < guiCount; i++) _rig.SetGuiControl(i, guiValues[i]);
            _rig.MapGuiToRawControls();
        }
        _rig.Calculate();
        // Cleared so entries the rig does not fill read as zero delta instead of last frame's
        // values.
        System.Array.Clear(delta, 0, delta.Length);
        _rig.GetJointOutputs(delta);

        // Drives only as many joints as bones, DNA joint outputs and joint count all cover.
        int n = Mathf.Min(bones != null ? bones.Length : 0, jointFloatCount / 9);
        n = Mathf.Min(n, jointCount);
        for (int i = 0; i < n; i++)
        {
            if (skipMask != null && skipMask[i]) continue;
            // Reserved joints keep their manual transform.
            if (reservedMask != null && reservedMask[i]) continue;
            if (!driveHeadNeck && headNeckMask != null && headNeckMask[i]) continue;
            if (bones[i] == null) continue;
            // transScale converts the block's translation units when applied to the bone.
            int b = i * 9;
            for (int k = 0; k < 9; k++) final[b + k] = neutral[b + k] + delta[b + k];
            MHConvert.ApplyJointLocal(bones[i], final, b, transScale);
        }
        // RigLogic corrective blend shapes on LOD0 only; the pupil aperture reads the same outputs.
        bool driveBlendShapes = applyBlendShapes && active == 0 && rendererChannels != null;
        // Outputs are fetched once and shared. Pupil dilation runs at every visible LOD, not only
        // LOD0.
        if ((driveBlendShapes || applyPupilDilation) && bsOut != null)
        {
            // The rig may return fewer values than bsOut holds; channels at or beyond got read 0.
            int got = _rig.GetBlendShapeOutputs(bsOut);
            if (driveBlendShapes)
            {
                for (int r = 0; r < faceRenderers.Length; r++)
                {
                    var smr = faceRenderers[r];
                    var chans = rendererChannels[r];
                    if (smr == null || chans == null) continue;
                    for (int k = 0; k < chans.Length; k++)
                    {
                        int ch = chans[k];
                        float w = ch >= 0 && ch < got ? bsOut[ch] : 0f;
                        // Renderer blend-shape weights run 0–100, so a RigLogic weight of 0.35
                        // becomes 35.
                        smr.SetBlendShapeWeight(k, w * 100f);
                    }
                }
            }
            if (applyPupilDilation && pupilMpb != null)
            {
                lastApertureL = PushPupilAperture(eyeRenderersL, lastApertureL,
                    Aperture(got, bsPupilWideL, bsPupilNarrowL, NeutralAperture(eyeRenderersL)));
                lastApertureR = PushPupilAperture(eyeRenderersR, lastApertureR,
                    Aperture(got, bsPupilWideR, bsPupilNarrowR, NeutralAperture(eyeRenderersR)));
            }
        }

        // Wrinkle weights only up to the highest LOD RigLogic provides them for.
        int wrinkleTier = Mathf.Min(maxAnimatedWrinkleLod, AnimatedMapMaxLod);
        if (applyWrinkleMaps && active <= wrinkleTier && wrinkleMpb != null && wmapIdx != null)
        {
            int gotW = _rig.GetAnimatedMapOutputs(animMapOut);
            // A -1 index or one past the returned count gives weight 0.
            float Cell(int idx) => idx >= 0 && idx < gotW ? animMapOut[idx] : 0f;
            for (int v = 0; v < WMaskVecCount; v++)
            {
                var ix = wmapIdx[v];
                wmaskValues[v] = new UnityEngine.Vector4(Cell(ix[0]), Cell(ix[1]), Cell(ix[2]), Cell(ix[3]));
            }
            // Push to every per-LOD renderer up to the wrinkle tier; in Play Mode only
            // to the visible ones.
            if (visibilityRenderers != null && visibilityRenderers.Length > 0)
            {
                // Also bounded by the renderer array, so having fewer per-LOD renderers than the
                // tier is fine.
                int top = Mathf.Min(wrinkleTier, visibilityRenderers.Length - 1);
                for (int i = 0; i <= top; i++)
                {
                    var smr = visibilityRenderers[i];
                    if (smr == null) continue;
                    // In Edit Mode, every renderer up to the tier gets weights, visible or not.
                    if (Application.isPlaying && !smr.isVisible) continue;
                    PushWrinkleWeights(smr);
                }
            }
            else if (headRenderer != null)
                PushWrinkleWeights(headRenderer);   // no per-LOD split
        }

    }

    // ---- Teardown -------------------------------------------------------------

    void OnDestroy()
    {
        ShutdownRig();
    }

    public void ShutdownRig()
    {
        // After this, IsInitialized is false and Evaluate does nothing until EnsureInitialized
        // loads again.
        _rig?.Dispose();
        _rig = null;
    }

    // ---- Pupillary dilation --------------------------------------------------

    // Eye renderers under this character whose names start with the part name (case-insensitive).
    private UnityEngine.Renderer[] FindEyeRenderers(string part)
    {
        var list = new System.Collections.Generic.List<UnityEngine.Renderer>(1);
        foreach (var r in GetComponentsInChildren<UnityEngine.Renderer>(true))
        {
            if (r != null && r.name.StartsWith(part, System.StringComparison.OrdinalIgnoreCase)) list.Add(r);
        }
        return list.ToArray();
    }

    // The part's resting pupil size, read off the first shared material carrying _PupilAperture.
    private float NeutralAperture(UnityEngine.Renderer[] eyes)
    {
        if (eyes != null)
            foreach (var r in eyes) { if (r == null) continue;
                // The first material with the property wins, clamped to [0, 1].
                var m = r.sharedMaterial; if (m != null && m.HasProperty(pupilApertureProp)) return Mathf.Clamp01(m.GetFloat(pupilApertureProp)); }
        return 0.5f;
    }

    private float Aperture(int got, int wideCh, int narrowCh, float neutral)
    {
        float w = wideCh >= 0 && wideCh < got ? bsOut[wideCh] : 0f;
        float n = narrowCh >= 0 && narrowCh < got ? bsOut[narrowCh] : 0f;
        // Example: neutral 0.5 with wide 0.4 gives 0.5 + 0.5·0.4 = 0.7; narrow 1 alone gives 0.
        return Mathf.Clamp01(neutral + (1f - neutral) * w - neutral * n);
    }

    // Writes only on change — runs over every renderer of the part.
    private float PushPupilAperture(UnityEngine.Renderer[] eyes, float last, float aperture)
    {
        // Skips changes under 0.0001; a NaN last value always pushes.
        if (eyes == null || (!float.IsNaN(last) && Mathf.Abs(aperture - last) < 0.0001f)) return last;
        for (int i = 0; i < eyes.Length; i++)
        {
            var r = eyes[i];
            if (r == null) continue;
            // Reads the current block first so other per-renderer properties in it are kept.
            r.GetPropertyBlock(pupilMpb);
            pupilMpb.SetFloat(pupilApertureProp, aperture);
            r.SetPropertyBlock(pupilMpb);
        }
        return aperture;
    }

    // ---- Wrinkle weights ------------------------------------------------------

    private void PushWrinkleWeights(UnityEngine.SkinnedMeshRenderer smr)
    {
        // Reads the current block first so other per-renderer properties in it are kept.
        smr.GetPropertyBlock(wrinkleMpb);
        for (int v = 0; v < WMaskVecCount; v++) wrinkleMpb.SetVector(wmaskPropId[v], wmaskValues[v]);
        smr.SetPropertyBlock(wrinkleMpb);
    }
    }
}
