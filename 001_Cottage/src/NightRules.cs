/*
 * Enforces one rule per night between two clock hours and scores it. Update takes the rule from
 * the new NightState's config and shows it about 19 s into the night. It then latches Started when
 * the rule becomes active and Ended when it is over, adding Reward to sanity only if no strikes
 * were recorded. Between those two points it asks IsBreaking each frame and passes the result to
 * Rule.Tick, whose true result triggers Strike. The rule's own counters, such as Strikes and
 * BrokenSeconds, are kept in NightRule.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Pravidlo noci: v daném rozmezí hodin ho hráč musí dodržovat. Za porušení přichází zásah do sanity,
    /// za dodržení až do konce odměna.
    /// </summary>
    public sealed class NightRules : MonoBehaviour
    {
        public static NightRules Instance { get; private set; }

        public NightRule Rule { get; private set; }
        public bool Started { get; private set; }
        public bool Ended { get; private set; }
        public bool Breaking { get; private set; }

        public float StrikeShock = 0.06f;
        public float Reward = 0.08f;

        /// <summary>V testech běží pravidla i tehdy, když je PlaytestLog.Suppress zapnuté.</summary>
        public static bool InTests;
        private NightState state;
        private FirstPersonController walker;
        private float tellAt = -1f;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public string NotebookLine => Rule == null ? null : Loc.F(Rule.Text, NightClock.Format(Rule.FromHour), NightClock.Format(Rule.ToHour));
        /// <summary>
        /// True only once the rule has ended with zero strikes.
        /// </summary>
        public bool KeptSoFar => Rule != null && Rule.Strikes == 0 && Ended;

        void Update()
        {
            var runner = NightRunner.Instance;
            var flow = GameFlow.Instance;
            if (runner == null || runner.State == null || flow == null || flow.State != FlowState.Night || !runner.Running || runner.State.Over) return;

            // This check comes before new-state detection, so while suppressed a new night's rule
            // is not picked up.
            if (PlaytestLog.Suppress && !InTests) return;

            var s = runner.State;
            if (s != state)
            {
                state = s;
                Rule = s.Config.Rule;
                Started = false;
                Ended = false;
                Breaking = false;
                // tellAt holds the time to show the notebook line and is -1 once shown. The line
                // also waits while an encounter is in progress.
                tellAt = Time.time + 19f;
                if (Rule != null) GameJournal.Note($"Pravidlo noci: {Rule.Kind} {NightClock.Format(Rule.FromHour)}–{NightClock.Format(Rule.ToHour)}");
            }
            if (Rule == null || flow.Paused) return;

            if (tellAt > 0f && Time.time > tellAt && s.Current == null)
            {
                tellAt = -1f;
                Subtitles.ShowRaw(NotebookLine, 9f);
            }

            float hour = s.Clock.Hour;
            // Started and Ended are latched for the night, so the rule is announced and scored
            // only once even if Active or Over changes later.
            if (!Started && Rule.Active(hour))
            {
                Started = true;
                Subtitles.Show(Rule.StartLine, 6f);
                GameJournal.Note("Pravidlo noci začíná.");
            }

            if (Started && !Ended && Rule.Over(hour))
            {
                Ended = true;
                Breaking = false;
                if (Rule.Strikes == 0)
                {
                    s.Sanity.Set(s.Sanity.Value + Reward);
                    Subtitles.Show(Rule.KeptLine);
                }
                GameJournal.Note($"Pravidlo noci skončilo: porušeno {Rule.BrokenSeconds:0} s, zásahů {Rule.Strikes}.");
            }

            // Nothing is ticked outside the active window, so breaches before the start or after
            // the end do not count.
            if (!Started || Ended) return;

            Breaking = IsBreaking(s, runner.Player);
            // Tick receives the frame time, the hour and the breach flag, and a true result means
            // a strike is due now.
            if (Rule.Tick(Time.deltaTime, hour, Breaking))
                Strike(s, runner.Player);
        }

        private bool IsBreaking(NightState s, Transform player)
        {
            switch (Rule.Kind)
            {
                case RuleKind.DarkHour:
                    return s.LightVisibleOutside;
                case RuleKind.KeepLight:
                    return !s.Light.AnyLight;
                case RuleKind.QuietHour:
                    // Sleeping never breaks the quiet hour, and moving is a breach only when the
                    // player is not crouched.
                    if (player == null || BedInteractable.Asleep) return false;
                    // The controller is looked up once and cached; if the player has none, the
                    // quiet hour cannot be broken.
                    if (walker == null) walker = player.GetComponent<FirstPersonController>();
                    return walker != null && walker.IsMoving && !walker.Crouched; // schoulit se je bezpečnější
                default:
                    return false;
            }
        }

        private void Strike(NightState s, Transform player)
        {
            s.Sanity.Shock(StrikeShock, SanityCause.BrokenRule);
            BodyEffects.Spike(0.7f);
            // The knock comes from 1.6 m to the player's right and 1.2 m up.
            if (player != null) Sfx.PlayAt(Sfx.Variant("knock_heavy_", 5), player.position + player.right * 1.6f + Vector3.up * 1.2f, 1f, 0.65f, 20f);
            Subtitles.Show(Rule.BrokenLine);
            Tempo.Demand();
            GameJournal.Note($"Pravidlo noci porušeno ({Rule.Kind}), zásah {Rule.Strikes}/{Rule.MaxStrikes}.");
        }
    }
}
