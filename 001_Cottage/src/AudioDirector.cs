using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    // EN: Everything that happens around the house, sounded: wind, stove, clock, breath and heartbeat,
    //     footsteps, knocks and voices at the door. Subtitles on off-screen sounds.
    // CZ: Vše, co se děje kolem domu, zní: vítr, kamna, hodiny, dech a tlukot srdce, kroky,
    //     klepání a hlasy u dveří. Titulky u zvuků mimo obraz.
    public sealed class AudioDirector : MonoBehaviour
    {
        public static AudioDirector Instance { get; private set; }
        /// <summary>
        /// A later Awake replaces Instance, so only the newest director is reached by the static
        /// hooks.
        /// </summary>
        private void Awake() => Instance = this;

        public Transform Player, Stove, Clock, DoorOutside;
        public Transform YardPoint, RoadPoint, FieldPoint, ForestPoint, ChapelPoint, WindowPoint, KlekanicePoint;
        public Vector3 HouseCenter;
        public float CircleRadius = 10f;
        public const float LeaveSeconds = 11f;

        /// <summary>
        /// This holds the path of the most recent approach, set in Visit, and stays set after the
        /// visit ends.
        /// </summary>
        public static List<Vector3> CurrentApproach;

        private AudioSource wind, windBed, fire, clock, breath, heart, heartFast;
        private float nextDog;
        private float windLevel = 1f, windTarget = 1f;
        private NightRunner night;
        private NightState hooked;

        private void Start()
        {
            night       = NightRunner.Instance;
            wind        = Sfx.Loop("wind_howl", transform, Vector3.zero, 0f, 0f);
            windBed     = Sfx.Loop("wind_bed", transform, Vector3.zero, 0f, 0f);
            if (Stove) fire  = Sfx.Loop(Sfx.Pick("fire_loop_cc0", "fire_loop"), Stove, Vector3.zero, 0f, 1f, 10f);
            if (Clock) this.clock = Sfx.Loop(Sfx.Pick("clock_tick_rec", "clock_ticktock"), Clock, Vector3.zero, 0f, 1f, 9f);
            breath = Sfx.Loop(Sfx.Pick("breath_rec", "breath_cold"), Player, Vector3.zero, 0f, 0f, 20f);
            heart  = Sfx.Loop(Sfx.Pick("heartbeat_slow_rec", "heartbeat_slow"), Player, Vector3.zero, 0f, 0f, 20f);
            heartFast = Sfx.Loop(Sfx.Pick("heartbeat_fast_rec", "heartbeat_fast"), Player, Vector3.zero, 0f, 0f, 20f);
            nextDog     = Time.time + Random.Range(20f, 45f);
            if (Player) lastStepPos = Player.position;
            nextCrackle  = Time.time + Random.Range(30f, 60f);
            // Hook may run from the event or at once if a night is already running; hooked keeps it
            // from subscribing twice to the same night.
            if (night)
            {
                night.NightStarted += Hook;
                if (night.State != null) Hook();
            }
        }

        private void Hook()
        {
            if (night.State == null || hooked == night.State) return;
            hooked = night.State;
            var s = night.State;
            // This lambda cannot be unsubscribed, so hooked is what keeps one Visit per encounter.
            s.VisitStarted      += e => StartCoroutine(Visit(e));
            s.ForestCallStarted += OnForestCall;
            // EN: Chapel bells as the night begins, from the village below.
            // CZ: Zvony z kaple na začátku noci, zdola z vesnice.
            if (ChapelPoint) Sfx.PlayAt(Sfx.Pick("bell_rec", "bell_klekani"), ChapelPoint.position, 0.9f, 1f, 400f, 2500f);
        }

        private void Update()
        {
            bool outside = GameFlow.Instance != null && GameFlow.Instance.PlayerOutside;
            // The wind moves 0.6 per second toward its target, so a drop from 1 to 0.08 takes
            // about 1.5 s.
            windLevel = Mathf.MoveTowards(windLevel, windTarget, Time.deltaTime * 0.6f);
            float bed = outside ? 0.75f : 0.32f;
            if (wind != null)   wind.volume   = bed * windLevel;
            // The bed never falls below 30% of its level: indoors at windLevel 0.08 it is 0.35 *
            // 0.356 ≈ 0.12.
            if (windBed != null) windBed.volume = (outside ? 0.5f : 0.35f) * Mathf.Lerp(0.3f, 1f, windLevel);

            NightState s = night != null ? night.State : null;
            if (s != null)
            {
                // The fire fades by 1 per second, so going from burning (0.9) to cold takes 0.9 s.
                if (fire != null) fire.volume = Mathf.MoveTowards(fire.volume, s.Heat.Burning ? 0.9f : s.Heat.HasEmbers ? 0.25f : 0f, Time.deltaTime);
                if (clock != null) clock.volume = s.Clock.PendulumRunning ? 0.45f : 0f;
                // Warmth of 0.65 or more is silent indoors. Warmth 0.325 gives 0.225, warmth 0
                // gives 0.45, and being outside adds 0.15.
                if (breath != null) breath.volume = Mathf.Clamp01((0.65f - s.Heat.BodyWarmth) / 0.65f) * 0.45f + (outside ? 0.15f : 0f);
            }
            float strain = s != null ? s.Sanity.Strain : 0f;
            // Strain below 0.4 adds no fear. Strain 0.7 maps to 0.5.
            float hbFear = Mathf.Max(BodyEffects.Fear, Mathf.Clamp01((strain - 0.4f) / 0.6f));
            // The slow beat starts at fear 0.35. From 0.72 to 0.92 it crossfades into the fast
            // beat, and the two volumes always sum to hb * 0.8. At fear 0.82, hb ≈ 0.72 and hbFast
            // = 0.5, so each beat plays at about 0.29.
            float hb = Mathf.Clamp01((hbFear - 0.35f) / 0.65f), hbFast = Mathf.Clamp01((hbFear - 0.72f) / 0.2f);
            if (heart != null) heart.volume = hb * 0.8f * (1f - hbFast);
            if (heartFast != null) heartFast.volume = hb * 0.8f * hbFast;

            // dog in the village, far below.
            if (s != null && night.Running && Time.time > nextDog && RoadPoint)
            {
                nextDog = Time.time + Random.Range(55f, 110f);
                // The bark is placed 160 m past RoadPoint, on the line away from HouseCenter, and
                // 10 m up.
                Vector3 p = RoadPoint.position + (RoadPoint.position - HouseCenter).normalized * 160f + Vector3.up * 10f; // out in the valley, heavily distance-filtered
                Sfx.PlayAt(Sfx.Pick("dog_far"), p, 0.55f, Random.Range(0.92f, 1.04f), 400f, 2500f);
                Subtitles.Directional("A dog barks far down in the village", p, 3f);
            }

            // footsteps on the floor inside, snow outside — distance-driven, not clock-driven.
            // +1.5m per metre of vertical travel, so climbing stairs also produces steps.
            if (Player != null && !FirstPersonController.InputBlocked)
            {
                var flat  = new Vector3(Player.position.x, 0, Player.position.z);
                var flat0 = new Vector3(lastStepPos.x, 0, lastStepPos.z);
                float dy = Mathf.Abs(Player.position.y - lastStepPos.y);
                stepDist += Vector3.Distance(flat, flat0) + dy * 1.5f;
                lastStepPos = Player.position;
                // EN: Real vertical movement (>0.25 m/s) eases into stairs mode: shorter steps, louder, creaking more often.
                // CZ: Skutečný svislý pohyb (>0,25 m/s) přepne na schody: kratší kroky, hlasitější, častější vrzání.
                stairs = Mathf.MoveTowards(stairs, dy > 0.25f * Time.deltaTime ? 1f : 0f, Time.deltaTime * 4f);
                // Stairs mode applies only indoors; outside, every step uses the 0.75 m stride and
                // snow sounds.
                bool up = stairs > 0.5f && !outside;
                if (stepDist > (up ? 0.42f : 0.75f))
                {
                    stepDist = 0;
                    Sfx.PlayAt(outside ? Sfx.Variant("step_snow_", 5) : Sfx.Variant("step_wood_", 5), Player.position,
                               outside ? 0.55f : (up ? 0.42f : 0.35f), Random.Range(0.92f, 1.05f), 12f, 0f);
                    if (!outside && Random.value < (up ? 0.3f : 0.06f))
                        Sfx.PlayAt(Sfx.Variant("creak", 3).Replace("creak0", "creak1"), Player.position, 0.35f, Random.Range(0.9f, 1.1f), 10f, 0f);
                }
            }

            // fireworks far down in the valley just before midnight.
            if (s != null && !fireworksDone && s.Config.Fireworks && s.Clock.Hour >= 23.9f)
            {
                fireworksDone = true;
                Vector3 fw = HouseCenter + new Vector3(140f, 20f, -110f); // out over the valley
                Sfx.PlayAt(Sfx.Pick("fireworks_rec", "fireworks_far"), fw, 0.9f, 1f, 400f, 900f);
                Subtitles.Directional("New Year fireworks far down in the valley", fw, 6f);
                StartCoroutine(HushAfterFireworks());
            }

            // sporadic beam crack inside the house — frost pulling on old wood; only when no AmbientDirector is present.
            if (s != null && Time.time > nextCrackle && AmbientDirector.Instance == null)
            {
                nextCrackle = Time.time + Random.Range(40f, 90f);
                Vector3 c = HouseCenter + new Vector3(Random.Range(-6f, 6f), 2.4f, Random.Range(-3f, 3f));
                Sfx.PlayAt("frost_crackle", c, 0.25f, Random.Range(0.8f, 1.1f), 18f, 0f);
                Subtitles.Directional("A beam cracks in the frost", c, 3f);
            }
        }

        private bool fireworksDone;
        private float nextCrackle;
        private Vector3 lastStepPos;
        private float stepDist;

        // EN: After the fireworks, dip the wind for a still listen, then bring it back.
        // CZ: Po ohňostroji ztišit vítr na chvíli ticha a pak ho vrátit.
        private IEnumerator HushAfterFireworks()
        {
            yield return new WaitForSeconds(9f); // let it ring out, then the long still listen
            var n = NightRunner.Instance; if (n == null || n.State == null || n.State.Current != null) yield break; // a door wins over mood
            Wind(0.3f);
            yield return new WaitForSeconds(20f);
            // If a visit has started meanwhile, the wind is left to Visit, which restores it when
            // the visit ends.
            if (n.State != null && n.State.Current == null) Wind(1f);
        }

        private float stairs;

        // EN: Each encounter is walked as a procession of real footfalls — audible, subtitled, and followed by
        //     the sounds that fit how the encounter ended.
        // CZ: Každý příchod jde jako procesí skutečných kroků — slyšitelných, titulkovaných, a po nich zvuky
        //     podle toho, jak návštěva skončila.
        private IEnumerator Visit(DoorEncounter e)
        {
            windTarget = 0.08f; // the village holds its breath while something is out there
            // EN: Each knock may be followed by a call from behind the door, unless a reply already came.
            // CZ: Po každém zaklepání může následovat zavolání zpoza dveří, pokud už nepřišla odpověď.
            e.Knocked += style => StartCoroutine(KnockAndCall(e, style));

            // ApproachPath always returns three points, so path[0] is the starting point.
            var path = ApproachPath(e.Visitor);
            CurrentApproach = path;
            Subtitles.Directional("The wind dies down. Footsteps in the snow, coming closer", path[0], 6f);
            yield return Walk(path, e.ApproachSeconds, 1500f, 0.9f);
            if (!e.Resolved) Subtitles.Directional("The footsteps stop at the front door", DoorOutside.position, 5f);

            // This loops until the encounter is resolved, so the switch below reads the final
            // Outcome.
            yield return WaitingAtTheDoor(e);

            switch (e.Outcome)
            {
                case Outcome.BroughtWood: // three thuds at the door, then walks off slowly
                    yield return new WaitForSeconds(1.2f);
                    // Three thuds 0.35 s apart, about a second in all.
                    for (int k = 0; k < 3; k++) { Sfx.PlayAt(Sfx.Variant("log_thud_", 5), DoorOutside.position, 0.7f, 1.05f, 40f, 0f); yield return new WaitForSeconds(0.35f); }
                    yield return new WaitForSeconds(1f);
                    yield return Walk(LeavePath(), LeaveSeconds, mufflerHz: 1500f, volume: 0.8f);
                    break;

                case Outcome.Repelled: // the door opens, then the steps go off across the yard to the field
                    Sfx.PlayAt("doorOpen_2", DoorOutside.position, 0.9f, 0.8f, 40f, 0f);
                    yield return new WaitForSeconds(2.5f);
                    var around = new List<Vector3> { DoorOutside.position, YardPoint.position, FieldPoint.position };
                    yield return Walk(around, 12f, mufflerHz: 1500f, volume: 0.7f);
                    break;

                case Outcome.Harmed: // the latch lifts and the door opens
                    Sfx.PlayAt("metalLatch", DoorOutside.position, 0.8f, 1f, 40f, 0f);
                    Sfx.PlayAt("doorOpen_2", DoorOutside.position, 0.9f, 0.8f, 40f, 0f);
                    Sfx.Play2D("frost_crackle", 0.8f, 0.7f);
                    BodyEffects.Spike(1f);
                    break;

                case Outcome.Froze: case Outcome.WentHome: // walks away heavily
                    Subtitles.Directional("Footsteps walk away from the door", DoorOutside.position, 5f);
                    // Froze walks away over 14 s. WentHome takes the usual 11 s.
                    yield return Walk(LeavePath(), e.Outcome == Outcome.Froze ? 14f : LeaveSeconds,
                        mufflerHz: 1500f, volume: 0.8f);
                    break;

                case Outcome.Circled: // they go around the house while you watch the door
                    var orbit = CirclePath();
                    // orbit[4] lies 3/16 of the way round the ellipse and orbit[11] 10/16. The
                    // second caption comes at 13 s, halfway through the 26 s walk.
                    Subtitles.Directional("Footsteps walk around the house", orbit[4], 6f);
                    StartCoroutine(CaptionLater("Footsteps behind the house", orbit[11], 13f));
                    yield return Walk(orbit, 26f, mufflerHz: 1300f, volume: 0.9f);
                    break;
            }
            // The wind comes back only 5 s after the ending sounds finish.
            yield return new WaitForSeconds(5f);
            windTarget = 1f;
        }

        // EN: The approach depends on the visitor's tracks: from near the forest, from the road, or across the field.
        // CZ: Příchod závisí na stopách návštěvníka: od lesa, od cesty, nebo přes pole.
        public List<Vector3> ApproachPath(VisitorDef v)
        {
            // Non-humans always come across the field.
            bool acrossField = !v.IsHuman || v.Tracks == Tracks.EndInField || v.Tracks == Tracks.Barefoot;
            // Tracks.FromForest is tested first. Without a ForestPoint it falls through: a human
            // comes from the road and a non-human across the field.
            if (v.Tracks == Tracks.FromForest && ForestPoint != null) // starts a quarter of the way out toward the forest
            {
                // The forest point is flattened to the yard's height, so the start is not raised
                // or sunk.
                var stand = Vector3.Lerp(YardPoint.position, new Vector3(ForestPoint.position.x, YardPoint.position.y, ForestPoint.position.z), 0.25f);
                return new List<Vector3> { stand, YardPoint.position, DoorOutside.position };
            }
            if (!acrossField) return new List<Vector3> { RoadPoint.position, YardPoint.position, DoorOutside.position };
            return new List<Vector3> { FieldPoint.position, YardPoint.position, DoorOutside.position };
        }
        public List<Vector3> LeavePath() => new List<Vector3> { DoorOutside.position, YardPoint.position, RoadPoint.position };

        public static void CircleTheHouse()
        {
            if (Instance == null) return;
            var p = Instance.CirclePath();
            Subtitles.Directional("Footsteps walk around the house", p[4], 6f);
            // Same ellipse as a visit's Circled ending, but 24 s and with only the first
            // caption.
            Instance.StartCoroutine(Instance.Walk(p, 24f, mufflerHz: 1300f, volume: 0.85f));
        }

        private IEnumerator Walk(List<Vector3> pts, float seconds, float mufflerHz, float volume)
        {
            float total = 0;
            for (int i = 0; i < pts.Count - 1; i++) total += Vector3.Distance(pts[i], pts[i + 1]);
            // Paths under 0.1 m play nothing, including lists of zero or one point.
            if (total < 0.1f) yield break;

            float t = 0;
            float nextStep = 0;
            while (t < seconds)
            {
                t += Time.deltaTime;
                // The first crunch plays on the first frame, then every 0.62 s. An 11 s leave
                // gives about 18 steps.
                if (t >= nextStep)
                {
                    nextStep = t + 0.62f; // one crunch in the snow every 0.62 s
                    // Position follows elapsed time, so the walker keeps a constant speed: halfway
                    // through the time means halfway along the path.
                    Vector3 p = PointOnPath(pts, total * Mathf.Clamp01(t / seconds));
                    Sfx.PlayAt(Sfx.Variant("step_snow_", 5), p, volume, Random.Range(0.85f, 1f), 30f, mufflerHz);
                }
                yield return null;
            }
        }

        /// <summary>
        /// A distance past the end returns the last point. Zero-length segments lerp at 0 to avoid
        /// dividing by zero.
        /// </summary>
        public static Vector3 PointOnPath(List<Vector3> pts, float dist)
        {
            for (int i = 0; i < pts.Count - 1; i++)
            {
                float seg = Vector3.Distance(pts[i], pts[i + 1]);
                if (dist <= seg) return Vector3.Lerp(pts[i], pts[i + 1], seg < 0.001f ? 0 : dist / seg);
                dist -= seg;
            }
            return pts[pts.Count - 1];
        }

        internal List<Vector3> CirclePath()
        {
            var pts = new List<Vector3> { DoorOutside.position };
            // Seventeen points for i = 0 to 16; the first and last sit at the same angle and close
            // the loop. Z is scaled by 0.8, so radius 10 gives a 10 by 8 ellipse.
            for (int i = 0; i <= 16; i++)
            {
                float a = i / 16f * Mathf.PI * 2f;
                pts.Add(HouseCenter + new Vector3(Mathf.Cos(a) * CircleRadius, 0, Mathf.Sin(a) * CircleRadius * 0.8f));
            }
            return pts;
        }

        private static IEnumerator CaptionLater(string en, Vector3 pos, float delay)
        {
            yield return new WaitForSeconds(delay);
            Subtitles.Directional(en, pos, 5f);
        }

        // EN: At the door, between events: something happens every few seconds so dead air never does — shuffling
        //     in the snow, a breath, knocks at hand height. Humans may call up to three times, others twice.
        // CZ: U dveří mezi událostmi: každých pár sekund něco — přešlapování ve sněhu, dech, klepání ve výšce
        //     ruky. Lidé mohou zavolat až třikrát, ostatní dvakrát.
        private IEnumerator WaitingAtTheDoor(DoorEncounter e)
        {
            // The first event comes 2 to 3.5 s in, then one every 3.5 to 6 s.
            float next = Time.time + Random.Range(2f, 3.5f);
            int calls = 0;
            Vector3 at = DoorOutside.position;
            while (!e.Resolved)
            {
                bool queried = e.QuestionsAsked > 0; // once asked, a reply is the only acceptable silence
                // Events play only in the AtDoor and Silence phases. They start after 1.5 s
                // in the phase, or 7.5 s once a question has been asked.
                if ((e.Phase == EncounterPhase.AtDoor || e.Phase == EncounterPhase.Silence) && e.PhaseTime > (queried ? 7.5f : 1.5f) && Time.time > next)
                {
                    next = Time.time + Random.Range(3.5f, 6f);
                    if (e.Visitor.IsHuman)
                    {
                        int r = Random.Range(0, 4);
                        // A roll of 3 means shuffling at the door. In Silence it falls
                        // through to the call branch, so a human calls only in that phase.
                        if (r == 0 || (r == 3 && e.Phase == EncounterPhase.AtDoor))
                            for (int k = 0; k < 3; k++) { Sfx.PlayAt(Sfx.Variant("step_snow_", 5), at, 0.75f, Random.Range(1.1f, 1.3f), 20f, 1800f); yield return new WaitForSeconds(0.22f); }
                        else if (r == 1) Sfx.PlayAt(Sfx.Pick("breath_rec", "breath_cold"), at + Vector3.up * 1.5f, 0.6f, 1.15f, 12f, 2200f);
                        else if (r == 2) Sfx.PlayAt(Sfx.Variant("knock_medium_", 5), at + Vector3.up * 1.3f, 0.45f, 1.05f, 20f, 0f);
                        else if (!queried && calls++ < 3)
                        {
                            Voice(e.Visitor.VoiceId, null);
                            Subtitles.ShowRaw(Loc.T("Voice behind the door:") + " „" + Loc.T(e.Visitor.DefaultLine) + "“", 4f);
                        }
                    }
                    else
                    {
                        int r = Random.Range(0, 4);
                        if (r == 0) Sfx.PlayAt("frost_scrape", at + Vector3.up * 1.1f, 0.45f, 0.45f, 14f, 1500f);
                        else if (r == 1) Sfx.PlayAt("knock_heavy_1", at + Vector3.up * 1.3f, 0.35f, 0.8f, 20f, 0f);
                        else if (r == 2 && !queried && calls++ < 2) Voice(e.Visitor.VoiceId, null, volume: 0.45f);
                    }
                }
                yield return null;
            }
        }

        private IEnumerator KnockAndCall(DoorEncounter e, KnockStyle style)
        {
            Subtitles.Directional(style == KnockStyle.ExactlyThree ? "Knocking: three even knocks" : "Knocking: uneven, hurried", DoorOutside.position, 4f);
            yield return Knock(style);
            // The first knock is always followed by a call. Later knocks get one half the time,
            // and only if no reply or question came first.
            if (e.Resolved || e.QuestionsAsked > 0 || (e.KnockCount > 1 && Random.value < 0.5f)) yield break; // a reply already came, or this time the knock stays silent
            yield return new WaitForSeconds(1.1f);
            if (e.Resolved || e.QuestionsAsked > 0) yield break; // they may have been asked during that beat
            Voice(e.Visitor.VoiceId, null);
            Subtitles.ShowRaw(Loc.T("Voice behind the door:") + " „" + Loc.T(e.Visitor.DefaultLine) + "“", 5f);
        }

        private IEnumerator Knock(KnockStyle style)
        {
            Vector3 pos = DoorOutside.position + Vector3.up * 1.3f;
            if (style == KnockStyle.ExactlyThree) // three deliberate, even, with spaces
            {
                // Three knocks 0.62 s apart, about 1.9 s in all.
                for (int i = 0; i < 3; i++) { Sfx.PlayAt("knock_heavy_1", pos, 0.95f, 0.95f, 25f, 0f); yield return new WaitForSeconds(0.62f); }
            }
            else // uneven — rapid, with irregular gaps
            {
                // The integer Random.Range excludes its upper bound, so 3 to 5 knocks.
                int n = Random.Range(3, 6);
                for (int i = 0; i < n; i++)
                {
                    Sfx.PlayAt(Random.value < 0.6f ? Sfx.Variant("knock_heavy_", 5) : Sfx.Variant("knock_medium_", 5), pos,
                               Random.Range(0.65f, 1f), Random.Range(0.92f, 1.08f), 25f, 0f);
                    yield return new WaitForSeconds(Random.Range(0.16f, 0.42f));
                }
            }
        }

        private void OnForestCall(ForestCall c)
        {
            if (ForestPoint == null) return;
            bool jan = c.Line.Contains("Jan");
            // The _en clip is picked only when the language is "en".
            Sfx.PlayAt(jan ? (Loc.Language == "en" ? Sfx.Pick("hejkal_jan_en", "hejkal_jan") : "hejkal_jan") : "hejkal_hej",
                       ForestPoint.position, 1f, 1f, 140f, 2200f);
            BodyEffects.Spike(0.45f);
        }

        // ---------------------------------------------------------------- compositional hooks (not gameplay)

        public static void Match(bool ok) => Sfx.Play2D(ok ? "match_strike_ok" : "match_strike_fail", 0.7f, Random.Range(0.95f, 1.05f));
        public static void LogIntoStove(Vector3 at) => Sfx.PlayAt(Sfx.Variant("log_thud_", 5), at, 0.7f, 1f, 40f, 0f);
        public static void Scrape(Vector3 at) => Sfx.PlayAt("frost_scrape", at, 0.9f, 1f, 40f, 0f);
        public static void Page() => Sfx.Play2D(Sfx.Variant("bookFlip", 3).Replace("bookFlip0", "bookFlip1"), 0.5f, 1f);
        public static void BookOpen(bool open) => Sfx.Play2D(open ? "bookOpen" : "bookClose", 0.5f, 1f);
        public static void DoorOpen(Vector3 at) { Sfx.PlayAt("metalLatch", at, 0.8f, 1f, 40f, 0f); Sfx.PlayAt("doorOpen_1", at, 0.9f, 1f, 40f, 0f); }
        public static void DoorClose(Vector3 at) => Sfx.PlayAt("doorClose_1", at, 0.9f, 1f, 40f, 0f);
        /// <summary>
        /// This sets only the target; Update eases toward it. A visit overwrites the target on
        /// start and on end.
        /// </summary>
        public static void Wind(float target) { if (Instance != null) Instance.windTarget = target; }

        // EN: A voice clip named voice_<id>_<question> (or _default) plays from just behind the front door, if one exists.
        // CZ: Hlasový klip voice_<id>_<otázka> (nebo _default) zazní těsně za vchodovými dveřmi, pokud existuje.
        public static void Voice(string visitorId, string questionId, float volume = 0.95f)
        {
            if (Instance == null || Instance.DoorOutside == null) return;
            // With no question, visitor id x gives voice_x_default.
            string key = "voice_" + visitorId + "_" + (questionId ?? "default");
            if (Sfx.Pick(key, "") == "") return;
            Sfx.PlayAt(key, Instance.DoorOutside.position + Vector3.up * 1.5f, volume, 1f, 25f, 2600f);
        }
    }
}
