/*
 * Gives each night one task and adds Reward to sanity once that task is met. Update watches
 * NightRunner's state, and when a new NightState appears it calls Choose with that night's number.
 * Choose stores a text and a check delegate through Set. From then on Update polls the check each
 * frame until it passes, then rewards once and sets Done. Along the way it shows the task about
 * nine seconds after dusk and, once the clock passes 45%, gives one reminder after a random delay.
 * Packed and AllPacked read CleanupItem.All to judge the packing tasks.
 */
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Každá noc dostane jeden úkol; po jeho splnění dostane hráč odměnu do sanity.
    /// </summary>
    public sealed class NightGoal : MonoBehaviour
    {
        public static NightGoal Instance { get; private set; }

        /// <summary>Odměna za splněný úkol (přičte se k sanity).</summary>
        public float Reward = 0.12f;

        /// <summary>Co se má udělat. null, když úkol není.</summary>
        public string Text { get; private set; }
        public bool Done { get; private set; }

        private NightState state;
        private System.Func<bool> check;
        private int diaryAtDusk;
        private float announceAt = -1f;
        private float remindAt = -1f;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>
        /// True only when every requested name matches at least one CleanupItem and every item with
        /// that name is Done. A name with no item at all fails the check, while an empty argument
        /// list passes.
        /// </summary>
        private static bool Packed(params string[] names)
        {
            foreach (var wanted in names)
            {
                bool found = false;
                foreach (var f in CleanupItem.All)
                {
                    if (f == null || f.name != wanted) continue;
                    found = true;
                    if (!f.Done) return false;
                }
                if (!found) return false;
            }
            return true;
        }

        private static bool AllPacked()
        {
            // An empty CleanupItem list counts as not packed, so the final packing task cannot
            // complete with nothing registered.
            if (CleanupItem.All.Count == 0) return false;
            foreach (var f in CleanupItem.All) if (f != null && !f.Done) return false;
            return true;
        }

        private void Choose(int night)
        {
            var flow = GameFlow.Instance;
            var prog = flow != null ? flow.Progress : null;
            // The diary count at dusk is the baseline for night 4, whose task passes only once
            // DiaryPages rises above it.
            diaryAtDusk = prog != null ? prog.DiaryPages : 0;
            Text = null;
            check = null;
            Done = false;
            switch (night)
            {
                case 1:
                    Set("Tonight: start on her things – the shawl, the cups, the slippers – and carry them to the crate in the hall", () => Packed("CleanShawl", "CleanCups", "CleanSlippers"));
                    break;
                case 2:
                    Set("Tonight: take her coats off the hooks and go through the pockets", () => Packed("CleanCoats"));
                    break;
                case 3:
                    Set("Tonight: find out what is under the sacks in the store room", () =>
                    {
                        var p = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
                        return p != null && p.CellarVisited;
                    });
                    break;
                case 4:
                    Set("Tonight: her chest in the attic. Read what she wrote in 1958", () =>
                    {
                        var p = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
                        return p != null && p.DiaryPages > diaryAtDusk;
                    });
                    break;
                case 5:
                    Set("Tonight: her papers and her prayer book upstairs – pack them", () => Packed("CleanPapers", "CleanPrayerBook"));
                    break;
                case 6:
                    Set("Tonight: smoke every room with juniper before eleven, the way she did", () =>
                        FumigationPan.Instance != null && FumigationPan.Instance.Done);
                    break;
                // Night 7 and later, and also 0 or negative night numbers, fall through to the
                // final packing task.
                default:
                    Set("Tonight: the last of her things into the crate. Then keep the door shut until morning", AllPacked);
                    break;
            }
            // If the chosen task is already satisfied at dusk, it is replaced by packing whatever
            // is left. When everything is packed, the task is dropped entirely (Text null). For
            // example, on night 2 with the coats already packed but the cups not, the player gets
            // the "still left" task.
            if (check != null && check())
            {
                if (!AllPacked()) Set("Tonight: pack what is still left of her things", AllPacked);
                else { Text = null; check = null; }
            }
        }

        private void Set(string text, System.Func<bool> done)
        {
            Text = text;
            check = done;
        }

        void Update()
        {
            var runner = NightRunner.Instance;
            var flow = GameFlow.Instance;
            if (runner == null || runner.State == null || flow == null || flow.State != FlowState.Night) return;

            if (runner.State != state)
            {
                state = runner.State;
                Choose(state.Config.Night);
                // The announcement delay and the reminder reset are per night. The text goes into
                // the journal at once, although it is shown later.
                announceAt = Time.time + 9f;
                remindAt = -1f;
                if (Text != null) GameJournal.Note("Úkol noci: " + Text);
            }
            // Nothing more runs once the task is done or when there is none, and pausing also
            // stops the checks.
            if (Text == null || Done) return;
            if (flow.Paused) return;

            // announceAt is -1 once spent. The announcement waits while an encounter is in
            // progress, so it can appear well after the nine seconds.
            if (announceAt > 0f && Time.time > announceAt && state.Current == null)
            {
                announceAt = -1f;
                Subtitles.Show(Text, 8f);
            }

            if (check != null && check())
            {
                // Done stops further polling, so the reward is added only once per night.
                Done = true;
                state.Sanity.Set(state.Sanity.Value + Reward);
                Subtitles.Show("That is tonight's done. You breathe a little easier.");
                GameJournal.Note("Úkol noci splněn.");
            }
            else if (remindAt < 0f && state.Clock.Progress > 0.45f)
            {
                // remindAt has three states: -1 means not yet scheduled, a positive value is the
                // time to fire, and float.MaxValue means already shown. For example, at clock
                // progress 0.46 and Time.time 300, the reminder is scheduled for somewhere between
                // 305 and 325.
                remindAt = Time.time + Random.Range(5f, 25f);
            }
            else if (remindAt > 0f && Time.time > remindAt && state.Current == null && !BedInteractable.Asleep && !DoorInteractable.AtDoor)
            {
                remindAt = float.MaxValue; // jednou, ne opakovaně
                Subtitles.Show("Half the night gone, and I still haven't done what I came for.");
            }
        }
    }
}
