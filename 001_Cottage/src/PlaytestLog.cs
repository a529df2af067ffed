/*
 * Times each door visit in the current night and appends one semicolon-separated row per resolved
 * visit to a CSV file in the persistent data folder. Update follows whichever NightState the
 * NightRunner holds, moving its VisitStarted and VisitResolved handlers onto a new state when it
 * changes. Between a visit's first knock and its resolution, Update counts the seconds since the
 * knock, the time until the player first comes within the door radius, the total time spent there,
 * and the moment the breath was first seen. OnVisit resets these counters, and OnResolved turns
 * them and the visit's own data into a row for Write.
 */
using System.Text;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Makes player tests legible. One CSV line per door encounter, collected automatically:
    /// the choice, the outcome from the RULES, and everything around it — how long they stood
    /// at the threshold before deciding, and how long they waited while it knocked.
    /// </summary>
    public sealed class PlaytestLog : MonoBehaviour
    {
        /// <summary>
        /// The most recent row, from a visit or from the next-night wish; null until one is
        /// recorded.
        /// </summary>
        public string LastLine { get; private set; }

        private Transform player;
        private Transform door;
        private NightState watched;
        private DoorEncounter visit;
        /// <summary>
        /// -1 means the current visit has not knocked yet, and Update counts nothing until the
        /// Knocked handler sets it to 0.
        /// </summary>
        private float sinceKnock = -1f;
        /// <summary>
        /// Seconds from the first knock to the first entry into the radius; it stays -1 if the
        /// player never came near, and F writes that as an empty field.
        /// </summary>
        private float toDoor = -1f;
        private float atDoor;
        private float windowSeconds;
        private bool scraped;
        private bool salt;
        private bool curtains;
        private int visitIndex;
        /// <summary>
        /// Set once in Start and written first in every row, so the rows of one run share a key.
        /// </summary>
        private string session;

        public static string FilePath =>
            System.IO.Path.Combine(Application.persistentDataPath, "playtest_log.csv");

        // When set, nothing is written.
        public static bool Suppress;

        /// <summary>
        /// Compared with a strict greater-than, so exactly 10 s at the door is logged as "no".
        /// </summary>
        public const float HesitationThreshold = 10f;

        /// <summary>"At the threshold" is a radius, not a door-contact test.</summary>
        public float NearDoorDistance = 2.2f;

        private void Start()
        {
            // Local time to the second, so two runs started in the same second share a session
            // key.
            session = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            if (GameFlow.Instance != null) player = GameFlow.Instance.Player;
            var dInteract = Object.FindFirstObjectByType<DoorInteractable>();
            // Distance is measured from the hinge when one is set, otherwise from the interactable
            // itself.
            if (dInteract != null) door = dInteract.Hinge != null ? dInteract.Hinge : dInteract.transform;
        }

        /// <summary>Next night's wish, as a row of its own.</summary>
        public void RecordWantsNextNight(bool yes)
        {
            // The answer goes in the fifth field, under the decision column, and the visit-only
            // fields stay empty.
            LastLine = session + ";next_night;;;" + (yes ? "yes" : "no") + ";;;;;;;;;;;;;" + Loc.Language + ";" + (GameSettings.CalmWinter ? "calm" : "normal");
            Write(LastLine);
        }

        private void Update()
        {
            var night = NightRunner.Instance;
            var current = night != null ? night.State : null;
            // Compared by reference, so a fresh NightState is picked up and the old one's events
            // stop calling in here.
            if (!ReferenceEquals(current, watched))
            {
                if (watched != null)
                {
                    watched.VisitStarted -= OnVisit;
                    watched.VisitResolved -= OnResolved;
                }
                watched = current;
                if (watched != null)
                {
                    watched.VisitStarted += OnVisit;
                    watched.VisitResolved += OnResolved;
                }
            }

            // Nothing is timed between visits or before the first knock.
            if (visit == null || sinceKnock < 0f) return;
            // Unscaled, so the counts keep running while Time.timeScale is changed or zero.
            float dt = Time.unscaledDeltaTime;
            sinceKnock += dt;
            if (player != null && door != null)
            {
                var d = player.position - door.position;
                // Only floor distance counts; the player's height does not.
                d.y = 0f;
                if (d.sqrMagnitude < NearDoorDistance * NearDoorDistance)
                {
                    // Only the first entry is kept, but atDoor keeps adding every frame spent
                    // inside.
                    if (toDoor < 0f) toDoor = sinceKnock;
                    atDoor += dt;
                }
            }
            // The first time the breath was seen; stays -1 if it never was.
            if (visit.ObservedBreath && !scraped) { scraped = true; windowSeconds = sinceKnock; }
            // Captured every frame only while unresolved, so the row shows salt and curtains as
            // they stood just before resolution.
            if (!visit.Resolved)
            {
                salt = visit.SaltLine;
                curtains = watched != null && watched.CurtainsDrawn;
            }
        }

        private void OnVisit(DoorEncounter e)
        {
            visit = e;
            visitIndex++;
            sinceKnock = -1f;
            toDoor = -1f;
            atDoor = 0f;
            windowSeconds = -1f;
            scraped = false;
            // Only the first knock starts the clock; later knocks leave it running.
            e.Knocked += _ => { if (sinceKnock < 0f) sinceKnock = 0f; };
        }

        private void OnResolved(DoorEncounter e)
        {
            // A resolution for any visit other than the tracked one writes nothing.
            if (!ReferenceEquals(e, visit)) return;
            var sb = new StringBuilder();
            // Field order must match the header in Write. pushed_on_door is "yes" only when the
            // door was opened to a creature whose PushSeconds is above zero.
            sb.Append(session).Append(';')
              .Append(visitIndex).Append(';')
              .Append(e.Visitor.Id).Append(';')
              .Append(e.Visitor.IsHuman ? "human" : "creature").Append(';')
              .Append(e.Decision).Append(';')
              .Append(e.Outcome).Append(';')
              .Append(F(toDoor)).Append(';')
              .Append(F(atDoor)).Append(';')
              .Append(atDoor > HesitationThreshold ? "yes" : "no").Append(';')
              .Append(e.QuestionsAsked).Append(';')
              .Append(F(windowSeconds)).Append(';')
              .Append(e.ObservedShadow ? "yes" : "no").Append(';')
              .Append(e.KnockCount).Append(';')
              // Salt and curtains as they were before the visit resolved.
              .Append(salt ? "yes" : "no").Append(';')
              .Append(curtains ? "yes" : "no").Append(';')
              .Append(e.Decision == Decision.Open && !e.Visitor.IsHuman && e.Visitor.PushSeconds > 0f ? "yes" : "no").Append(';')
              .Append(e.DoorForced ? "yes" : "no").Append(';')
              .Append(Loc.Language).Append(';')
              .Append(GameSettings.CalmWinter ? "calm" : "normal");
            LastLine = sb.ToString();
            // Clearing the visit stops Update's timing until the next OnVisit.
            visit = null;
            Write(LastLine);
        }

        private void Write(string line)
        {
            // Batch runs and suppressed sessions write nothing.
            if (Application.isBatchMode || Suppress) return;
            try
            {
                // The header is written only when this append creates the file.
                bool fresh = !System.IO.File.Exists(FilePath);
                // Opened in append mode and closed again for every row; any IO error is logged as
                // a warning and the row is lost.
                using (var w = new System.IO.StreamWriter(FilePath, true, Encoding.UTF8))
                {
                    if (fresh) w.WriteLine("session;visit;visitor;kind;decision;outcome;s_knock_to_door;s_at_door;hesitated_10s;questions;s_knock_to_window;lamp_shadow;knocks;salt_on_threshold;curtains_drawn;pushed_on_door;door_forced;language;mode");
                    w.WriteLine(line);
                }
            }
            catch (System.Exception ex) { Debug.LogWarning("[Cottage] Playtest log not written: " + ex.Message); }
        }

        /// <summary>
        /// A negative value (the -1 marker) becomes an empty field; invariant culture keeps a dot
        /// decimal, so 3.46 is written as "3.5".
        /// </summary>
        private static string F(float s) => s < 0f ? "" : s.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
    }
}
