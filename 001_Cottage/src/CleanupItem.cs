/*
 * Makes each keepsake a prop the player carries in front of the camera and then packs at the
 * crate. Each keepsake's state persists in two bitmasks on GameFlow's Progress, keyed by Index.
 * Start restores that state on load. Take lifts the prop into view. PackFromHand or a silent Pack
 * hides it and sets its cleaned bit. ScatterTo puts it back out at a spot chosen by
 * ScatterSpots.For and sets its scattered bit. The static All registry, kept by OnEnable and
 * OnDisable, lets BoxPile show one box for every packed item.
 */
using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// A thing belonging to the dead woman. Taking it in hand shows its memory
    /// once; it is put away at the crate by the front door.
    /// </summary>
    public sealed class CleanupItem : Interactable
    {
        /// <summary>
        /// Holds only enabled items. BoxPile counts Done items across this list.
        /// </summary>
        public static readonly List<CleanupItem> All = new List<CleanupItem>();

        /// <summary>
        /// Bit position in both masks. An int shift uses only the low five bits of the count, so
        /// Index 32 would share bit 0.
        /// </summary>
        public int Index;
        public string PromptText;
        public string TaskText;
        public string Memory;
        public GameObject Visual;
        public int TaskNight = 1;
        public int ByDayFromNight = 99;  // from this night on it starts packed
        /// <summary>
        /// Given once on the first take, then zeroed.
        /// </summary>
        public int FindMatches;
        public float Grief = 0.02f;

        bool done;
        bool held;
        bool memoryShown;
        Transform visualParent;
        /// <summary>
        /// Recorded in Awake so RestoreVisual can undo the camera parenting and scaling.
        /// </summary>
        Vector3 visualPos, visualScale, homePos;
        Quaternion visualRot;
        Collider col;

        public override float HoldSeconds => 0.6f;
        public bool Done => done;
        public bool Held => held;
        /// <summary>Spilled out of the crate, lying about the house until packed again.</summary>
        public bool Scattered { get; private set; }

        void Awake()
        {
            col = GetComponent<Collider>();
            homePos = transform.position;
            if (Visual != null)
            {
                visualParent = Visual.transform.parent;
                visualPos = Visual.transform.localPosition;
                visualRot = Visual.transform.localRotation;
                visualScale = Visual.transform.localScale;
            }
        }

        void OnEnable()
        {
            if (!All.Contains(this)) All.Add(this);
        }

        void OnDisable()
        {
            All.Remove(this);
        }

        void Start()
        {
            var flow = GameFlow.Instance;
            var prog = flow != null ? flow.Progress : null;
            int tonight = flow != null ? flow.NightNumber : 1;
            if (prog == null) return;
            // The scattered bit wins over the cleaned bit. Without GameFlow or Progress nothing is
            // restored.
            if ((prog.ScatteredMask & (1 << Index)) != 0)
            {
                ScatterTo(ScatterSpots.For(Index, prog.Seed));
                return;
            }
            // Packed silently, so no sound or journal entry is made on load.
            if ((prog.CleanedMask & (1 << Index)) != 0 || tonight >= ByDayFromNight)
                Pack(true);
        }

        public override string Prompt
        {
            get
            {
                if (done || held || Night == null || Night.State == null) return null;
                // Only one thing can be held at a time, and carried wood blocks taking too.
                if (HeldThing.Current != null) return Loc.T("Your hands are full – first carry what you hold to the crate by the front door");
                if (WoodStoreInteractable.Carrying > 0) return Loc.T("Your arms are full of wood – drop it by the stove first");
                return Loc.T(PromptText);
            }
        }

        public override void Use()
        {
            // Repeats the Prompt guards so that a Use call cannot bypass them.
            if (done || held || HeldThing.Current != null || WoodStoreInteractable.Carrying > 0) return;
            Take();
        }

        void Take()
        {
            held = true;
            HeldThing.Current = this;
            // The collider is off while held so the item cannot be targeted again.
            if (col != null) col.enabled = false;
            Sfx.PlayAt("cloth1", transform.position, 0.5f, 0.85f, 8f);
            PlayerHands.Reach(1f); // your own hands go out for it
            var cam = Camera.main;
            if (Visual != null && cam != null)
            {
                Visual.SetActive(true);
                // Keeps its world pose when reparented, so the scale and offset below start from
                // where it lay.
                Visual.transform.SetParent(cam.transform, true);
                // Large props are shrunk so they fit in view; small ones keep their size.
                var b = WorldBounds(Visual);
                // A bounds diagonal of 0.8 gives fill 0.4. A diagonal of 0.2 gives min(1, 1.6) =
                // 1, so the prop keeps its size.
                float fill = b.size.magnitude > 0.001f ? Mathf.Min(1f, 0.32f / b.size.magnitude) : 1f;
                Visual.transform.localScale *= fill;
                // Bounds are measured again after scaling, then the prop is shifted so their
                // centre sits right of, below and in front of the camera.
                b = WorldBounds(Visual);
                Vector3 want = cam.transform.TransformPoint(new Vector3(0.22f, -0.32f, 0.55f));
                Visual.transform.position += want - b.center;
                // No shadows while in hand.
                foreach (var r in Visual.GetComponentsInChildren<Renderer>())
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // First take only: the memory subtitle, the notebook page, any matches and the grief
            // shock. Later takes only get the short crate line.
            if (!memoryShown)
            {
                memoryShown = true;
                Subtitles.Show(Memory, 7f);
                Notebook.AddLetter(Loc.T(Memory)); // what you read while carrying it becomes a page
                var st = Night.State;
                if (FindMatches > 0) { st.Supplies.Matches += FindMatches; FindMatches = 0; }
                if (Grief > 0f) st.Sanity.Shock(Grief, SanityCause.Past);
            }
            else Subtitles.Show(Loc.T("Back into the crate with it."), 3f);
            GameJournal.Note("Vzal do ruky: " + name);
        }

        /// <summary>Setting down by the crate.</summary>
        public void PackFromHand()
        {
            if (!held) return;
            held = false;
            HeldThing.Current = null;
            Pack(false);
        }

        /// <summary>
        /// Sets the cleaned bit and clears the scattered bit, so an item is never marked both by
        /// this path.
        /// </summary>
        void Pack(bool silent)
        {
            done = true;
            Scattered = false;
            // The prop is brought back from the camera before it is hidden.
            if (Visual != null) { RestoreVisual(); Visual.SetActive(false); }
            if (col != null) col.enabled = false;
            var flow = GameFlow.Instance;
            if (flow != null && flow.Progress != null)
            {
                flow.Progress.CleanedMask |= 1 << Index;
                flow.Progress.ScatteredMask &= ~(1 << Index);
            }
            // Called after done is set, so this item is counted among the packed ones.
            BoxPile.Refresh();
            if (!silent)
            {
                Sfx.PlayAt("cloth1", transform.position, 0.4f, 0.7f, 8f);
                GameJournal.Note("Uklidil babiččiny věci: " + name);
            }
        }

        /// <summary>
        /// The thing is spilled out again: the prop is put at the given spot and
        /// stays until somebody packs it again. <paramref name="spot"/> null
        /// restores its own place.
        /// </summary>
        public void ScatterTo(Transform spot)
        {
            // Everything below is the inverse of Pack. Marking the memory as shown stops a spilled
            // item from replaying it.
            if (held) return; // in a hand it stays there
            done = false;
            Scattered = true;
            memoryShown = true; // found once, always found
            RestoreVisual();
            if (Visual != null) Visual.SetActive(true);
            if (spot != null && Visual != null)
            {
                var b = WorldBounds(Visual);
                Vector3 c = b.center;
                // Moves the prop so the bottom-centre of its bounds lands on the spot. It is then
                // turned by the spot's yaw about world up.
                Visual.transform.position += spot.position - new Vector3(c.x, b.min.y, c.z);
                Visual.transform.rotation = Quaternion.AngleAxis(spot.eulerAngles.y, Vector3.up) * Visual.transform.rotation;
                // The interactable's own transform follows the prop so it can be targeted where it
                // lies.
                transform.position = WorldBounds(Visual).center; // marker back on the box itself
            }
            if (col != null) col.enabled = true; // gettable where it lies
            var flow = GameFlow.Instance;
            if (flow != null && flow.Progress != null)
            {
                flow.Progress.CleanedMask &= ~(1 << Index);
                flow.Progress.ScatteredMask |= 1 << Index;
            }
            BoxPile.Refresh();
        }

        void RestoreVisual()
        {
            // A visual with no parent in the scene goes back to the scene root.
            if (Visual == null) return;
            Visual.transform.SetParent(visualParent, false);
            Visual.transform.localPosition = visualPos;
            Visual.transform.localRotation = visualRot;
            // Shadows and the marker position are reset too, so a later scatter or take starts
            // from the home pose.
            Visual.transform.localScale = visualScale;
            foreach (var r in Visual.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            transform.position = homePos;
        }

        static Bounds WorldBounds(GameObject go)
        {
            // Inactive renderers count too. Starting from the first renderer's bounds keeps the
            // object's origin out of the box. With no renderers, a zero-size box at the pivot is
            // returned.
            var rs = go.GetComponentsInChildren<Renderer>(true);
            if (rs.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            var b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            return b;
        }

        void OnDestroy()
        {
            // Frees the hand if the item is destroyed while held.
            if (HeldThing.Current == this) HeldThing.Current = null;
        }
    }

    /// <summary>The stack of packed boxes shows one box for every thing put away.</summary>
    public static class BoxPile
    {
        /// <summary>
        /// If 3 items are done and the pile has 5 children, children 0–2 are shown and 3–4 hidden.
        /// Without an object named "BoxPile" nothing changes.
        /// </summary>
        public static void Refresh()
        {
            int packed = 0;
            foreach (var item in CleanupItem.All)
                if (item.Done) packed++;
            var pile = GameObject.Find("BoxPile");
            if (pile == null) return;
            for (int i = 0; i < pile.transform.childCount; i++)
                pile.transform.GetChild(i).gameObject.SetActive(i < packed);
        }
    }

    /// <summary>Places named "ScatterSpot" where spilled things end up, in a stable order.</summary>
    public static class ScatterSpots
    {
        static readonly List<Transform> spots = new List<Transform>();

        public static IReadOnlyList<Transform> All
        {
            get
            {
                // Destroyed spots are dropped, and the scene is searched again, inactive objects
                // included, only when none remain.
                spots.RemoveAll(t => t == null);
                if (spots.Count == 0)
                {
                    foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                        if (t.name == "ScatterSpot") spots.Add(t);
                }
                // The sort key is the parent name plus the sibling index as a string, compared
                // ordinally. Spots with no parent sort first, and "Shelf10" sorts before "Shelf2".
                spots.Sort((a, b) => string.CompareOrdinal(
                    a.parent != null ? a.parent.name + a.GetSiblingIndex() : "",
                    b.parent != null ? b.parent.name + b.GetSiblingIndex() : ""));
                return spots;
            }
        }

        public static Transform For(int index, int seed)
        {
            var all = All;
            if (all.Count == 0) return null;
            // The uint cast keeps the result non-negative even when seed * 31 overflows or is
            // negative. For example, seed 3 with 8 spots gives 110 % 8 = 6.
            int start = (int)((uint)(seed * 31 + 17) % (uint)all.Count);
            // Continuing the example, index 2 maps to (6 + 10) % 8 = 0. When the spot count is a
            // multiple of 5, different indices can land on the same spot.
            return all[(start + index * 5) % all.Count];
        }
    }
}
