/*
 * Runs at most one disturbance in the house at a time while a night is running. Update waits for a
 * scheduled moment, picks a kind that suits where the player stands and which night it is, and
 * starts it with Begin. Run then drives that event every frame until the player reaches it,
 * Resolve is called, or it times out. End stops the radio audio and puts the chair back, then
 * either adds Relief to sanity and counts the event handled, or shocks sanity by Bite and counts
 * it ignored. Tempo.Demand is called when an event is scheduled to start and again when it ends,
 * unless it ends silently.
 */
using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    public sealed class HouseEvents : MonoBehaviour
    {
        public static HouseEvents Instance { get; private set; }

        public enum Kind { None, Steps, Radio, Chair, Hatch }
        /// <summary>
        /// None means no event is running; Update, Force and Resolve all check this before starting
        /// or ending one.
        /// </summary>
        public Kind Active { get; private set; }
        public int Started { get; private set; }
        public int Handled { get; private set; }
        public int Ignored { get; private set; }

        public Transform Radio, Chair, StairTop;
        public Transform[] StepEnds;
        public Vector3 ChairAxis = Vector3.right;
        public float FirstAfter = 85f;
        public Vector2 Every = new Vector2(70f, 115f);
        /// <summary>
        /// Added to sanity when an event is handled; Bite is the shock when one is left alone,
        /// halved on nights 1 and below.
        /// </summary>
        public float Relief = 0.025f;
        public float Bite = 0.06f;             // ignoring it

        /// <summary>
        /// Stays negative until the first running frame sets it, and is never reset after that.
        /// </summary>
        float nextEvent = -1f;
        /// <summary>
        /// startedAt is pushed forward while the event's clock is stopped, so now minus startedAt
        /// counts only live time; nextSound is the Time.time of the next sound.
        /// </summary>
        float startedAt, nextSound;
        /// <summary>
        /// Pick drops this kind from the choices so the same event does not come twice in a row,
        /// unless it is the only choice.
        /// </summary>
        Kind last = Kind.None;
        Transform stepEnd;
        Vector3 stepFrom;
        AudioSource staticLoop;
        bool voiceDone, hintSaid;
        Quaternion chairRest;
        float chairPhase;
        /// <summary>
        /// Static, so the clip is generated once and shared by every instance.
        /// </summary>
        static AudioClip staticClip;

        void Awake() { Instance = this; }

        void OnDestroy()
        {
            // Cleared only if it still points here, so a newer instance that replaced it is not
            // wiped.
            if (Instance == this) Instance = null;
        }

        NightState S => NightRunner.Instance ? NightRunner.Instance.State : null;

        void Update()
        {
            var runner = NightRunner.Instance;
            if (!runner || !runner.Running || runner.State == null || runner.State.Over)
            {
                // Any running event is dropped silently, with no counters, sanity change or
                // journal note.
                if (Active != Kind.None) End(handled: false, silent: true);
                return;
            }
            var s = runner.State;
            float now = Time.time;
            if (nextEvent < 0f) nextEvent = now + FirstAfter;

            if (Active != Kind.None) { Run(s, runner.Player, now); return; }

            if (now < nextEvent) return;
            // Asleep or Tempo refusing only postpones the event by 8 to 14 seconds and skips Pick.
            if (BedInteractable.Asleep || !Tempo.CanDemand(s))
            {
                nextEvent = now + Random.Range(8f, 14f);
                return;
            }
            // Past 90% of the night no new event starts, but this is checked again every 60 s.
            if (s.Clock.Progress > 0.9f) { nextEvent = now + 60f; return; }

            var k = Pick(s, runner.Player);
            if (k == Kind.None) { nextEvent = now + 20f; return; }
            Tempo.Demand();
            // The gap shrinks as the night goes on. At progress 0 the factor is 1.15, giving 80.5
            // to 132.25 s. At progress 0.9 it is 0.88, giving 61.6 to 101.2 s.
            nextEvent = now + Random.Range(Every.x, Every.y)
                            * Mathf.Lerp(1.15f, 0.85f, s.Clock.Progress);
            Begin(k, runner.Player);
        }

        Kind Pick(NightState s, Transform player)
        {
            var opts = new List<Kind>();
            // The player counts as upstairs from 0.6 below the stair top and up, and steps are
            // only offered when the player is below that.
            bool playerUp = player != null && StairTop != null
                          && player.position.y > StairTop.position.y - 0.6f;
            if (StepEnds != null && StepEnds.Length > 0 && !playerUp) opts.Add(Kind.Steps);
            if (Radio && !Near(player, Radio, 5f)) opts.Add(Kind.Radio);
            // The radio and the chair need the player at least 5 units away, and the chair only
            // comes from night 2.
            if (Chair && !Near(player, Chair, 5f) && s.Config.Night >= 2) opts.Add(Kind.Chair);

            var hatch = CellarHatch.Instance;
            var playerBelow = hatch != null && player != null
                              && player.position.y < hatch.transform.position.y - 0.6f;
            // The hatch must be closed and able to knock, the player must not be under it, the
            // night must be 3 or later, and the player must be at least 3 units away.
            if (hatch != null && !hatch.Open && hatch.CanKnock && !playerBelow
                && s.Config.Night >= 3 && !Near(player, hatch.transform, 3f))
                opts.Add(Kind.Hatch);

            // List.Remove does nothing when last is not in the list.
            if (opts.Count > 1) opts.Remove(last);
            return opts.Count > 0 ? opts[Random.Range(0, opts.Count)] : Kind.None;
        }

        /// <summary>Debug hook — fire a kind right now.</summary>
        public bool Force(Kind k)
        {
            var runner = NightRunner.Instance;
            // Skips the schedule, Tempo and the clock checks, and refuses only while an event is
            // already running.
            if (Active != Kind.None || k == Kind.None || runner == null || runner.State == null) return false;
            Begin(k, runner.Player);
            return true;
        }

        /// <summary>
        /// Returns false when either transform is missing, so with no player the distance filters
        /// in Pick never rule out a kind.
        /// </summary>
        static bool Near(Transform a, Transform b, float d)
            => a && b && Vector3.Distance(a.position, b.position) < d;

        void Begin(Kind k, Transform player)
        {
            // Setting nextSound to 0 makes the first sound of the event play on the first Run
            // frame.
            Active = k; last = k; startedAt = Time.time; nextSound = 0f;
            Started++; voiceDone = false;

            switch (k)
            {
                case Kind.Steps:
                    stepEnd = StepEnds[Random.Range(0, StepEnds.Length)];
                    // Without a StairTop, the walk starts 3 units along world x from the chosen
                    // end.
                    stepFrom = StairTop != null ? StairTop.position : stepEnd.position + Vector3.right * 3f;
                    Subtitles.Directional("Steps overhead. Slow, across the boards", stepEnd.position, 4f);
                    GameJournal.Note("Událost: kroky v patře.");
                    break;
                case Kind.Radio:
                    if (staticClip == null) staticClip = MakeStatic();
                    // A new AudioSource is added on each radio event and destroyed in End; it
                    // starts silent and Run fades it in.
                    staticLoop = Radio.gameObject.AddComponent<AudioSource>();
                    staticLoop.clip = staticClip;
                    staticLoop.loop = true;
                    staticLoop.spatialBlend = 1f;
                    staticLoop.rolloffMode = AudioRolloffMode.Linear;
                    staticLoop.minDistance = 1.5f; staticLoop.maxDistance = 22f;
                    staticLoop.volume = 0f;
                    staticLoop.Play();
                    Subtitles.Directional("A radio crackles somewhere upstairs", Radio.position, 4f);
                    GameJournal.Note("Událost: rádio v patře samo hraje.");
                    break;
                case Kind.Chair:
                    // The rest rotation is saved so the swing can be built on top of it and End
                    // can restore it.
                    chairRest = Chair.localRotation; chairPhase = 0f;
                    Subtitles.Directional("A slow creak upstairs. Back and forth", Chair.position, 4f);
                    GameJournal.Note("Událost: houpací křeslo se houpe.");
                    break;
                case Kind.Hatch:
                    Subtitles.Directional("Something knocks from under the floor", CellarHatch.Instance.transform.position, 4f);
                    GameJournal.Note("Událost: bouchání zespodu do poklopu.");
                    break;
            }
            BedInteractable.Startle();
        }

        void Run(NightState s, Transform player, float now)
        {
            // The event's clock stands still while a visitor is at the door
            // or the player is standing there.
            if (s.Current != null || DoorInteractable.AtDoor) startedAt += Time.deltaTime;
            float t = now - startedAt;
            // hintSaid is never reset, so this hint is shown at most once per component, only on
            // nights 2 and below, after 14 s.
            if (!hintSaid && s.Config.Night <= 2 && t > 14f && s.Current == null)
            {
                hintSaid = true;
                Subtitles.Show("That is inside the house. I should go and see to it.", 5f);
            }

            switch (Active)
            {
                case Kind.Steps:
                    if (now > nextSound)
                    {
                        // Tiptoe-light: small steps, measured march, pause, repeat.
                        float w = Mathf.PingPong(t / 14f, 1f);
                        // The last 2.5 s of each 9 s cycle is a pause; at t = 7, 7 % 9 is above
                        // 6.5, so nothing plays and the next check comes 2.4 s later.
                        bool pause = t % 9f > 6.5f;
                        nextSound = now + (pause ? 2.4f : Random.Range(0.62f, 0.78f));
                        if (!pause)
                            Sfx.PlayAt(Sfx.Variant("step_wood_", 5), Vector3.Lerp(stepFrom, stepEnd.position, w), 0.7f, Random.Range(0.72f, 0.82f), 22f, 1500f);
                    }
                    // The player reaches the spot within 2.6 units and under 1.2 in height, and
                    // then the event counts as handled.
                    if (player != null && Near(player, stepEnd, 2.6f)
                        && Mathf.Abs(player.position.y - stepEnd.position.y) < 1.2f)
                    {
                        // Shows the first child of the chosen end point, if it has one.
                        if (stepEnd.childCount > 0) stepEnd.GetChild(0).gameObject.SetActive(true);
                        Subtitles.Show("Nobody. Wet prints on the boards – small, bare – and they stop at the wall.", 6f);
                        End(handled: true);
                    }
                    else if (t > 85f)
                    {
                        Subtitles.Sound("The steps stop at the head of the stairs", 4f);
                        End(handled: false);
                    }
                    break;

                case Kind.Radio:
                    // Volume rises 0.2 per second, reaching 0.55 after 2.75 s.
                    if (staticLoop) staticLoop.volume = Mathf.MoveTowards(staticLoop.volume, 0.55f, Time.deltaTime * 0.2f);
                    // voiceDone, reset in Begin, lets the voice play once per radio event.
                    if (!voiceDone && t > 28f)
                    {
                        voiceDone = true;
                        Sfx.PlayAt("hejkal_jan", Radio.position, 0.5f, 0.8f, 20f, 1400f);
                        Subtitles.Directional("A voice in the static. It says your name", Radio.position, 4f);
                        s.Sanity.Shock(0.02f, SanityCause.Unseen);
                        BodyEffects.Spike(0.4f);
                    }
                    if (t > 80f)
                    {
                        Subtitles.Sound("The radio falls silent by itself", 4f);
                        End(handled: false);
                    }
                    break;

                case Kind.Chair:
                    chairPhase += Time.deltaTime * 2.6f;
                    // Swings up to 7 degrees either way about ChairAxis, on top of the rest
                    // rotation; at 2.6 rad/s one full swing takes about 2.42 s.
                    Chair.localRotation = Quaternion.AngleAxis(Mathf.Sin(chairPhase) * 7f, ChairAxis) * chairRest;
                    if (now > nextSound)
                    {
                        // π/2.6 is half a swing, so it creaks twice per swing, and the sign of the
                        // sine picks which creak plays.
                        nextSound = now + Mathf.PI / 2.6f;
                        Sfx.PlayAt(Mathf.Sin(chairPhase) > 0f ? "creak1" : "creak2", Chair.position, 0.5f, 0.75f, 20f, 1800f);
                    }
                    if (t > 80f)
                    {
                        Subtitles.Sound("The creaking upstairs stops", 4f);
                        End(handled: false);
                    }
                    break;

                case Kind.Hatch:
                    var h = CellarHatch.Instance;
                    // A hatch that is gone or already open ends the event silently, without
                    // counting it.
                    if (h == null || h.Open) { End(handled: true, silent: true); break; }
                    if (now > nextSound)
                    {
                        // Knocks speed up over time: 1.8 to 3.4 s apart at t = 0, and times 0.55
                        // (0.99 to 1.87 s) from t = 60 on, since Lerp clamps.
                        nextSound = now + Random.Range(1.8f, 3.4f) * Mathf.Lerp(1f, 0.55f, t / 60f);
                        Sfx.PlayAt(Sfx.Variant("knock_heavy_", 5), h.transform.position + Vector3.down * 0.2f, 0.9f, 0.6f, 24f, 1200f);
                        h.Bump();
                    }
                    if (t > 65f)
                    {
                        if (h.CanFlyOpen)
                        {
                            h.SetOpen(true);
                            s.Heat.ChillRoom(2f);
                            Subtitles.Show("The hatch flies open. Cold comes up out of the dark.", 5f);
                        }
                        else Subtitles.Sound("The knocking under the floor stops", 4f);
                        End(handled: false);
                    }
                    break;
            }
        }

        /// <summary>Player handled it — find out what it was.</summary>
        public void Resolve(Kind k)
        {
            // Calls for a kind that is not running are ignored; Steps gets no text but still ends
            // as handled.
            if (Active != k) return;
            switch (k)
            {
                case Kind.Radio:
                    Subtitles.Show("You turn the knob. It was off already. There are no batteries in it.", 6f); break;
                case Kind.Chair:
                    Subtitles.Show("You stop the chair with your hand. The seat is warm.", 5f); break;
                case Kind.Hatch:
                    Subtitles.Show("You stand on the hatch. One more knock, right under your feet. Then nothing.", 6f); break;
            }
            End(handled: true);
        }

        void End(bool handled, bool silent = false)
        {
            // The kind is kept before clearing so the chair restore and the journal note can use
            // it.
            var kind = Active;
            Active = Kind.None;
            if (staticLoop != null) { Destroy(staticLoop); staticLoop = null; }
            if (Chair != null && kind == Kind.Chair) Chair.localRotation = chairRest;
            // A silent end still frees the audio source and restores the chair, but skips
            // counters, sanity, journal and Tempo.
            if (silent) return;

            var s = S;
            if (handled)
            {
                Handled++;
                if (s != null) s.Sanity.Set(s.Sanity.Value + Relief);
                GameJournal.Note("Událost vyřízena: " + kind);
            }
            else
            {
                Ignored++;
                // The Bite is 0.03 on night 1 and below, 0.06 after that.
                if (s != null) s.Sanity.Shock(s.Config.Night <= 1 ? Bite * 0.5f : Bite, SanityCause.Unseen);
                BodyEffects.Spike(0.5f);
                GameJournal.Note("Událost nechána být: " + kind);
            }
            Tempo.Demand();
        }

        /// <summary>3 s of smoothed noise swelling slowly, with a wavering
        /// tone, mains hum and rare little clicks.</summary>
        static AudioClip MakeStatic()
        {
            // 66150 samples at 22050 Hz mono is exactly 3 s.
            const int N = 66150;
            var d = new float[N];
            // The fixed seed makes the clip the same on every run.
            var r = new System.Random(1987);
            float state = 0f;
            for (int i = 0; i < N; i++)
            {
                float t = i / 22050f;
                float w = (float)r.NextDouble() * 2f - 1f;
                // Easing toward each new random sample by 0.35 smooths the white noise.
                state = Mathf.Lerp(state, w, 0.35f);
                // About 0.2% of samples get a click between -0.8 and 0.8.
                float click = r.NextDouble() < 0.002 ? (float)r.NextDouble() * 1.6f - 0.8f : 0f;
                // A sine whose frequency term wavers between 640 and 1160 on a 3 s cycle.
                float dist = Mathf.Sin(2f * Mathf.PI * (900f + 260f * Mathf.Sin(2f * Mathf.PI * t / 3f)) * t) * 0.06f;
                float hum = Mathf.Sin(2f * Mathf.PI * 50f * t) * 0.05f;          // mains behind the line
                // The noise gain swells between 0.4 and 1.0 once per 3 s, the clip's length.
                float breathe = 0.7f + 0.3f * Mathf.Sin(2f * Mathf.PI * t / 3f);
                d[i] = (state * 0.5f * breathe + click + dist + hum) * 0.6f;
            }
            var c = AudioClip.Create("radio_static", N, 1, 22050, false);
            c.SetData(d, 0);
            return c;
        }
    }
}
