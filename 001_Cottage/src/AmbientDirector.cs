using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// The house keeps its own counsel while the player is watching it.
    ///
    /// Everything here is a nothing-sound – a timber giving up its heat, a beam settling,
    /// something small pattering behind a wall. On their own they could mean anything; the
    /// tension figure, worked out every frame, decides how far up the list of sounds the house
    /// is allowed to reach.
    ///
    /// A sound is placed a doorway away, somewhere other than the room the player stands in,
    /// weighted towards the rooms near them. Sounds come in waves; after a wave the house goes
    /// quiet for a while and the next wave may open on its strongest sound.
    public sealed class AmbientDirector : MonoBehaviour
    {
        public static AmbientDirector Instance { get; private set; }

        /// 0 settled, 1 the house has been showing its teeth all night.
        public float Tension { get; private set; }

        public int   Played    { get; private set; }
        public string LastEvent { get; private set; }

        [Header("Pace – real seconds between sounds")]
        public float FirstAfter        = 35f;
        public Vector2 GapCalm         = new Vector2(55f, 85f);
        public Vector2 GapTense        = new Vector2(16f, 28f);
        // Per-night stretch of the gap: the first night is sparser than the middle ones.
        public float[] NightGapScale   = { 1.4f, 1f, 1f, 0.95f, 0.9f, 0.85f, 1.5f };
        /// Nothing at all for this long before the clock reaches a scheduled visit, so the sound
        /// and the knock do not fight for the same silence.
        public float HushBeforeVisit   = 25f;
        /// <summary>
        /// The silence after a gust burst or knock, a phantom light or shadow, or a resolved visit.
        /// </summary>
        public float ReliefAfterScare  = 35f;
        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public Vector2Int EventsPerWave = new Vector2Int(4, 6);
        /// <summary>
        /// The multiple of a normal gap that the house stays quiet after a wave.
        /// </summary>
        public float HushScale         = 1.8f;

        [Header("Mix")]
        [Range(0f, 2f)] public float Volume = 1f;
        public Transform House;
        public bool LogToConsole;

        private struct Room
        {
            public string Name;
            public int Floor;                             // 0 = ground floor, 1 = patro, 2 = půda
            public Vector2 Min, Max;
            public Room(string name, int floor, float x0, float z0, float x1, float z1)
            { Name = name; Floor = floor; Min = new Vector2(x0, z0); Max = new Vector2(x1, z1); }
            public Vector2 Center => (Min + Max) * 0.5f;
            /// <summary>
            /// The inset is taken from each side. Every room here is wider than twice 0.6, the
            /// largest inset used.
            /// </summary>
            public Vector2 RandomPoint(float inset = 0.4f)
                => new Vector2(UnityEngine.Random.Range(Min.x + inset, Max.x - inset),
                               UnityEngine.Random.Range(Min.y + inset, Max.y - inset));
        }

        /// The house's footprint in its own space, as rectangles on the XZ plane.
        private static readonly Room[] Rooms =
        {
            new Room("Dílna",  0, 0.6f,  0.6f,  5.95f, 3.75f),
            new Room("Komora", 0, 0.6f,  5.85f, 5.95f, 9f),
            new Room("Síň",    0, 6.15f, 0.6f,  8.3f,  9f),
            new Room("Kuchyň", 0, 8.5f,  0.6f,  11.35f, 3.85f),
            new Room("Ložnice",0, 11.55f, 0.6f, 14.4f,  3.85f),
            new Room("Obývák", 0, 8.5f,  4.05f, 14.4f,  9f),
            new Room("patro – schodiště a letní kout", 1, 0.6f, 1.4f, 5.95f, 8.2f),
            new Room("patro – prostřední místnost",    1, 6.15f, 1.4f, 11.35f, 8.2f),
            new Room("patro – zimní pokoj",            1, 11.55f, 1.4f, 14.4f, 8.2f),
            new Room("půda",   2, 1f,  3.3f,  14f,   6.3f),
        };

        // Where the sound sits, per floor, in house space.
        private static readonly float[] FloorY   = { 0.05f, 2.84f, 5.36f };
        /// <summary>
        /// Both arrays are indexed by Room.Floor, 0 to 2.
        /// </summary>
        private static readonly float[] CeilingY = { 2.5f,  5.1f,  7.5f  };

        private const float StairBottomX = 5.8f;
        private const float StairTopX    = 2.4f;
        private const float StairZ       = 4.8f;
        private const float StairRise    = 2.7f;

        /// <summary>
        /// Each Spot is placed its own way in TryPlace. Only Forest and Eaves remain possible while
        /// the player is outside.
        /// </summary>
        private enum Spot { RoomFloor, RoomCeiling, Upstairs, Stairs, Eaves, Attic, Stove, Forest, Cellar }

        private sealed class Ev
        {
            public string Id;
            public int Tier;            // 0 nothing-sound, 1 something is up, 2 threat
            public int MinNight = 1;
            public Spot Spot;
            public float Weight = 1f;
            public float Cooldown = 60f;
            public string Caption;
            public string[] OnlyRooms; // where it may land, by Room.Name
            public string[] NotRooms;
            public string NeedsClip;    // skip it until the sound exists in the build
            public bool AnyRoom;        // may land in the room the player is standing in
            public float Shock, Spike;  // sanity for what it costs to hear
            public Func<Vector3, IEnumerator> Play;
            /// <summary>
            /// The Time.time of the last play, compared against Cooldown in Choose.
            /// </summary>
            public float LastAt = -999f;
        }

        private readonly List<Ev> events = new List<Ev>();
        private NightRunner runner;
        private NightState  hooked;
        private float reliefUntil;
        /// <summary>
        /// Negative means the night's first sound is not yet scheduled.
        /// </summary>
        private float nextAt = -1f;
        private int waveLeft;
        private bool peakNext;
        private string lastRoom;
        private int lastBursts, lastKnocks, lastPhantoms, lastShadows;
        private Transform cellar;
        private readonly Dictionary<string, bool> clipExists = new Dictionary<string, bool>();

        /// <summary>
        /// Instance is whichever director woke last.
        /// </summary>
        private void Awake() { Instance = this; BuildCatalogue(); }
        /// <summary>
        /// The slot is cleared only while it still points at this director.
        /// </summary>
        private void OnDestroy() { if (Instance == this) Instance = null; }

        private void Start()
        {
            // These two know where the house is; without a house nothing is placed.
            if (House == null && PhantomLight.Instance != null) House = PhantomLight.Instance.House;
            if (House == null && FumigationPan.Instance  != null) House = FumigationPan.Instance.House;
            // The cellar is the hatch if there is one, otherwise the first locked door.
            if (CellarHatch.Instance != null) cellar = CellarHatch.Instance.transform;
            else
            {
                // Inactive doors are not considered.
                var doors = UnityEngine.Object.FindObjectsByType<LockedDoor>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                if (doors.Length > 0) cellar = doors[0].transform;
            }
            // Integer Range excludes its upper bound; the +1 makes the wave length inclusive, 4 to
            // 6 sounds at the defaults.
            waveLeft = UnityEngine.Random.Range(EventsPerWave.x, EventsPerWave.y + 1);
        }

        #region catalogue

        private void BuildCatalogue()
        {
            // --- tier 0: the warm house, moving in its sleep ----------------------------

            events.Add(new Ev { Id = "stove_tick", Tier = 0, Spot = Spot.Stove, AnyRoom = true, Weight = 0.8f, Cooldown = 70f,
                Caption = "The stove's iron ticks",
                Play = p => Ticks(p) });
            events.Add(new Ev { Id = "beam_settle", Tier = 0, Spot = Spot.RoomCeiling, Weight = 1.2f, Cooldown = 40f,
                Caption = "A beam settles somewhere in the house",
                Play = p => One(Pick("beam_crack", Creak()), p, v: 0.32f, pitch: UnityEngine.Random.Range(0.5f, 0.65f), maxDist: 14f) });
            events.Add(new Ev { Id = "tree_frost", Tier = 0, Spot = Spot.Forest, Weight = 0.7f, Cooldown = 90f,
                Caption = "A tree cracks in the frost, out in the forest",
                Play = p => One("frost_crackle", p, v: 0.7f, pitch: UnityEngine.Random.Range(0.42f, 0.58f), maxDist: 160f, muffleHz: 1600f) });
            events.Add(new Ev { Id = "snow_slide", Tier = 0, Spot = Spot.Eaves, Weight = 0.6f, Cooldown = 150f,
                Caption = "Snow slides off the roof and thumps down",
                Play = p => SnowSlide(p) });
            events.Add(new Ev { Id = "mouse", Tier = 0, Spot = Spot.RoomFloor, Weight = 0.8f, Cooldown = 110f,
                OnlyRooms = new[] { "Komora", "Dílna", "půda" },
                Caption = "Something small scurries behind the wall",
                Play = p => Mouse(p) });
            // These two only fire once their clip exists in the build.
            events.Add(new Ev { Id = "drip", Tier = 0, Spot = Spot.RoomFloor, Weight = 0.5f, Cooldown = 120f,
                NeedsClip = "drip", OnlyRooms = new[] { "Kuchyň" },
                Caption = "Water drips in the kitchen",
                Play = p => Drips(p) });
            events.Add(new Ev { Id = "owl", Tier = 0, Spot = Spot.Forest, Weight = 0.4f, Cooldown = 200f, NeedsClip = "owl_far",
                Caption = "An owl, far off",
                Play = p => One("owl_far", p, v: 0.5f, pitch: UnityEngine.Random.Range(0.95f, 1.03f), maxDist: 220f, muffleHz: 2500f) });

            // --- tier 1: something is up in the house ------------------------------------

            events.Add(new Ev { Id = "stair_tread", Tier = 1, MinNight = 2, Spot = Spot.Stairs, Weight = 1f, Cooldown = 90f,
                Caption = "A stair creaks",
                Play = p => One(Creak(), p, v: 0.42f, pitch: UnityEngine.Random.Range(0.85f, 1f)) });
            events.Add(new Ev { Id = "floor_above", Tier = 1, MinNight = 2, Spot = Spot.Upstairs, Weight = 1f, Cooldown = 80f,
                Caption = "The floor creaks upstairs",
                Play = p => One(Creak(), p, v: 0.3f, pitch: UnityEngine.Random.Range(0.75f, 0.9f), maxDist: 12f, muffleHz: 2400f) });
            events.Add(new Ev { Id = "roof_groan", Tier = 1, Spot = Spot.Attic, Weight = 0.8f, Cooldown = 100f,
                Caption = "The roof timbers groan in the wind",
                Play = p => RoofGroan(p) });
            events.Add(new Ev { Id = "cellar_latch", Tier = 1, MinNight = 4, Spot = Spot.Cellar, Weight = 0.6f, Cooldown = 260f,
                Caption = "The cellar latch rattles",
                Play = p => Latch(p), Shock = 0.01f });

            // --- tier 2: the scare itself -------------------------------------------------

            events.Add(new Ev { Id = "steps_above", Tier = 2, MinNight = 3, Spot = Spot.Upstairs, Weight = 1f, Cooldown = 240f,
                Caption = "Footsteps upstairs",
                Play = p => StepsAbove(p), Shock = 0.02f, Spike = 0.35f });

            events.Add(new Ev { Id = "small_fall", Tier = 2, MinNight = 3, Spot = Spot.RoomFloor, Weight = 0.7f, Cooldown = 200f,
                NotRooms = new[] { "Kuchyň" },   // the kitchen is Tier 0's patch; a fall there is still nothing
                Caption = "Something small falls over in another room",
                Play = p => SmallFall(p), Shock = 0.015f, Spike = 0.25f });
            events.Add(new Ev { Id = "hall_step", Tier = 2, MinNight = 4, Spot = Spot.RoomFloor, Weight = 0.6f, Cooldown = 300f,
                OnlyRooms = new[] { "Síň" }, Caption = "A single step in the hall",
                Play = p => One(Sfx.Variant("step_wood_", 5), p, v: 0.3f, pitch: UnityEngine.Random.Range(0.86f, 0.94f), maxDist: 12f),
                Shock = 0.02f, Spike = 0.3f });

            events.Add(new Ev { Id = "fox", Tier = 2, MinNight = 3, Spot = Spot.Forest, Weight = 0.4f, Cooldown = 400f,
                NeedsClip = "fox_scream", Caption = "A scream from the forest – an animal?",
                Play = p => One("fox_scream", p, v: 0.6f, pitch: UnityEngine.Random.Range(0.95f, 1.02f), maxDist: 220f, muffleHz: 2200f),
                Spike = 0.3f });
        }

        #endregion

        #region brain

        private void Update()
        {
            // Could be placed first on frame one, before the runner registered. Keep asking.
            if (runner == null) runner = NightRunner.Instance;
            var r = runner;
            if (r == null || !r.Running || r.State == null || r.State.Over || House == null)
                return;

            var s = r.State;
            // A new NightState object starts a new night here, not a change inside the current
            // one.
            if (!ReferenceEquals(hooked, s))
                HookNight(s);

            float now = Time.time;
            WatchScares(now);
            Tension = ComputeTension(s);

            // nextAt is -1 after each HookNight, so every night waits FirstAfter before its first
            // sound.
            if (nextAt < 0f) nextAt = now + FirstAfter;
            if (now < nextAt) return;

            // Never sit on top of something that is already the scare: a visit, a call,
            // sleep, or a visit about to arrive.
            if (s.Current != null || s.ActiveCall != null || BedInteractable.Asleep || VisitSoon(s))
            { nextAt = now + UnityEngine.Random.Range(4f, 8f); return; }

            bool relief = now < reliefUntil;
            Ev e = Choose(s, relief, out Vector3 pos, out string room);

            // The gap is booked even when nothing was chosen, so a silent pick waits a full gap
            // rather than retrying next frame.
            nextAt = now + Gap(s, relief);
            if (e == null) return;

            e.LastAt = now;
            lastRoom = room;
            Played++;
            LastEvent = e.Id;
            StartCoroutine(e.Play(pos));

            if (!string.IsNullOrEmpty(e.Caption)) Subtitles.Sound(e.Caption, 3f);
            // Sanity and body effects come only from events with nonzero values.
            if (e.Shock > 0f) s.Sanity.Shock(e.Shock, SanityCause.HouseNoise);
            if (e.Spike > 0f) BodyEffects.Spike(e.Spike);
            // Only tier 1 and above go into the journal.
            if (e.Tier >= 1) GameJournal.Note($"Dům: {e.Id} ({room ?? e.Spot.ToString()}).");
            if (LogToConsole) Debug.Log($"[Ambient] {e.Id} tier {e.Tier} in {room ?? e.Spot.ToString()} · tension {Tension:0.00}");

            // peakNext is tested before the wave check below can set it. So the first sound of the
            // next wave clears it, and that sound opens a short relief of 0.6 × ReliefAfterScare,
            // 21 s at the defaults.
            if (peakNext)
            {
                peakNext = false;
                // A little quieter for a while after the peak has played.
                reliefUntil = now + ReliefAfterScare * 0.6f;
            }

            // Only sounds that actually played count down the wave; a silent pick returns early
            // and leaves waveLeft as it was.
            if (--waveLeft <= 0)
            {
                waveLeft = UnityEngine.Random.Range(EventsPerWave.x, EventsPerWave.y + 1);
                // This overrides the gap booked above. The hush after a wave ignores relief and is
                // HushScale times a normal gap, e.g. 1.8 × 40 s = 72 s.
                nextAt = now + Gap(s, false) * HushScale;
                peakNext = true;          // the next wave may open on its strongest sound
            }
        }

        /// A new night's director is a new director: the wave position, the cooldown stamps
        /// and the scare counters are not carried over from the previous night.
        private void HookNight(NightState s)
        {
            hooked = s;
            // Each hooked night adds its own handler. A resolved visit opens a full relief window.
            s.VisitResolved += _ => reliefUntil = Time.time + ReliefAfterScare;
            nextAt = -1f; peakNext = false; lastRoom = null;
            // -999 is far enough back that every cooldown, the longest being 400 s, has already
            // run out.
            foreach (var e in events) e.LastAt = -999f;
            // The scare counters are taken as they stand, so scares from before this night do not
            // open a relief window at once.
            var g = GustManager.Instance; lastBursts = g != null ? g.Bursts : 0; lastKnocks = g != null ? g.Knocks : 0;
            var pl = PhantomLight.Instance; lastPhantoms = pl != null ? pl.Shown : 0; lastShadows = pl != null ? pl.ShadowsShown : 0;
        }

        private void WatchScares(float now)
        {
            var g = GustManager.Instance;
            // Any change in the counts opens relief, not only a rise.
            if (g != null && (g.Bursts != lastBursts || g.Knocks != lastKnocks))
            { lastBursts = g.Bursts; lastKnocks = g.Knocks; reliefUntil = now + ReliefAfterScare; }

            var p = PhantomLight.Instance;
            if (p != null && (p.Shown != lastPhantoms || p.ShadowsShown != lastShadows))
            { lastPhantoms = p.Shown; lastShadows = p.ShadowsShown; reliefUntil = now + ReliefAfterScare; }
        }

        private bool VisitSoon(NightState s)
        {
            // Only hours still ahead count. A visit hushes HushBeforeVisit seconds before it; a
            // forest call hushes half that, 12.5 s at the default.
            foreach (var v in s.Config.Visits)
                if (v.Hour > s.Clock.Hour && s.Clock.SecondsUntil(v.Hour) < HushBeforeVisit)
                    return true;
            foreach (var c in s.Config.ForestCalls)
                if (c.Hour > s.Clock.Hour && s.Clock.SecondsUntil(c.Hour) < HushBeforeVisit * 0.5f)
                    return true;
            return false;
        }

        private float ComputeTension(NightState s)
        {
            // Night 1 gives 0 and night 7 gives 1; later nights stay at 1.
            float campaign = Mathf.Clamp01((s.Config.Night - 1) / 6f);   // night 7 is the worst of it
            // The terms can add up to 1.15, so the clamp matters. Example: night 4, clock halfway,
            // strain 0.2 and no fear give 0.1 + 0.2 + 0.07 + 0.075 = 0.445, enough for tier 1 but
            // not tier 2.
            float t = 0.1f + 0.4f * s.Clock.Progress + 0.35f * s.Sanity.Strain + 0.15f * campaign + 0.15f * BodyEffects.Fear;
            return Mathf.Clamp01(t);
        }

        private float Gap(NightState s, bool relief)
        {
            // Vector2.Lerp clamps its factor. At tension 0.5 the range is 35.5–56.5 s, halfway
            // between the calm and tense ends.
            var range = Vector2.Lerp(GapCalm, GapTense, Tension);
            float g = UnityEngine.Random.Range(range.x, range.y);
            if (NightGapScale != null && NightGapScale.Length > 0)
                g *= NightGapScale[Mathf.Clamp(s.Config.Night - 1, 0, NightGapScale.Length - 1)];
            // In relief the gap is at least 20 s, however tense the house.
            if (relief) g = Mathf.Max(g, 20f);
            return g;
        }

        /// Picks by tier weight, by what is plausible where the player is, and where the sound
        /// should come from. Returns null when nothing *sounds* right – the silence is a choice.
        private Ev Choose(NightState s, bool relief, out Vector3 pos, out string room)
        {
            pos = default; room = null;
            int night = Mathf.Max(1, s.Config.Night);
            float tension = Tension;
            // Outside only the forest and the eaves are heard.
            bool outside = GameFlow.Instance != null && GameFlow.Instance.PlayerOutside;

            // Without a player the house origin stands in as the listening point.
            var playerLocal = House.InverseTransformPoint(runner.Player != null ? runner.Player.position : House.position);
            string here  = GameJournal.RoomAt(playerLocal);
            // The floor comes from height in house space: above 4.5 is floor 2, above 2.2 is floor
            // 1. Both thresholds sit between the FloorY entries.
            int playerFloor = playerLocal.y > 4.5f ? 2 : playerLocal.y > 2.2f ? 1 : 0;

            // Which tiers may speak: only tier 0 in relief or below tension 0.3, up to tier 1
            // below 0.55, all of them above that.
            int maxTier = relief ? 0 : tension >= 0.55f ? 2 : tension >= 0.3f ? 1 : 0;
            // At the top of a swell the sound is drawn from the highest allowed tier only.
            int minTier = 0;
            // In relief maxTier is 0, so a pending peak never narrows the list there; it waits for
            // the first pick made outside relief.
            if (peakNext && maxTier > 0) minTier = maxTier;

            var candidates = new List<(Ev e, Vector3 pos, string room, float w)>();

            foreach (var e in events)
            {
                if (e.Tier > maxTier) continue;
                if (e.Tier < minTier) continue;
                if (night < e.MinNight) continue;
                if (Time.time - e.LastAt < e.Cooldown) continue;
                if (e.NeedsClip != null && !HasClip(e.NeedsClip)) continue;
                if (outside && e.Spot != Spot.Forest && e.Spot != Spot.Eaves) continue;
                // The ticking is only offered while the stove is burning or still has embers.
                if (e.Id == "stove_tick" && !(s.Heat.Burning || s.Heat.HasEmbers)) continue;

                if (!TryPlace(e, playerLocal, here, playerFloor, out var p, out var r)) continue;

                // Tension walks it: calm rooms keep to the sounds with no story in them,
                // a tense house can be given anything the list allows.
                float w = e.Tier == 0 ? 1.2f - tension : e.Tier == 1 ? 0.4f + 0.4f * tension : 1.2f * tension * tension;
                // The same room twice in a row is much less likely.
                if (r != null && r == lastRoom) w *= 0.3f;
                // The 0.01 floor keeps every candidate drawable. At tension 0.6 the tier factors
                // are 0.6, 0.64 and 0.432, so the quiet sounds still outweigh the threats.
                candidates.Add((e, p, r, Mathf.Max(0.01f, e.Weight * w)));
            }

            if (candidates.Count == 0 && minTier > 0)
            {
                peakNext = false;             // the peak had nowhere to land – try it quiet
                // peakNext is cleared before the retry, so the second pass runs with minTier 0
                // and the recursion never goes more than one level deep.
                return Choose(s, relief, out pos, out room);
            }
            if (candidates.Count == 0) return null;

            float total = 0f; foreach (var m in candidates) total += m.w;
            float pick = UnityEngine.Random.Range(0f, total);
            foreach (var m in candidates)
            { pick -= m.w; if (pick <= 0f) { pos = m.pos; room = m.room; return m.e; } }
            // Rounding can leave pick just above zero after the loop; the last candidate takes it
            // then.
            var last = candidates[candidates.Count - 1]; pos = last.pos; room = last.room; return last.e;
        }

        /// Where the sound sits in the world, and the name of the room it is heard in.
        private bool TryPlace(Ev e, Vector3 playerLocal, string here, int floor, out Vector3 world, out string room)
        {
            world = default; room = null;
            var xz = new Vector2(playerLocal.x, playerLocal.z);

            switch (e.Spot)
            {
                case Spot.RoomFloor:
                case Spot.RoomCeiling:
                {
                    // Room sounds land on the player's own floor.
                    if (!PickRoom(e, here, floor, xz, floor, out var r)) return false;
                    var c = r.RandomPoint();
                    float y = e.Spot == Spot.RoomFloor ? FloorY[r.Floor] : CeilingY[r.Floor];
                    world = House.TransformPoint(new Vector3(c.x, y, c.y));
                    room = r.Name;
                    return true;
                }
                case Spot.Upstairs:
                {
                    // No floor lies above floor 2, so a player there never gets this spot.
                    if (floor >= 2) return false;
                    // Normally the floor above the player; from night five on, a player
                    // upstairs hears it from the ground floor instead.
                    var night = runner != null && runner.State != null ? runner.State.Config.Night : 1;
                    // Example: a player on floor 0 always gets floor 1. On floor 1 it is floor 2
                    // before night five and floor 0 from then on.
                    var wantFloor = (floor == 1 && night >= 5) ? 0 : floor + 1;
                    if (!PickRoom(e, here, floor, xz, wantFloor, out var r, preferNear: true)) return false;
                    var c = r.RandomPoint(0.6f);
                    world = House.TransformPoint(new Vector3(c.x, FloorY[r.Floor], c.y));
                    room = r.Name;
                    return true;
                }
                case Spot.Stairs:
                {
                    // Anywhere along them, but not on the player's own stairs or right beside them.
                    if (here == "schody" || here == "u schodů") return false;
                    float t = UnityEngine.Random.Range(0.15f, 0.9f);
                    // The stair line runs from x 5.8 at the bottom to x 2.4 at the top along z
                    // 4.8, rising 2.7. t = 0.5 gives (4.1, 1.35, 4.8). The 0.15–0.9 range keeps
                    // both ends clear.
                    var p = new Vector3(Mathf.Lerp(StairBottomX, StairTopX, t), t * StairRise, StairZ);
                    // Both points are in house space, so the 3 m is measured in the house's own
                    // units.
                    if (Vector3.Distance(p, playerLocal) < 3f) return false;
                    world = House.TransformPoint(p);
                    room = "schody";
                    return true;
                }
                case Spot.Attic:
                {
                    if (floor == 2) return false;
                    // The height is floor 2's FloorY plus 1.2, which is 6.56 in house space.
                    var p = new Vector3(UnityEngine.Random.Range(2f, 13f), FloorY[2] + 1.2f, UnityEngine.Random.Range(3.8f, StairBottomX));
                    world = House.TransformPoint(p);
                    room = "půda"; return true;
                }
                case Spot.Eaves:
                {
                    // North means the z 9.95 wall, past the rooms' far edge. A player with z below
                    // StairZ hears it from there by default, the side away from them.
                    bool north = playerLocal.z < StairZ;
                    // One sound in four comes from the player's own side of the house.
                    if (UnityEngine.Random.value < 0.25f) north = !north;
                    world = House.TransformPoint(new Vector3(UnityEngine.Random.Range(1f, 14f), 3.6f, north ? 9.95f : -0.35f));
                    room = north ? "venku – sever" : "venku – jih";
                    return true;
                }
                case Spot.Stove:
                {
                    if (runner.Stove == null) return false;
                    // The stove position is already in world space, so it does not go through
                    // House.
                    world = runner.Stove.position + Vector3.up * 0.6f;
                    room = "kamna"; return true;
                }
                case Spot.Forest:
                {
                    float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                    float d = UnityEngine.Random.Range(70f, 120f);
                    // The offset is added in world space around the house origin, 70–120 m out and
                    // 8 m up, whatever the house's rotation or scale.
                    world = House.position + new Vector3(Mathf.Cos(a) * d, 8f, Mathf.Sin(a) * d);
                    room = "les"; return true;
                }
                case Spot.Cellar:
                {
                    if (cellar == null) return false;
                    // Not when the player is standing right over it.
                    if (Vector3.Distance(cellar.position, runner.Player != null ? runner.Player.position : cellar.position) < 3f) return false;
                    world = cellar.position; room = "sklep"; return true;
                }
            }
            return false;
        }

        /// A room for the sound to be heard in, other than the one the player is in (unless
        /// it is the kind of thing that happens where they are). Weighted by how close it is
        /// to them.
        private bool PickRoom(Ev e, string here, int playerFloor, Vector2 pl, int wantFloor, out Room pick, bool preferNear = false)
        {
            pick = default; float sum = 0f;
            var options = new List<(Room r, float w)>();
            foreach (var r in Rooms)
            {
                if (r.Floor != wantFloor) continue;
                // Unless AnyRoom is set, the player's own room is never a candidate.
                if (!e.AnyRoom && r.Name == here) continue;
                if (e.OnlyRooms != null && Array.IndexOf(e.OnlyRooms, r.Name) < 0) continue;
                if (e.NotRooms  != null && Array.IndexOf(e.NotRooms,  r.Name) >= 0) continue;
                float dist = Vector2.Distance(Closest(r, pl), pl);
                // On the player's own floor the rooms a few metres off weigh most, the adjoining
                // and the far ones less; on another floor every room weighs the same. preferNear
                // favours the room straight above or below and its close neighbours.
                float w = preferNear
                    ? (dist < 0.01f ? 1.5f : dist < 5f ? 1f : 0.3f)
                    : (wantFloor == playerFloor ? (dist < 1f ? 0.4f : dist < 9f ? 1f : 0.45f) : 0.6f);
                options.Add((r, w)); sum += w;
            }
            // No room passed the filters. TryPlace then fails and the event is dropped from this
            // pick.
            if (options.Count == 0) return false;
            float k = UnityEngine.Random.Range(0f, sum);
            foreach (var o in options) { k -= o.w; if (k <= 0f) { pick = o.r; return true; } }
            // Rounding fallback, the same as in Choose.
            pick = options[options.Count - 1].r; return true;
        }

        private static Vector2 Closest(Room r, Vector2 p)
            => new Vector2(Mathf.Clamp(p.x, r.Min.x, r.Max.x), Mathf.Clamp(p.y, r.Min.y, r.Max.y));

        private bool HasClip(string name)
        {
            // Absence is cached too, so each clip name is looked up in Resources at most once.
            if (!clipExists.TryGetValue(name, out bool has))
            {
                has = Resources.Load<AudioClip>("Audio/" + name) != null;
                clipExists[name] = has;
            }
            return has;
        }

        private string Pick(string recorded, string fallback) => HasClip(recorded) ? recorded : fallback;
        /// <summary>
        /// Integer Random.Range excludes its maximum, so this yields creak1 to creak3.
        /// </summary>
        private static string Creak() => "creak" + UnityEngine.Random.Range(1, 4);

        #endregion

        #region playback

        /// <summary>
        /// Volume scales every ambient sound on top of its own level.
        /// </summary>
        private void At(string clip, Vector3 pos, float vol, float pitch, float maxDist = 14f, float muffleHz = 0f)
            => Sfx.PlayAt(clip, pos, vol * Volume, pitch, maxDist, muffleHz);

        /// <summary>
        /// Wraps a single play as a coroutine so it fits the Play signature.
        /// </summary>
        private IEnumerator One(string clip, Vector3 pos, float v, float pitch, float maxDist = 14f, float muffleHz = 0f)
        { At(clip, pos, v, pitch, maxDist, muffleHz); yield break; }

        /// The stove's iron ticking as it cools – a few clicks at uneven intervals, never a
        /// metronome.
        private IEnumerator Ticks(Vector3 p)
        {
            int n = UnityEngine.Random.Range(2, 5);
            for (int i = 0; i < n; i++)
            {
                At("frost_crackle", p, 0.1f, UnityEngine.Random.Range(1.7f, 2.2f), maxDist: 8f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 1.1f));
            }
        }

        /// The recorded slide if there is one; otherwise a run of small thumps, loudest in the
        /// middle and sinking down the wall, then one heavy thud on the ground.
        private IEnumerator SnowSlide(Vector3 p)
        {
            if (HasClip("snow_slide")) { At("snow_slide", p, 0.6f, UnityEngine.Random.Range(0.95f, 1.05f), maxDist: 30f, muffleHz: 2200f); yield break; }
            int n = UnityEngine.Random.Range(6, 10);
            for (int i = 0; i < n; i++)
            {
                // Example: with n = 7, thump 3 has sin(π/2) = 1 and volume 0.45. The first has
                // sin(π/8) ≈ 0.38 and volume about 0.27. Each thump sits 0.12 lower than the last.
                float fall = Mathf.Sin((i + 1f) / (n + 1f) * Mathf.PI);   // peaks mid-slide, like the real thing
                At(Sfx.Variant("step_snow_", 5), p + Vector3.down * (i * 0.12f),
                    vol: 0.15f + 0.3f * fall, pitch: UnityEngine.Random.Range(0.55f, 0.7f), maxDist: 30f, muffleHz: 1800f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.09f));
            }
            yield return new WaitForSeconds(0.35f);
            At(Sfx.Variant("log_thud_", 5), p + Vector3.down * 3.2f, 0.45f, UnityEngine.Random.Range(0.42f, 0.5f), maxDist: 30f, muffleHz: 1200f);
        }

        /// Two or three scratches close together in a corner, then maybe a squeak.
        private IEnumerator Mouse(Vector3 p)
        {
            int n = UnityEngine.Random.Range(2, 4);
            for (int i = 0; i < n; i++)
            {
                At("scratch_wall", p + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0f, UnityEngine.Random.Range(-0.4f, 0.4f)),
                    0.18f, UnityEngine.Random.Range(1.7f, 2.0f), maxDist: 7f);
                // The squeak can only come with the last scratch.
                if (i == n - 1 && HasClip("mouse_squeak"))
                    At("mouse_squeak", p, 0.12f, UnityEngine.Random.Range(0.95f, 1.1f), maxDist: 6f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.4f, 1.2f));
            }
        }

        /// A handful of drops at a roughly steady interval.
        private IEnumerator Drips(Vector3 p)
        {
            int n = UnityEngine.Random.Range(4, 8);
            float gap = UnityEngine.Random.Range(0.9f, 1.6f);
            for (int i = 0; i < n; i++)
            {
                At("drip", p, 0.18f, UnityEngine.Random.Range(0.96f, 1.04f), maxDist: 8f);
                yield return new WaitForSeconds(gap + UnityEngine.Random.Range(-0.1f, 0.15f));
            }
        }

        private IEnumerator RoofGroan(Vector3 p)
        {
            AudioDirector.Wind(1.25f);                      // let the wind carry it for a while
            At(Creak(), p, 0.4f, UnityEngine.Random.Range(0.38f, 0.48f), maxDist: 18f, muffleHz: 2000f);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.6f, 1.2f));
            if (UnityEngine.Random.value < 0.6f)
                At(Creak(), p + Vector3.right * 2f, 0.28f, UnityEngine.Random.Range(0.4f, 0.5f), maxDist: 18f, muffleHz: 2000f);
            yield return new WaitForSeconds(2.5f);
            var s = runner != null ? runner.State : null;
            // The wind is put back only when no visit is in progress, so a visit's wind is left as
            // it is.
            if (s != null && s.Current == null) AudioDirector.Wind(1f);
        }

        private IEnumerator Latch(Vector3 p)
        {
            int n = UnityEngine.Random.Range(1, 3);
            for (int i = 0; i < n; i++)
            {
                At("metalLatch", p, 0.22f, UnityEngine.Random.Range(0.78f, 0.9f), maxDist: 12f);
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 0.45f));
            }
        }

        private IEnumerator StepsAbove(Vector3 start)
        {
            int n = UnityEngine.Random.Range(3, 7);
            float a = UnityEngine.Random.Range(0f, Mathf.PI * 2);
            // Steps are 0.62 apart along one random direction in world space. Nothing keeps them
            // inside the room.
            var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.62f;
            float pace = UnityEngine.Random.Range(0.6f, 0.78f);
            // creakAt runs from 1 to n−1, so the first step never creaks.
            int creakAt = UnityEngine.Random.Range(1, n);
            for (int i = 0; i < n; i++)
            {
                var p = start + dir * i;
                At(Sfx.Variant("step_wood_", 5), p, 0.34f, UnityEngine.Random.Range(0.8f, 0.88f), maxDist: 12f, muffleHz: 1400f);
                if (i == creakAt) At(Creak(), p, 0.26f, UnityEngine.Random.Range(0.8f, 0.92f), maxDist: 12f, muffleHz: 2000f);
                yield return new WaitForSeconds(pace + UnityEngine.Random.Range(-0.05f, 0.08f));
            }
        }

        private IEnumerator SmallFall(Vector3 p)
        {
            At(Sfx.Variant("log_thud_", 5), p, 0.2f, UnityEngine.Random.Range(1.9f, 2.3f), maxDist: 12f);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.18f, 0.28f));
            At(Sfx.Variant("log_thud_", 5), p + Vector3.right * 0.2f, 0.08f, UnityEngine.Random.Range(2.3f, 2.6f), maxDist: 10f);
        }

        #endregion
        #region debug

        /// Fire one named ambient at once, without waiting for the gap timer.
        public bool Trigger(string id)
        {
            // This skips the tier, night, cooldown, clip and outside checks. It shows no caption,
            // applies no sanity or body effect, and stamps no cooldown.
            var r = NightRunner.Instance;
            if (r == null || House == null) return false;
            // TryPlace reads runner, so it has to be set before placing.
            runner = r;

            var e = events.Find(x => x.Id == id);
            if (e == null) return false;

            var playerLocal = House.InverseTransformPoint(r.Player != null ? r.Player.position : House.position);
            int floor = playerLocal.y > 4.5f ? 2 : playerLocal.y > 2.2f ? 1 : 0;
            if (!TryPlace(e, playerLocal, GameJournal.RoomAt(playerLocal), floor, out var p, out _)) return false;
            StartCoroutine(e.Play(p));
            LastEvent = id;
            Played++;
            return true;
        }

        public IEnumerable<string> EventIds() { foreach (var e in events) yield return e.Id; }

        #endregion
    }
}
