/*
 * Once per pose stage this reads the LOD band reported by MHFace and, only when the band differs
 * from the last one applied, reconfigures every groom. It shows or hides the groom's card object
 * and, on the strand HairInstance, switches the renderer, the simulation flag and the render and
 * physics LOD selection between cached original values and manual per-band quality. Originals are
 * captured in Awake, or lazily just before the first write, and are tied to the current
 * groomInstance so that a replaced instance is captured again. Negative bands go to
 * ApplyOffscreen. Resetting _appliedLod to int.MinValue forces the next stage to reapply.
 */
using System;
using UnityEngine;
using Unity.DemoTeam.Hair;
using static Unity.DemoTeam.Hair.HairSim;

namespace MHBridge
{
    // Automatic cluster LOD already belongs to the hair solver. This component selects an existing card representation and
    // optionally overrides solver/render quality by the LOD reported by MHFace. A negative LOD means off-screen.
    // Add after MHFace.
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(300)]
    public sealed class MHHairLodHelper : MHPoseStageBehaviour
    {
        /// <summary>
        /// With SwitchToCards, a groom that has no cardsInstance falls back to MuteSimulation.
        /// </summary>
        public enum OffscreenBehavior { MuteSimulation, SwitchToCards }

        [Serializable]
        public sealed class Groom
        {
            [Tooltip("First LOD band that displays cards instead of strands. Use -1 to keep strands at every band. Add MHHairTopologyPin to avoid a rebuild hitch when strands return.")]
            [Min(-1)] public int groomToCardsLod = -1;
            [Tooltip("Strand groom instance. The Hair Tool updates this reference on re-import.")]
            public GameObject groomInstance;
            [Tooltip("Hair cards that replace the strand groom at the selected LOD band.")]
            public GameObject cardsInstance;
            [Header("Manual quality (optional)")]
            [Tooltip("Overrides automatic cluster LOD with the per-band quality values below.")]
            public bool manualGroomQuality;
            [Tooltip("Apply the manual quality to rendering.")]
            public bool applyToRender = true;
            [Tooltip("Render quality by LOD band, from 0 for the coarsest level to 1 for full detail. The final value repeats for higher bands.")]
            public float[] renderQualityByLod = { 1f, 0.75f, 0.5f, 0.2f };
            [Tooltip("Applies manual quality to the physics solver.")]
            public bool applyToPhysics = true;
            [Tooltip("Solver quality by LOD band. The final value repeats for higher bands.")]
            public float[] physicsQualityByLod = { 1f, 0.75f, 0.5f, 0.2f };
            /// <summary>
            /// Runtime capture state, written only by CacheOriginal and valid only while
            /// cachedInstance still equals groomInstance.
            /// </summary>
            [NonSerialized] public bool cached;
            [NonSerialized] public GameObject cachedInstance;
            /// <summary>
            /// Enum values stored as ints and cast back when ApplyHairSettings restores them.
            /// </summary>
            [NonSerialized] public int originalPhysicsSelection, originalRenderSelection, originalRenderer;
            [NonSerialized] public float originalPhysicsValue, originalRenderValue;
            [NonSerialized] public bool originalSimulation;
            public float RenderQualityFor(int lod) { return Sample(renderQualityByLod, lod); }
            public float PhysicsQualityFor(int lod) { return Sample(physicsQualityByLod, lod); }
            // True when strands are muted at 'lod'; never when groomToCardsLod is negative.
            public bool MutedAt(int lod) { return groomToCardsLod >= 0 && lod >= groomToCardsLod; }
            /// <summary>
            /// Unlike MutedAt, this needs cards assigned, so a groom without cards is hidden at
            /// muted bands with nothing shown in its place.
            /// </summary>
            public bool CardsAt(int lod) { return cardsInstance != null && MutedAt(lod); }
            private static float Sample(float[] ramp, int lod)
            {
                // A missing or empty ramp gives full quality.
                if (ramp == null || ramp.Length == 0) return 1f;
                // Negative bands clamp to the first entry and bands past the end clamp to the last
                // entry.
                return Mathf.Clamp01(ramp[Mathf.Clamp(lod, 0, ramp.Length - 1)]);
            }
        }

        [Tooltip("Grooms on this character. The Hair Tool populates this list.")]
        public Groom[] grooms = Array.Empty<Groom>();
        [Tooltip("Face component that provides the active LOD band. If empty, the component searches its parents.")]
        public MHFace face;
        [Tooltip("Controls off-screen grooms. Mute Simulation stops the solver. Switch To Cards also shows available cards until the character returns.")]
        public OffscreenBehavior offscreenBehavior = OffscreenBehavior.MuteSimulation;

        /// <summary>
        /// Holds the last band applied; int.MinValue marks that nothing has been applied, so the
        /// next stage treats the band as changed.
        /// </summary>
        private int _appliedLod = int.MinValue;

        private void Awake()
        {
            if (face == null)
                face = GetComponentInParent<MHFace>();
            // Grooms whose instance has no HairInstance yet stay uncached here and are captured
            // later, before their settings are first written.
            CacheOriginals();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Forces the next pose stage to apply the current band even if it matches the band
            // applied before.
            _appliedLod = int.MinValue;
        }

        /// <summary>
        /// Inspector edits to thresholds or ramps take effect on the next pose stage.
        /// </summary>
        private void OnValidate() { _appliedLod = int.MinValue; }

        public override int PoseStageOrder => 300;

        protected override void RunPoseStage()
        {
            if (face == null) return;
            int lod = face.ActiveLod;
            // An unchanged band does nothing, so settings changed elsewhere in the meantime are
            // not reverted until the band changes.
            if (lod == _appliedLod) return;
            _appliedLod = lod;
            if (lod < 0) ApplyOffscreen();
            else Apply(lod);
        }

        // Called when off-screen. MuteSimulation freezes strands at the current pose; SwitchToCards instead shows available cards.
        public void ApplyOffscreen()
        {
            if (grooms == null) return;
            foreach (var g in grooms)
            {
                if (g == null) continue;
                // Cards are switched on here but never switched off on this path; the next Apply
                // sets them by CardsAt.
                if (offscreenBehavior == OffscreenBehavior.SwitchToCards && g.cardsInstance != null)
                {
                    if (!g.cardsInstance.activeSelf) g.cardsInstance.SetActive(true);
                    // Hides the strands as well as stopping the solver, so only the cards are
                    // visible.
                    MuteGroom(g);
                }
                else
                    MuteSimulation(g);
            }
        }

        // Caches the original settings of grooms not cached yet and forces the next pose stage to reapply the LOD.
        public void Recache()
        {
            // Only grooms that are uncached, or whose groomInstance changed since capture, are
            // captured again.
            CacheOriginals();
            _appliedLod = int.MinValue;
        }

        public void Apply(int lod)
        {
            if (grooms == null) return;
            foreach (var g in grooms)
            {
                if (g == null) continue;
                // Card state is touched only when cards exist, and SetActive is called only on an
                // actual change.
                if (g.cardsInstance != null)
                {
                    bool wantCards = g.CardsAt(lod);
                    if (g.cardsInstance.activeSelf != wantCards) g.cardsInstance.SetActive(wantCards);
                }
                // Runs even without cards, so strands are still muted at muted bands.
                ApplyHairSettings(g, lod);
            }
        }

        private void CacheOriginals()
        {
            if (grooms == null) return;
            foreach (var g in grooms)
            {
                if (g == null) continue;
                if (!IsCached(g)) CacheOriginal(g, GetInstance(g));
            }
        }

        /// <summary>
        /// A re-imported groomInstance no longer matches cachedInstance, so the new instance's own
        /// settings are captured before any write to it.
        /// </summary>
        private static bool IsCached(Groom g) { return g.cached && g.cachedInstance == g.groomInstance; }

        private static void CacheOriginal(Groom g, HairInstance hi)
        {
            if (hi == null) return;
            // Reads the defaults by reference; nothing is written through this alias.
            ref readonly var defs = ref hi.strandGroupDefaults;
            g.originalPhysicsSelection = (int)defs.settingsPhysics.kLODSelection;
            g.originalPhysicsValue = defs.settingsPhysics.kLODSelectionValue;
            g.originalRenderSelection = (int)defs.settingsRendering.kLODSelection;
            g.originalRenderValue = defs.settingsRendering.kLODSelectionValue;
            g.originalRenderer = (int)defs.settingsRendering.renderer;
            g.originalSimulation = hi.settingsExecutive.updateSimulation;
            g.cachedInstance = g.groomInstance;
            g.cached = true;
        }

        private void MuteSimulation(Groom g)
        {
            var hi = GetInstance(g);
            if (hi == null) return;
            // Capturing before the write keeps the pre-mute values for ApplyHairSettings to
            // restore later.
            if (!IsCached(g)) CacheOriginal(g, hi);
            hi.settingsExecutive.updateSimulation = false;
        }

        private void MuteGroom(Groom g)
        {
            var hi = GetInstance(g);
            if (hi == null) return;
            if (!IsCached(g)) CacheOriginal(g, hi);
            hi.strandGroupDefaults.settingsRendering.renderer = SettingsRendering.Renderer.NONE;
            hi.settingsExecutive.updateSimulation = false;
        }

        private void ApplyHairSettings(Groom g, int lod)
        {
            var hi = GetInstance(g);
            if (hi == null) return;
            if (!IsCached(g)) CacheOriginal(g, hi);
            // A ref local, so the assignments below change the instance's own defaults rather than
            // a copy.
            ref var defs = ref hi.strandGroupDefaults;
            if (g.MutedAt(lod))
            {
                // Cards are shown at this band: hide strand visuals and freeze sim.
                defs.settingsRendering.renderer = SettingsRendering.Renderer.NONE;
                hi.settingsExecutive.updateSimulation = false;
                return;
            }
            // Strand band: restore renderer + sim. When manual quality is enabled, override the default automatic LOD selector.
            defs.settingsRendering.renderer = (SettingsRendering.Renderer)g.originalRenderer;
            hi.settingsExecutive.updateSimulation = g.originalSimulation;
            if (g.manualGroomQuality && g.applyToRender)
            {
                defs.settingsRendering.kLODSelection = RenderLODSelection.MANUAL;
                // For example, with the default ramp, band 1 gives MANUAL selection at 0.75.
                defs.settingsRendering.kLODSelectionValue = g.RenderQualityFor(lod);
            }
            else
            {
                // Turning manual quality off, or turning off applyToRender, returns to the
                // captured selection.
                defs.settingsRendering.kLODSelection = (RenderLODSelection)g.originalRenderSelection;
                defs.settingsRendering.kLODSelectionValue = g.originalRenderValue;
            }
            if (g.manualGroomQuality && g.applyToPhysics)
            {
                defs.settingsPhysics.kLODSelection = SolverLODSelection.MANUAL;
                defs.settingsPhysics.kLODSelectionValue = g.PhysicsQualityFor(lod);
            }
            else
            {
                defs.settingsPhysics.kLODSelection = (SolverLODSelection)g.originalPhysicsSelection;
                defs.settingsPhysics.kLODSelectionValue = g.originalPhysicsValue;
            }
        }

        private static HairInstance GetInstance(Groom g)
        {
            // Looks only on the groom object itself, not on its children.
            return g.groomInstance != null ? g.groomInstance.GetComponent<HairInstance>() : null;
        }
    }
}
