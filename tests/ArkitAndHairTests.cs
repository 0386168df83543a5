/*
 * Tests for two areas: resolving ARKit blend-shape names to controls and reading recorded take
 * columns, and hair level-of-detail switching between strands and cards. The hair tests each build
 * a character with Groom, run at least one Player frame so the LOD helper acts, then toggle head
 * LOD objects and check the renderer, simulation flag, cards object and topology cache.
 */
using System.Linq;
using Unity.DemoTeam.Hair;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static MHBridge.Tests.Worlds;
using static Unity.DemoTeam.Hair.HairSim;

namespace MHBridge.Tests
{
    public class ArkitTests
    {
        static ArkitMappingAsset.ControlTarget T(string control, float scale) => new ArkitMappingAsset.ControlTarget(control, scale);

        [Fact]
        public void WithoutAnAssetTheBuiltInTableAnswersAndAnAssetAnswersForEveryShape()
        {
            // The name carries spaces and different capitals, yet it is expected to match. A null
            // asset falls back to the built-in table.
            Assert.True(ArkitMappingAsset.Resolve(null, "  MouthSmileLeft ", out var smile));
            Assert.Equal(("CTRL_expressions.mouthCornerPullL", 1f), (smile.Single().Control, smile.Single().Scale));
            Assert.True(ArkitMappingAsset.Resolve(null, "eyeLookInLeft", out var lookIn));
            Assert.Equal("CTRL_expressions.eyeLookRightL", lookIn.Single().Control);
            // The ternary turns a failed lookup into 0, so a miss fails on the count of four
            // rather than on a null array.
            Assert.Equal(4, ArkitMappingAsset.Resolve(null, "mouthFunnel", out var funnel) ? funnel.Length : 0);

            var asset = ScriptableObject.CreateInstance<ArkitMappingAsset>();
            // jaw.Single() below needs the padded control name trimmed and the blank-named target
            // dropped, leaving exactly one target.
            asset.shapes = new[]
            {
                new ArkitMappingAsset.ShapeMapping { arkitShape = "JawOpen", targets = new[] { T(" CTRL_expressions.jawOpen ", 0.5f), T("  ", 1f) } },
                new ArkitMappingAsset.ShapeMapping { arkitShape = "eyeBlinkLeft", targets = new ArkitMappingAsset.ControlTarget[0] },
            };
            Assert.True(ArkitMappingAsset.Resolve(asset, "jawopen", out var jaw));
            Assert.Equal(("CTRL_expressions.jawOpen", 0.5f), (jaw.Single().Control, jaw.Single().Scale));
            // A shape listed with no targets still resolves true with an empty array, which is
            // distinct from a shape that is absent.
            Assert.True(ArkitMappingAsset.Resolve(asset, "eyeBlinkLeft", out var blink));
            Assert.Empty(blink);
            // With an asset given, a missing shape fails instead of falling back to the built-in
            // table. An empty asset fails even for jawOpen.
            Assert.False(ArkitMappingAsset.Resolve(asset, "mouthSmileLeft", out _));
            Assert.False(ArkitMappingAsset.Resolve(ScriptableObject.CreateInstance<ArkitMappingAsset>(), "jawOpen", out _));

            // ResetToBuiltIn refills the asset with all 52 built-in shapes, eyeBlinkLeft first, so
            // the smile lookup succeeds again.
            asset.ResetToBuiltIn();
            Assert.Equal(52, asset.ShapeCount);
            Assert.Equal("eyeBlinkLeft", asset.shapes[0].arkitShape);
            Assert.True(ArkitMappingAsset.Resolve(asset, "MOUTHSMILELEFT", out smile));
            Assert.Equal("CTRL_expressions.mouthCornerPullL", smile.Single().Control);
        }

        [Fact]
        public void TakeColumnsMatchAcrossCaseAndCellsOutsideReadZero()
        {
            var take = new ArkitTake { columnNames = new[] { "Timecode", "JawOpen", "EyeBlinkLeft" } };
            take.rows.Add(new[] { 0f, 0.25f, 1f });
            // The leading space and lower case still find column 1, "JawOpen". An absent name
            // gives -1.
            Assert.Equal(1, take.IndexOfColumn(" jawopen"));
            Assert.Equal(-1, take.IndexOfColumn("tongueOut"));
            Assert.Equal(0.25f, take.Value(0, 1));
            // There is only row 0, and column 3 is past the three columns. Both reads give 0
            // rather than throwing.
            Assert.Equal(0f, take.Value(1, 1));
            Assert.Equal(0f, take.Value(0, 3));
        }
    }

    public class HairTests
    {
        static (MHFace face, MHHairLodHelper lods, HairInstance hair, GameObject cards) Groom()
        {
            var face = Character();
            var lods = face.GetComponent<MHHairLodHelper>();
            // One frame runs so the LOD helper has applied its first choice before any state is
            // read.
            Player.RunFrame();
            return (face, lods, face.GetComponentInChildren<HairInstance>(), face.transform.Find("MHCards").gameObject);
        }

        static void Lod0(MHFace face, bool visible) => Bone(face, "head_LOD0").gameObject.SetActive(visible);

        [Fact]
        public void TheFaceLodChoosesCardsOrStrandsAndStrandsComeBack()
        {
            var (face, _, hair, cards) = Groom();
            Assert.False(cards.activeSelf);
            // With LOD0 visible, strands render as MESH with simulation on and the cards hidden.
            Assert.Equal((SettingsRendering.Renderer.MESH, true), (hair.strandGroupDefaults.settingsRendering.renderer, hair.settingsExecutive.updateSimulation));

            Lod0(face, false);   // the far LOD shows: groomToCardsLod is 1
            Player.RunFrame();
            Assert.True(cards.activeSelf);
            Assert.Equal((SettingsRendering.Renderer.NONE, false), (hair.strandGroupDefaults.settingsRendering.renderer, hair.settingsExecutive.updateSimulation));

            Lod0(face, true);
            Player.RunFrame();
            Assert.False(cards.activeSelf);
            Assert.Equal((SettingsRendering.Renderer.MESH, true), (hair.strandGroupDefaults.settingsRendering.renderer, hair.settingsExecutive.updateSimulation));
        }

        [Fact]
        public void ManualQualityWritesTheBandsValueAndOffscreenMutesOrShowsCards()
        {
            var (face, lods, hair, cards) = Groom();
            var groom = lods.grooms[0];
            // After changing the groom's fields, Recache is called before the next frame. With
            // groomToCardsLod at -1, hiding LOD0 writes a manual quality value instead of
            // switching to cards.
            groom.groomToCardsLod = -1;
            groom.manualGroomQuality = true;
            lods.Recache();
            Lod0(face, false);
            Player.RunFrame();
            ref var defs = ref hair.strandGroupDefaults;
            // On LOD1 the rendering and physics bands both get 0.75.
            Assert.Equal((RenderLODSelection.MANUAL, 0.75f), (defs.settingsRendering.kLODSelection, defs.settingsRendering.kLODSelectionValue));
            Assert.Equal((SolverLODSelection.MANUAL, 0.75f), (defs.settingsPhysics.kLODSelection, defs.settingsPhysics.kLODSelectionValue));
            lods.Apply(9);   // past the ramp: its last value repeats
            Assert.Equal(0.2f, defs.settingsRendering.kLODSelectionValue);

            Bone(face, "head_LOD1").gameObject.SetActive(false);   // every LOD hidden: off-screen
            Player.RunFrame();
            // With the default off-screen behaviour, simulation stops but the renderer stays MESH
            // and the cards stay hidden.
            Assert.Equal((false, SettingsRendering.Renderer.MESH, false), (hair.settingsExecutive.updateSimulation, defs.settingsRendering.renderer, cards.activeSelf));
            lods.offscreenBehavior = MHHairLodHelper.OffscreenBehavior.SwitchToCards;
            // ApplyOffscreen takes effect without a frame: the strands are muted and the cards
            // show.
            lods.ApplyOffscreen();
            Assert.Equal((SettingsRendering.Renderer.NONE, true), (defs.settingsRendering.renderer, cards.activeSelf));
        }

        [Fact]
        public void AMutedGroomsTopologyStaysCachedUntilItsGroomIsReplaced()
        {
            var (face, _, hair, _) = Groom();
            var desc = new HairTopologyDesc { type = HairTopologyType.Mesh, strandCount = 4096, strandParticleCount = 32 };
            // The shared mesh is looked up by this descriptor: 4096 strands of 32 particles.
            var mesh = HairTopologyCache.GetSharedMesh(ref desc);
            Lod0(face, false);   // muted: cards show, nothing draws the strands
            Player.RunFrames(15);
            Assert.Equal(SettingsRendering.Renderer.NONE, hair.strandGroupDefaults.settingsRendering.renderer);
            // Fifteen muted frames later, the cache still returns the same mesh instance.
            Assert.Same(mesh, HairTopologyCache.GetSharedMesh(ref desc));

            var other = new GameObject("OtherHair").AddComponent<HairInstance>();
            other.solverData = new[] { new SolverData { constants = { _StrandCount = 10, _StagingStrandVertexCount = 8 } } };
            // Pointing the topology pin at a different groom (10 strands, 8 staging vertices) lets
            // the cache release the old mesh. It then compares equal to null, as a destroyed Unity
            // object does, and a new lookup builds another mesh.
            face.GetComponent<MHHairTopologyPin>().grooms = new[] { other.gameObject };
            Player.RunFrames(15);
            Assert.True(mesh == null);   // released by the cache
            Assert.NotSame(mesh, HairTopologyCache.GetSharedMesh(ref desc));
        }
    }
}
