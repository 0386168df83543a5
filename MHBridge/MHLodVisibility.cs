using UnityEngine;
namespace MHBridge
{
// LOD-visibility helpers shared by owners of per-LOD visibility renderers.
//  - MinVisibleLod: no non-null renderer ⇒ 0 (draw whatever is active); ≥1 non-null and
//    all invisible ⇒ -1 (every LOD hidden ⇒ drive nothing); else the first visible index.
//    Null entries are skipped.
//  - Pruned: null entries removed; the input array is returned when none is null.
public static class MHLodVisibility
{
    public static int MinVisibleLod(SkinnedMeshRenderer[] renderers)
    {
        if (renderers == null) return 0;
        bool nonempty = false;
        for (int i = 0; i < renderers.Length; i++)
        {
            var smr = renderers[i];
            // Unity's overloaded == also treats destroyed renderers as null, so they are skipped
            // too.
            if (smr == null) continue;
            nonempty = true;
            // The returned index counts skipped null slots, so {null, visible} yields 1, not 0.
            if (smr.isVisible) return i;
        }
        return nonempty ? -1 : 0;
    }
    public static SkinnedMeshRenderer[] Pruned(SkinnedMeshRenderer[] renderers)
    {
        if (renderers == null) return null;
        int keep = 0;
        for (int i = 0; i < renderers.Length; i++) if (renderers[i] != null) keep++;
        // Callers may get the input array back rather than a copy, so writes to it reach the
        // caller's array.
        if (keep == renderers.Length) return renderers;   // common case: zero extra alloc
        var pruned = new SkinnedMeshRenderer[keep];
        int j = 0;
        for (int i = 0; i < renderers.Length; i++) if (renderers[i] != null) pruned[j++] = renderers[i];
        return pruned;
    }
}
}
