/*
 * Writes a timestamped plain-text playtest log, with one new file per run named by local start
 * time. Start opens the file and subscribes to PlayerInteractor.Used. Each Update then logs
 * game-state changes, re-subscribes to whichever NightState NightRunner currently holds, logs room
 * changes, reports apparent stuck movement and writes periodic status snapshots. OnDestroy
 * detaches every handler and closes the file. Every line goes through Write, which adds real
 * seconds since startup and the in-game hour, and does nothing while the writer is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Playtest method: write down what the player does and what the game tells them at the same time.
    ///
    /// One line whenever the player uses something, walks into a new room, a visit starts or ends, dawn
    /// comes or the game state changes, plus a status line every few seconds, all stamped with the time
    /// since start and the in-game hour. The tester shares the newest journal_*.txt file in
    /// persistentDataPath/journal.
    ///
    /// Written in Czech as plain text, so it can be read with any text editor.
    /// </summary>
    public sealed class GameJournal : MonoBehaviour
    {
        public static string Dir => Path.Combine(Application.persistentDataPath, "journal");

        public string FilePath { get; private set; }

        /// <summary>
        /// Seconds of unscaled time between snapshot lines.
        /// </summary>
        public float Interval = 10f;

        Transform house;
        Transform player;
        CharacterController cc;
        FirstPersonController fpc;

        /// <summary>
        /// The NightState whose events are currently subscribed, kept so its handlers can be
        /// removed when NightRunner switches to another state or to none.
        /// </summary>
        NightState watched;
        float nextLine;
        float pushTime;       // how long the movement keys have been held while the character has not moved
        /// <summary>
        /// Starts below zero so the first stuck report is not held back by the four-second spacing.
        /// </summary>
        float lastStuckLog = -10f;
        Vector3 pushStart;
        string lastRoom;
        /// <summary>
        /// Starts at -1 so that, unless FlowState defines -1, the first Update that has a GameFlow
        /// logs its current state.
        /// </summary>
        FlowState lastFlow = (FlowState)(-1);

        StreamWriter writer;

        void Start()
        {
            // Disabling the component stops Update, and Note skips disabled instances, so nothing
            // is written.
            if (PlaytestLog.Suppress) { enabled = false; return; }
            try
            {
                Directory.CreateDirectory(Dir);
                FilePath = Path.Combine(Dir, $"journal_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.txt");
                // AutoFlush puts each line on disk at once, so the file keeps everything written
                // before a crash; UTF8Encoding(false) writes no byte-order mark.
                writer = new StreamWriter(FilePath, false, new UTF8Encoding(false)) { AutoFlush = true };
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[Cottage] Game journal off: {ex.Message}");
                // On failure the writer stays null and the component is disabled, so Write and
                // Note stay silent.
                enabled = false;
                return;
            }

            var cottage = GameObject.Find("Cottage");
            house = cottage != null ? cottage.transform : null;
            // Without a player, Update still tracks flow and night events but returns before the
            // room, stuck and snapshot checks.
            if (GameFlow.Instance != null) player = GameFlow.Instance.Player;
            if (player != null)
            {
                cc = player.GetComponent<CharacterController>();
                fpc = player.GetComponent<FirstPersonController>();
            }

            PlayerInteractor.Used += OnUsed;
            Write($"Začátek záznamu {DateTime.Now:d. M. yyyy H:mm} · verze {Application.version} · jazyk {Loc.Language}" +
                  (GameSettings.CalmWinter ? " · Klidná zima" : ""));
        }

        void OnDestroy()
        {
            PlayerInteractor.Used -= OnUsed;
            if (watched != null)
            {
                watched.VisitStarted -= OnVisit;
                watched.VisitResolved -= OnResolved;
                watched.Dawn -= OnDawn;
            }
            if (writer != null)
            {
                // The closing line is written before Dispose, because Write returns early once the
                // writer is null.
                Write("Konec záznamu.");
                writer.Dispose();
                writer = null;
            }
        }

        void Write(string text)
        {
            if (writer == null) return;
            NightRunner run = NightRunner.Instance;
            // Shows "--:--" whenever no night is running.
            string clock = run != null && run.State != null ? Clock(run.State.Clock.Hour) : "--:--";
            // The seconds are rounded and right-aligned in seven characters, so the lines stay in
            // columns.
            writer.WriteLine($"[{Time.realtimeSinceStartup,7:0}s {clock}] {text}");
        }

        static string Clock(float h)
        {
            // Wraps any hour into [0, 24): 25.5 becomes 1.5 and gives "01:30", while -1 becomes
            // 23.
            h = (h % 24f + 24f) % 24f;
            // Minutes are truncated, not rounded, so 7.999 gives "07:59".
            int hh = (int)h, mm = (int)((h - hh) * 60f);
            return $"{hh:00}:{mm:00}";
        }

        void Update()
        {
            GameFlow flow = GameFlow.Instance;
            if (flow != null && flow.State != lastFlow)
            {
                lastFlow = flow.State;
                NightState s = NightRunner.Instance != null ? NightRunner.Instance.State : null;
                // The reason and the body and nerve values are added only when the new state is
                // Failed and a night state exists.
                string detail = lastFlow == FlowState.Failed && s != null
                    ? $" · důvod: {s.FailReason} (tělo {s.Heat.BodyWarmth:0.00}, nervy {s.Sanity.Value:0.00})"
                    : "";
                Write($"Stav hry: {lastFlow} · jazyk {Loc.Language}{detail}");

                // The drain report is written while the night's state is still there.
                if (lastFlow == FlowState.Failed || lastFlow == FlowState.Morning)
                    if (s != null)
                        foreach (string l in DrainReport.JournalLines(s))
                            Write(l);
            }

            var run = NightRunner.Instance;
            NightState state = run != null ? run.State : null;
            // Comparing references catches both a new night starting and the night state being
            // cleared.
            if (state != watched)
            {
                if (watched != null)
                {
                    watched.VisitStarted -= OnVisit;
                    watched.VisitResolved -= OnResolved;
                    watched.Dawn -= OnDawn;
                }
                watched = state;
                if (watched != null)
                {
                    watched.VisitStarted += OnVisit;
                    watched.VisitResolved += OnResolved;
                    watched.Dawn += OnDawn;
                }
            }

            if (player == null) return;

            string room = Room(out Vector3 local);
            // lastRoom starts null, so the first frame with a player logs the starting room.
            if (room != lastRoom) { Write($"→ {room}"); lastRoom = room; }

            // If movement input is held during the night but the character is not getting anywhere, say so,
            // with where they are and which colliders are around them.
            bool playing = flow != null && flow.State == FlowState.Night
                && !FirstPersonController.InputBlocked
                && !FirstPersonController.MoveBlocked
                && (Notebook.Instance == null || !Notebook.Instance.IsOpen)
                && !flow.Paused;
            // A squared magnitude above 0.25 means the movement input is longer than 0.5.
            bool held = playing && Controls.Move.sqrMagnitude > 0.25f;

            if (held)
            {
                // pushTime is zero at the start of each held stretch, so the starting position is
                // taken only then.
                if (pushTime <= 0f) pushStart = player.position;
                pushTime += Time.unscaledDeltaTime;

                Vector3 flat = player.position - pushStart;
                flat.y = 0f;

                // Small jitter does not count; what matters is whether they are GETTING anywhere.
                if (flat.magnitude > 0.25f)
                {
                    // Resetting here makes the next frame take a fresh starting position, so only
                    // a lack of progress from that point counts.
                    pushTime = 0f;
                }
                else if (pushTime > 1.2f && Time.realtimeSinceStartup - lastStuckLog > 4f)
                {
                    lastStuckLog = Time.realtimeSinceStartup;
                    // Lists the distinct names of non-trigger colliders on all layers within a
                    // 0.55 m capsule from 0.3 m to 1.5 m above the player's position, leaving out
                    // the player and its children.
                    string blockers = string.Join(", ", Physics.OverlapCapsule(
                            player.position + Vector3.up * 0.3f,
                            player.position + Vector3.up * 1.5f,
                            0.55f, ~0, QueryTriggerInteraction.Ignore)
                        .Where(c => c.transform != player && !c.transform.IsChildOf(player))
                        .Select(c => c.name)
                        .Distinct());
                    Write(
                        $"ZASEKNUTÍ? Tlačí se dopředu {pushTime:0.0} s a nehne se – {Where()}" +
                        $" · kolem: {blockers}");
                    // Restarts the count, so a player who stays stuck is reported again only after
                    // another 1.2 s and the 4 s spacing.
                    pushTime = 0f;
                }
            }
            else pushTime = 0f;

            // nextLine starts at zero, so the first eligible frame writes a snapshot at once.
            // Outside Night and Morning it is not advanced, so a snapshot follows as soon as play
            // returns to either state.
            if (Time.unscaledTime >= nextLine)
            {
                if (flow == null || flow.State == FlowState.Night || flow.State == FlowState.Morning)
                {
                    nextLine = Time.unscaledTime + Interval;
                    Write(Snapshot(state));
                }
            }
        }

        string Where()
        {
            string room = Room(out Vector3 local);
            return $"{room} (x {local.x:0.0}, z {local.z:0.0}, výška {local.y:0.00})";
        }

        string Room(out Vector3 local)
        {
            // Without the house object, world coordinates are used as if they were house-local.
            local = house != null ? house.InverseTransformPoint(player.position) : player.position;
            return RoomAt(local);
        }

        /// <summary>Which named room a position local to the house is in.</summary>
        public static string RoomAt(Vector3 local)
        {
            // Worked example: (7, 0, 2) lies inside the 15 × 9.6 footprint with a height between
            // -0.5 and 2.2, and x falls between 6.05 and 8.4, so the result is "Síň". At x 3, z
            // 4.5 the result is "schody" at height 0.3 and "u schodů" at height 0.1.
            float x = local.x, z = local.z, y = local.y;
            // The footprint check comes first, then the height decides cellar, attic and upper floor.
            if (x < 0f || x > 15f || z < 0f || z > 9.6f) return "venku";
            if (y < -0.5f) return "sklep";
            if (y > 4.5f) return "půda";
            if (y > 2.2f)
            {
                if (x < 6.05f) return "patro – schodiště a letní kout";
                if (x < 11.45f) return "patro – prostřední místnost";
                return "patro – zimní pokoj";
            }
            if (x < 6.05f)
            {
                if (z < 3.85f) return "Dílna";
                // On the stairs themselves once the player is above the floor.
                if (z < 5.75f && x > 2f) return y > 0.15f ? "schody" : "u schodů";
                return "Komora";
            }
            if (x < 8.4f) return "Síň";
            if (z > 3.95f) return "Obývák";
            return x < 11.45f ? "Kuchyň" : "Ložnice";
        }

        string Snapshot(NightState s)
        {
            var sb = new StringBuilder();
            sb.Append(Where());

            if (fpc != null && fpc.Head != null)
            {
                // north = away from the door, so an arrow points where they heard something
                float yaw = player.eulerAngles.y - (house != null ? house.eulerAngles.y : 0f);
                sb.Append(" · dívá se " + Compass(yaw));
            }

            var f = PlayerInteractor.Focus;
            if (f != null && f.Prompt != null) sb.Append($" · míří na „{f.Prompt}“");

            var lamp = LampInteractable.Instance;
            if (lamp != null && lamp.Carried) sb.Append(" · lampa v ruce");
            // Czech wording, so no plural form is chosen by count.
            if (WoodStoreInteractable.Carrying > 0) sb.Append($" · nese {WoodStoreInteractable.Carrying} polena");
            if (fpc != null && fpc.Crouched) sb.Append(" · přikrčený");
            if (DoorInteractable.AtDoor) sb.Append(" · u dveří");
            if (Notebook.Instance != null && Notebook.Instance.IsOpen) sb.Append(" · čte sešit");
            if (BedInteractable.Asleep) sb.Append(" · spí");
            if (GameFlow.Instance != null && GameFlow.Instance.Paused) sb.Append(" · pauza");

            if (s != null)
            {
                sb.Append($" · tělo {s.Heat.BodyWarmth:0.00}, nervy {s.Sanity.Value:0.00}, místnost {s.Heat.RoomTemp:0} °C");
                if (s.Heat.OpenWindows > 0) sb.Append($" · otevřeno: {s.Heat.OpenWindows}");
                sb.Append(s.Heat.Burning ? $" · kamna hoří ({s.Heat.LogsInStove} v kamnech)" :
                    s.Heat.HasEmbers ? " · kamna žhnou" : " · kamna studená");
                sb.Append($" · polena {s.Supplies.Logs}, sirky {s.Supplies.Matches}, petrolej {s.Supplies.KeroseneSeconds:0} s");
                sb.Append(!s.Light.LampLit ? " · lampa zhasnutá" : s.Light.Dimmed ? " · lampa ztlumená" : " · lampa svítí");
                if (s.Current != null) sb.Append($" · u dveří: {s.Current.Visitor.Id} ({s.Current.Phase})");
            }
            return sb.ToString();
        }

        static string Compass(float yaw)
        {
            string[] dirs = { "dozadu (sever)", "na severovýchod", "na východ", "na jihovýchod",
                              "ke vchodu (jih)", "na jihozápad", "na západ", "na severozápad" };
            // Rounds to the nearest 45° sector after wrapping into [0, 360): -30 becomes 330,
            // gives index 7 and "na severozápad", while 350 rounds to 8 and wraps to 0.
            int i = Mathf.RoundToInt(((yaw % 360f + 360f) % 360f) / 45f) % 8;
            return dirs[i];
        }

        void OnUsed(Interactable what, string prompt) => Write($"Použil: „{prompt}“ ({what.name}) – {Where()}");
        void OnVisit(DoorEncounter e) => Write($"Návštěva začíná: {e.Visitor.Id}");
        void OnResolved(DoorEncounter e) => Write($"Návštěva skončila: {e.Visitor.Id} → {e.Outcome}");
        void OnDawn() => Write("Svítá.");

        /// <summary>For other scripts that want to leave a line. Does nothing when no journal is running.</summary>
        public static void Note(string text)
        {
            // Searches the scene on every call and writes only through an enabled instance.
            var j = FindFirstObjectByType<GameJournal>();
            if (j != null && j.enabled) j.Write(text);
        }
    }
}
