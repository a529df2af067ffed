using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    /// <summary>At night, draws an outline around usable things near the player. The focused
    /// thing always gets one. Other near things get one only if NearShare is above zero and
    /// nothing blocks the view to them.</summary>
    public sealed class InteractHighlight : MonoBehaviour
    {
        /// <summary>
        /// Distance from the eye to the nearest collider surface; the refresh interval below is in
        /// seconds.
        /// </summary>
        public float Range = 3.2f;
        public float Refresh = 1.5f;
        /// <summary>Outline colour; its alpha is set every frame from the strength.</summary>
        public Color Colour = new Color(1f, 0.82f, 0.12f);
        /// <summary>Renderers whose largest bounds edge exceeds this get no outline.</summary>
        public float MaxSize = 2.6f;
        /// <summary>Outline strength for nights 1 to 3.</summary>
        public static readonly float[] ByNight = { 1f, 0.6f, 0.3f };
        /// <summary>Current outline strength: 0 outside of the night, otherwise the
        /// ByNight value of the current night.</summary>
        public static float Strength
        {
            get
            {
                var n = NightRunner.Instance;
                var g = GameFlow.Instance;
                // No night, no runner state or no GameFlow gives strength 0, which makes
                // LateUpdate hide every outline.
                if (n == null || n.State == null || g == null || g.State != FlowState.Night) return 0f;
                int night = n.State.Config.Night;
                // Nights are 1-based: night 2 gives ByNight[1] = 0.6, while night 0 or any night
                // past 3 gives 0.
                return night >= 1 && night <= ByNight.Length ? ByNight[night - 1] : 0f;
            }
        }
        /// <summary>Share of the strength for near things that are not focused;
        /// 0 outlines only the focused thing.</summary>
        public float NearShare;
        /// Name parts of renderers that never get an outline (floors, walls and similar surfaces).
        static readonly string[] Skip = { "Floor", "Wall", "Ceiling", "Lining", "Rug", "Decal", "Glow",
            "Shavings", "Frost", "Stain", "Snow", "Roof" };
        const string OutlineName = "Outline";

        Interactable[] all = new Interactable[0];
        Renderer[] sceneRenderers = new Renderer[0];
        // Outline renderers per interactable, built once and kept hidden until needed.
        readonly Dictionary<Interactable, List<Renderer>> outlines = new Dictionary<Interactable, List<Renderer>>();
        // Interactables that are currently outlined.
        readonly HashSet<Interactable> lit = new HashSet<Interactable>();
        readonly List<Interactable> toHide = new List<Interactable>();
        Camera cam;
        Material outlineMat;
        float nextRefresh;
        MaterialPropertyBlock block;
        static readonly int ColorId = Shader.PropertyToID("_Color");
        /// <summary>Number of things outlined in this frame (for tests and the HUD).</summary>
        public static int Shown { get; private set; }

        void Awake()
        {
            cam = GetComponent<Camera>();
            var shader = Resources.Load<Shader>("Shaders/CottageOutline");
            // Without this shader outlineMat stays null, and LateUpdate then never outlines
            // anything.
            if (shader != null) outlineMat = new Material(shader) { name = "CottageOutline" };
            block = new MaterialPropertyBlock();
        }

        void LateUpdate()
        {
            Shown = 0;
            float strong = Strength;
            if (strong <= 0f || cam == null || outlineMat == null
                || FirstPersonController.InputBlocked
                || (Notebook.Instance != null && Notebook.Instance.IsOpen)) { HideAll(); return; }
            // Refresh the lists of scene objects now and then.
            if (Time.time > nextRefresh)
            {
                // Interactables and renderers added later are picked up within Refresh seconds,
                // 1.5 by default.
                nextRefresh = Time.time + Refresh;
                all = FindObjectsByType<Interactable>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                sceneRenderers = FindObjectsByType<Renderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            }
            Vector3 eye = cam.transform.position;
            var focus = PlayerInteractor.Focus;
            // Everything lit so far is hidden at the end unless it is lit again in this frame.
            toHide.Clear();
            foreach (var it in lit) toHide.Add(it);
            foreach (var it in all)
            {
                if (it == null || !it.isActiveAndEnabled) continue;
                var col = it.GetComponentInChildren<Collider>();
                if (col == null || !col.enabled) continue;
                // Measured to the nearest collider surface rather than the pivot, so large objects
                // count as near sooner; an eye inside the collider gives 0.
                float d = Vector3.Distance(eye, col.ClosestPoint(eye));
                if (d > Range || it.Prompt == null) continue;
                bool isFocus = it == focus;
                // Things other than the focused one need a free line of sight.
                if (!isFocus && (NearShare <= 0f || Blocked(eye, col.bounds.center, it))) continue;
                var rends = OutlinesOf(it);
                if (rends.Count == 0) continue;
                // Example: strong 0.6, NearShare 0.5, d 1.6 with Range 3.2 gives 0.6 * 0.5 * (1.3
                // - 0.5) = 0.24. Anything within 0.3 * Range gets the full share.
                float strength = strong * (isFocus ? 1f : NearShare * Mathf.Clamp01(1.3f - d / Range));
                block.SetColor(ColorId, new Color(Colour.r, Colour.g, Colour.b, Mathf.Clamp01(strength)));
                for (int i = 0; i < rends.Count; i++)
                {
                    var r = rends[i];
                    if (r == null) continue;
                    r.SetPropertyBlock(block);
                    if (!r.enabled) r.enabled = true;
                }
                lit.Add(it);
                toHide.Remove(it);
                Shown++;
            }
            foreach (var it in toHide)
            {
                Show(it, false);
                lit.Remove(it);
            }
        }

        void OnDisable() { HideAll(); }

        void HideAll()
        {
            if (lit.Count == 0) return;
            foreach (var it in lit) Show(it, false);
            lit.Clear();
        }

        void Show(Interactable it, bool on)
        {
            if (it == null || !outlines.TryGetValue(it, out var rends)) return;
            for (int i = 0; i < rends.Count; i++)
                if (rends[i] != null) rends[i].enabled = on;
        }

        /// <summary>True if something other than the interactable itself lies between
        /// the eye and the target.</summary>
        static bool Blocked(Vector3 eye, Vector3 target, Interactable it)
        {
            Vector3 delta = target - eye;
            float d = delta.magnitude;
            // Targets closer than 0.3 m count as visible without casting a ray.
            if (d < 0.3f) return false;
            // All layers except "Ignore Raycast", triggers ignored.
            if (!Physics.Raycast(eye, delta / d, out var hit, d - 0.2f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                return false;
            // A hit on the interactable itself or on one of its children does not block.
            return hit.collider.GetComponentInParent<Interactable>() != it
                && !hit.collider.transform.IsChildOf(it.transform);
        }

        /// <summary>Outline renderers of an interactable: copies of its own renderers and of
        /// scene renderers whose centre lies inside one of its colliders and that belong to no
        /// other interactable. Built once and cached.</summary>
        List<Renderer> OutlinesOf(Interactable it)
        {
            if (outlines.TryGetValue(it, out var rends)) return rends;
            rends = new List<Renderer>();
            // The list is cached before it is filled, so an interactable without usable renderers
            // keeps an empty list and is never rebuilt.
            outlines[it] = rends;
            var picked = new HashSet<Renderer>();
            // 1) The interactable's own renderers.
            foreach (var r in it.GetComponentsInChildren<Renderer>())
                if (Usable(r)) picked.Add(r);
            // 2) Scene renderers inside one of its colliders.
            foreach (var col in it.GetComponentsInChildren<Collider>())
            {
                var b = col.bounds;
                // Expand adds 0.1 to the size, 0.05 m per side, so renderers centred right on the
                // collider surface still count.
                b.Expand(0.1f);
                foreach (var r in sceneRenderers)
                {
                    if (r == null || picked.Contains(r) || !Usable(r)) continue;
                    if (!b.Contains(r.bounds.center)) continue;
                    var owner = r.GetComponentInParent<Interactable>();
                    // A renderer that belongs to another interactable stays with that one only.
                    if (owner != null && owner != it) continue;
                    picked.Add(r);
                }
            }
            foreach (var r in picked)
            {
                var line = MakeOutline(r);
                // Outlines start hidden; LateUpdate enables them only while their interactable is
                // lit.
                if (line != null) { line.enabled = false; rends.Add(line); }
            }
            return rends;
        }

        /// <summary>Whether a renderer may get an outline: an enabled opaque mesh that is not an
        /// outline itself, not too large and without a skipped name part.</summary>
        bool Usable(Renderer r)
        {
            if (r == null || !r.enabled || r is ParticleSystemRenderer || r is LineRenderer
                || r is TrailRenderer) return false;
            // Outline copies are children of their source, so GetComponentsInChildren would
            // otherwise find them.
            if (r.name == OutlineName) return false;
            // Transparent materials get no outline.
            var mat0 = r.sharedMaterial;
            // 2450 is Unity's AlphaTest queue, so cutout materials are excluded as well.
            if (mat0 == null || mat0.renderQueue >= 2450) return false;
            var sz = r.bounds.size;
            // This uses world-space bounds, so a scaled object can exceed MaxSize even with a
            // small mesh.
            if (Mathf.Max(sz.x, Mathf.Max(sz.y, sz.z)) > MaxSize) return false;
            foreach (var s in Skip)
                if (r.name.Contains(s)) return false;
            return true;
        }

        /// <summary>Child copy of the renderer: the same mesh (and bones), the outline
        /// material on every submesh, no shadows and no probes.</summary>
        Renderer MakeOutline(Renderer src)
        {
            var go = new GameObject(OutlineName);
            // Same layer, so camera culling masks treat the copy like its source.
            go.layer = src.gameObject.layer;
            // With an identity local transform the copy sits exactly on its source and moves with
            // it.
            go.transform.SetParent(src.transform, false);
            Renderer rend = null;
            int subs = 1;
            if (src is SkinnedMeshRenderer smr && smr.sharedMesh != null)
            {
                var s = go.AddComponent<SkinnedMeshRenderer>();
                s.sharedMesh = smr.sharedMesh;
                // Shared bones make the copy deform together with its source.
                s.bones = smr.bones; s.rootBone = smr.rootBone;
                s.localBounds = smr.localBounds;
                subs = smr.sharedMesh.subMeshCount;
                rend = s;
            }
            else
            {
                var mf = src.GetComponent<MeshFilter>();
                // A renderer without a MeshFilter mesh gets no outline, and the empty GameObject
                // is removed.
                if (mf == null || mf.sharedMesh == null) { Destroy(go); return null; }
                go.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                subs = mf.sharedMesh.subMeshCount;
                rend = go.AddComponent<MeshRenderer>();
            }
            // One outline material per submesh so that every part of the mesh is drawn, with at
            // least one slot.
            var mats = new Material[Mathf.Max(1, subs)];
            for (int i = 0; i < mats.Length; i++) mats[i] = outlineMat;
            rend.sharedMaterials = mats;
            // The copy casts and receives no shadows and uses no light or reflection probes.
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            rend.receiveShadows = false; rend.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            rend.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            return rend;
        }
    }
}
