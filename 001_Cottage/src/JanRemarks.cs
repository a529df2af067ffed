/*
 * Watches the night state each frame and turns what it finds into spoken subtitle lines, which are
 * also written to the journal. Update bails out unless a night is running and unpaused. It then
 * gathers flags (open window, uncovered mirror, halted clock, rumpled bed, faded chalk, stove,
 * wood, lamp) and tries them in a fixed priority order, stopping at the first line spoken. Held
 * times each keyed condition, Stage turns that time into a vague line and later a closer one, and
 * Remind repeats a line behind a per-key cooldown. Every line goes through Say, which pushes back
 * the shared nextAny so remarks are at least Gap seconds apart.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Jan voices what he notices, two stages: a vague feeling, then the concrete cause. The
    /// cadence doubles as the tutor – the cold stove gets spoken before the thermometer red does.
    /// </summary>
    public sealed class JanRemarks : MonoBehaviour
    {
        /// <summary>
        /// The loose gust target already remarked on; it is cleared once nothing is loose, so the
        /// same target is spoken of again if it comes loose later.
        /// </summary>
        GustTarget lastLoose;
        /// <summary>Which of the window panes is open, said as a direction instead of "somewhere".</summary>
        string DraughtLine()
        {
            var dir = AmbientDirector.Instance;
            if (gusts == null || dir == null || dir.House == null) return "That draught – a window is open somewhere.";
            // Only the first open target that maps to a known room, or to upstairs, is named; a
            // target whose room matches no case falls through to the next one, and the generic
            // line is the fallback.
            foreach (var g in gusts)
            {
                if (g == null || g.State != GustTarget.Status.Open) continue;
                // Works in the house's local space, so the height and room tests do not depend on
                // where the house sits in the world.
                var lp = dir.House.InverseTransformPoint(g.transform.position);
                // The point is pulled at most 0.7 units toward (7.5, y, 4.8), keeping its height,
                // before the room lookup; a point 3 units off on x ends up 2.3 away.
                lp = Vector3.MoveTowards(lp, new Vector3(7.5f, lp.y, 4.8f), 0.7f);
                // A local height over 2.2 counts as upstairs and is checked before any room name.
                if (lp.y > 2.2f) return "That draught comes from upstairs. A window is open up there.";
                switch (GameJournal.RoomAt(lp))
                {
                    case "Dílna": return "That draught comes from the workshop. The window there is open.";
                    case "Komora": return "That draught comes from the store room. The window there is open.";
                    case "Síň": return "That draught comes from the hall. A door or a window there is open.";
                    case "Obývák": return "That draught comes from the living room. A window there is open.";
                    case "Kuchyň": return "That draught comes from the kitchen. The window there is open.";
                    case "Ložnice": return "That draught comes from the bedroom. The window there is open.";
                }
            }
            return "That draught – a window is open somewhere.";
        }
        /// <summary>
        /// Minimum seconds between any two remarks, enforced through Say.
        /// </summary>
        public float Gap = 28f;
        /// <summary>
        /// No remark may start before this time; it is negative until the first night frame, when
        /// Update sets it 45 seconds ahead.
        /// </summary>
        float nextAny = -1f;
        /// <summary>
        /// Per key, the Time.time at which the condition started holding.
        /// </summary>
        readonly Dictionary<string, float> since = new Dictionary<string, float>();
        /// <summary>
        /// Per key, how many lines have been spoken; Held clears the count when the condition
        /// drops, so Stage starts over at the vague line.
        /// </summary>
        readonly Dictionary<string, int> said = new Dictionary<string, int>();
        /// <summary>
        /// Per key, the Time.time until which Remind stays silent.
        /// </summary>
        readonly Dictionary<string, float> cool = new Dictionary<string, float>();
        readonly List<MirrorCloth> mirrors = new List<MirrorCloth>();
        GrandmaBed bed;
        ChalkMark chalk;
        GustTarget[] gusts;

        void Start()
        {
            mirrors.AddRange(FindObjectsByType<MirrorCloth>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            bed = FindFirstObjectByType<GrandmaBed>();
            chalk = FindFirstObjectByType<ChalkMark>();
            gusts = FindObjectsByType<GustTarget>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        }

        /// <summary>Seconds the condition has held; &lt;0 = not holding. The timer drops when it stops.</summary>
        float Held(string key, bool on)
        {
            // A false condition forgets both its start time and its spoken count.
            if (!on) { since.Remove(key); said.Remove(key); return -1f; }
            // The first true call starts the timer and reports zero held seconds.
            if (!since.TryGetValue(key, out var t)) { since[key] = Time.time; return 0f; }
            return Time.time - t;
        }

        int Said(string key) => said.TryGetValue(key, out var n) ? n : 0;

        bool Stage(string key, bool on, float first, float second, string vague, string closer)
        {
            float held = Held(key, on);
            if (held < 0) return false;
            int n = Said(key);
            // For the clock (20, 45), the vague line comes once it has been halted for 20 s and
            // the closer at 65 s. Nothing further is said while it keeps holding, and with a null
            // closer it stops after the vague line.
            if (n == 0 && held >= first) { Say(key, vague); return true; }
            if (n == 1 && closer != null && held >= first + second) { Say(key, closer); return true; }
            return false;
        }

        /// <summary>A level you can walk away from and come back to still low: cold, held. Cooldown per key.</summary>
        bool Remind(string key, bool on, float cooldown, string line)
        {
            if (!on) return false;
            // The line stays silent while its cooldown runs. Once the cooldown ends, it repeats as
            // long as the condition is on, however long it has held.
            if (cool.TryGetValue(key, out var t) && Time.time < t) return false;
            cool[key] = Time.time + cooldown;
            Say(key, line);
            return true;
        }

        void Say(string key, string line)
        {
            // This count is what moves Stage from the vague line to the closer one.
            said[key] = Said(key) + 1;
            // A line under any key delays every other remark by Gap.
            nextAny = Time.time + Gap;
            Subtitles.Show(line, 4.5f);
            GameJournal.Note("Jan si všiml: " + line);
        }

        void Update()
        {
            var runner = NightRunner.Instance;
            var flow = GameFlow.Instance;
            if (runner == null || runner.State == null || !runner.Running || runner.State.Over) return;
            if (flow == null || flow.State != FlowState.Night || flow.Paused) return;
            var ns = runner.State;
            // The first remark of a night cannot come sooner than 45 seconds in.
            if (nextAny < 0f) nextAny = Time.time + 45f;

            bool open = ns.Heat.OpenWindows > 0;
            var gustManager = GustManager.Instance;
            var loose = gustManager != null ? gustManager.LooseTarget : null;

            bool hasMirror = false;
            foreach (var m in mirrors) if (m != null && !m.Covered) { hasMirror = true; break; }
            bool clockHalted = ns.Clock.Halted;
            bool wrinkled = bed != null && bed.Rumpled;
            bool faded = chalk != null && chalk.Faded;

            // While Jan is busy (an event running, asleep, at the door, notebook open) or inside
            // the gap, the timers keep running. A Stage whose threshold passed in the meantime
            // speaks on the first free frame.
            if (ns.Current != null || BedInteractable.Asleep || DoorInteractable.AtDoor || Notebook.Instance != null && Notebook.Instance.IsOpen || Time.time < nextAny)
            {
                Held("open", open); Held("mirror", hasMirror); Held("clock", clockHalted);
                Held("bed", wrinkled); Held("chalk", faded);
                // Feeding Held the current values on busy frames also drops the timers of
                // conditions that stopped meanwhile.
                Held("lamp full", ns.Light.LampLit && !ns.Light.Dimmed);
                return;
            }

            // The draught has top priority; every return below means at most one remark per frame,
            // and later checks wait their turn.
            if (Stage("open", open, 10f, 18f, "It's gone cold in here. Something's open.", DraughtLine())) return;
            // The forced window creaks the whole way open before Jan drags it shut – that noise carries.
            if (loose != null && loose != lastLoose && runner.Player != null && Vector3.Distance(runner.Player.position, loose.transform.position) < 9f)
            {
                // This is said only while the player is within 9 units, and once per loose target.
                lastLoose = loose; Say("loose", "Something's rattling. A latch?"); return;
            }
            if (loose == null) lastLoose = null;
            if (Stage("clock", clockHalted, 20f, 45f, "It's too quiet.", "The clock. I can't hear the clock.")) return;
            if (Stage("mirror", hasMirror, 25f, 50f, "Something isn't right.", "I feel watched. As if from a mirror.")) return;
            if (Stage("bed", wrinkled, 30f, 60f, "Something's different. I don't know what.", "Her bed. Did something creak in her room?")) return;
            if (Stage("chalk", faded, 30f, 60f, "The door feels wrong tonight.", "The chalk over the door – it's fading.")) return;

            var h = ns.Heat;
            // From here on the checks are level conditions with cooldowns; the embers line only
            // applies when a log is at hand to put in.
            if (Remind("embers", h.HasEmbers && ns.Supplies.Logs > 0, 150f, "Only embers left. A log, quickly.")) return;
            // Below 0.22 body warmth and away from the stove, this warning repeats every 40 s.
            if (Remind("freezing", h.BodyWarmth < 0.22f && !runner.PlayerNearStove, 40f, "I can't feel my feet. To the stove, now, or I won't get up again.")) return;
            bool stoveCold = !h.Burning && !h.HasEmbers;
            if (Remind("cold stove, wood", stoveCold && ns.Supplies.Logs > 0, 90f, "The stove is cold and the logs lie right beside it. Put one in and strike a match.")) return;
            if (Remind("cold stove", stoveCold && ns.Supplies.Logs == 0, 150f, "The stove has gone cold.")) return;
            // noWood counts logs at hand, in the stove and carried. The woodpile then picks which
            // of the next two lines applies, and the outdoor one is held back while the player is
            // already outside.
            bool noWood = ns.Supplies.Logs == 0 && h.LogsInStove == 0 && WoodStoreInteractable.Carrying == 0;
            if (Remind("no wood", noWood && ns.Supplies.Woodpile > 0, 220f, "No wood by the stove. There's more in the store room.")) return;
            if (Remind("no wood at all", noWood && ns.Supplies.Woodpile <= 0 && !flow.PlayerOutside, 200f, "Not a log left in the house. The stack is out front, by the axe. Lift the bar and be quick.")) return;

            // He can do the arithmetic himself – better he volunteers the wick than a gauge shows it.
            if (!keroseneSaid && ns.Light.LampLit && ns.Supplies.KeroseneSeconds < 90f)
            { keroseneSaid = true; Say("kerosene", "The lamp's nearly dry. Turn the wick down (F / X)."); return; }
            // Seconds the lamp has burned undimmed. The wick hint needs over 120 s of that and at
            // least 90 s of kerosene, so it cannot fire in the same frame as the nearly-dry line.
            var full = Held("lamp full", ns.Light.LampLit && !ns.Light.Dimmed);
            if (!wickSaid && full > 120f && ns.Supplies.KeroseneSeconds >= 90f)
            { wickSaid = true; Say("wick", "No need to burn the lamp this bright. Wick down (F / X) and the kerosene lasts the night."); return; }
            var pan = FumigationPan.Instance;
            // Fires once, from clock hour 21.5 up to the pan's deadline, and only while the pan is
            // not done, not missed and not being carried.
            if (!fumigationSaid && pan != null && !pan.Done && !pan.Missed && !pan.Carrying && ns.Clock.Hour >= 21.5f && ns.Clock.Hour < pan.DeadlineHour)
            { fumigationSaid = true; Say("fumigation", "Her juniper. She smoked the rooms before eleven."); return; }
            // The lowest priority is mild cold under 0.4 warmth, repeated every two minutes.
            Remind("body cold", h.BodyWarmth < 0.4f, 120f, "My hands are numb. I need the stove, or tea.");
        }

        /// <summary>
        /// One-shot flags for the kerosene, wick and fumigation lines; they stay set for the
        /// component's lifetime.
        /// </summary>
        bool keroseneSaid, fumigationSaid, wickSaid;
    }
}
