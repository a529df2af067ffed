/*
 * Drives the night's small disturbances and the steady sanity drain from neglected chores, once
 * per frame while a night is running and not over. Start caches the mirrors, bed and chalk mark in
 * the scene, and Update reads everything else from NightRunner's state. Mirror slips and clock
 * halts run on randomized timers, and both timers are first armed on the first running frame. The
 * bed is rumpled at fixed fractions of the night's progress. The fumigation result is applied at
 * most once per outcome. The neglect list is then cleared and rebuilt every frame from what is
 * currently left undone.
 */
using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Lets the little things happen during the night: a covered mirror slips,
    /// the clock halts by itself, the bed gets rumpled.
    /// </summary>
    public sealed class ChoreDirector : MonoBehaviour
    {
        public float MirrorFirst = 80f;
        /// <summary>
        /// Min and max seconds between slips. The roll is scaled by Lerp(1, 0.7, progress), so a
        /// roll of 150 s stays 150 s at progress 0 but becomes 105 s at progress 1.
        /// </summary>
        public Vector2 MirrorEvery = new Vector2(110f, 190f);
        public float ClockFirst = 140f;
        public Vector2 ClockEvery = new Vector2(200f, 300f);
        /// <summary>
        /// Progress thresholds checked in order through bedIndex, so they must be ascending. At
        /// most one threshold is passed per frame.
        /// </summary>
        public float[] BedAtProgress = { 0.30f, 0.66f };

        /// <summary>
        /// Per-frame amounts handed to AddNeglect. The mirror drain is added once for each
        /// uncovered mirror, so two open mirrors drain twice as fast.
        /// </summary>
        public const float MirrorDrain = 0.0004f;
        public const float ClockDrain = 0.0004f;
        public const float BedDrain = 0.00025f;
        public const float ChalkDrain = 0.0003f;
        public const float UnsmokedDrain = 0.0003f;

        readonly List<MirrorCloth> mirrors = new List<MirrorCloth>();
        GrandmaBed bed;
        ChalkMark chalk;
        /// <summary>
        /// -1 means not yet scheduled. For example, if the first running frame is at 12 s, the
        /// mirror timer is set to 92 s and the clock timer to 152 s.
        /// </summary>
        float nextMirror = -1f, nextClock = -1f;
        int bedIndex;
        /// <summary>
        /// Latches that make each fumigation outcome apply its effects a single time.
        /// </summary>
        bool settled, missedApplied;

        void Start()
        {
            // Only mirrors active at Start are collected, and the list is never refilled.
            mirrors.AddRange(FindObjectsByType<MirrorCloth>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));
            bed = FindFirstObjectByType<GrandmaBed>();
            chalk = FindFirstObjectByType<ChalkMark>();
        }

        void Update()
        {
            var runner = NightRunner.Instance;
            if (runner == null || !runner.Running || runner.State == null || runner.State.Over) return;

            var st = runner.State;
            float now = Time.time;
            float p = st.Clock.Progress;

            if (nextMirror < 0f) { nextMirror = now + MirrorFirst; nextClock = now + ClockFirst; }

            // Demands and chores wait while a demand is open.
            bool demanding = st.Current != null;
            var config = st.Config;
            if (now >= nextMirror)
            {
                // There are three outcomes. If a demand is already open or mirrors are off for
                // this night, the slot is spent without a slip. If Tempo allows a demand, one is
                // opened and a mirror slips. Otherwise the check is retried in 8–15 s.
                if (demanding || !config.Mirrors || Tempo.CanDemand(st))
                {
                    nextMirror = now + Random.Range(MirrorEvery.x, MirrorEvery.y) * Mathf.Lerp(1f, 0.7f, p);
                    if (!demanding && config.Mirrors)
                    {
                        Tempo.Demand();
                        SlipAMirror(runner.Player);
                    }
                }
                else nextMirror = now + Random.Range(8f, 15f);
            }
            if (now >= nextClock)
            {
                // The next halt is rescheduled even when this one is skipped because a demand is
                // open, so a skipped halt is lost rather than retried.
                nextClock = now + Random.Range(ClockEvery.x, ClockEvery.y);
                if (!demanding && config.ClockHalts && st.Clock.PendulumRunning)
                {
                    st.Clock.Halt();
                    GameJournal.Note("Hodiny se samy zastavily.");
                }
            }

            // The bed gets rumpled at set points of the night.
            if (config.GrandmaBed && bed != null && bedIndex < BedAtProgress.Length
                && p >= BedAtProgress[bedIndex])
            {
                // The index is advanced before Rumple. If progress jumps past both thresholds at
                // once, the second rumple happens on the next frame.
                bedIndex++;
                bed.Rumple();
            }

            // Was the house smoked (or not) tonight?
            var fum = FumigationPan.Instance;
            if (fum != null)
            {
                var gust = GustManager.Instance;
                var phantom = PhantomLight.Instance;
                // The two branches use separate latches. A missed fumigation followed later by
                // Done therefore still runs this branch, which replaces the harsher gust and
                // phantom values, but the earlier shock stays.
                if (fum.Done && !settled)
                {
                    settled = true;
                    if (gust != null) gust.KnockChance = 0.2f;
                    if (phantom != null) phantom.Chance = 0.15f;
                }
                else if (fum.Missed && !fum.Done && !missedApplied)
                {
                    missedApplied = true;
                    st.Sanity.Shock(0.08f, SanityCause.Unsmoked);
                    if (gust != null) gust.KnockChance = 0.6f;
                    if (phantom != null) { phantom.Chance = 0.70f; phantom.Cooldown = 90f; }
                }
            }

            // Tonight's little neglects.
            st.Sanity.ClearNeglect();
            foreach (var m in mirrors)
                if (m != null && !m.Covered) st.Sanity.AddNeglect(SanityCause.Mirror, MirrorDrain);
            if (st.Clock.Halted) st.Sanity.AddNeglect(SanityCause.Clock, ClockDrain);
            if (bed != null && bed.Rumpled) st.Sanity.AddNeglect(SanityCause.Bed, BedDrain);
            if (chalk != null && chalk.Faded) st.Sanity.AddNeglect(SanityCause.Chalk, ChalkDrain);
            // The unsmoked drain keeps running for as long as the smoking is missed and not yet
            // done.
            if (fum != null && fum.Missed && !fum.Done)
                st.Sanity.AddNeglect(SanityCause.Unsmoked, UnsmokedDrain);
        }

        /// <summary>
        /// Uncovers one covered mirror, preferring one away from the player.
        /// </summary>
        void SlipAMirror(Transform player)
        {
            // Scores each covered mirror and keeps the highest.
            MirrorCloth pick = null;
            float best = float.MinValue;
            foreach (var m in mirrors)
            {
                if (m == null || !m.Covered) continue;
                // With no player, every mirror gets d = 5, so each scores between 5 and 9 and the
                // pick is random.
                float d = player != null ? Vector3.Distance(player.position, m.transform.position) : 5f;
                // Mirrors close by are avoided; further off counts more.
                float score = (d < 3f ? -10f : Mathf.Min(d, 9f)) + Random.Range(0f, 4f);
                // A mirror 2 m away scores between -10 and -6, while one 12 m away scores between
                // 9 and 13. A near mirror is picked only when every covered mirror is near.
                if (score > best) { best = score; pick = m; }
            }
            if (pick != null) pick.Slip();
        }
    }
}
