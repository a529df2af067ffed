/*
 * Runs a cellar hatch through three saved stages: drag the sacks aside, unlock the padlock, then
 * open and shut it freely. Use checks the cases in order. If the active house event is Hatch and
 * the hatch is shut, the use resolves that event. Otherwise it completes the first unfinished
 * stage or toggles the hatch through SetOpen. Update animates the leaf every frame. From night 4
 * on, at clock hour 27 with no current event, it starts StepsUp if the hatch is open. Shutting the
 * hatch cancels the steps; if they finish, every flame goes out and the house chills. Without
 * campaign progress, the sacks and lock count as done.
 */
using System.Collections;
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Poklop do sklepa pod pytli brambor. Pytle se odtáhnou, visací zámek se
    /// odemkne klíčem. Zůstane-li poklop otevřený po třetí hodině ranní, vyjdou
    /// po schodech kroky a v domě zhasne každý plamen.
    /// </summary>
    public sealed class CellarHatch : Interactable
    {
        /// <summary>
        /// Set to the most recently awakened hatch; OnDestroy clears it only if it still points at
        /// this one.
        /// </summary>
        public static CellarHatch Instance { get; private set; }

        public Transform Leaf;
        public Collider LeafCollider;
        public Transform[] Sacks;
        /// <summary>Místa odtažených pytlů (v souřadnicích domu).</summary>
        public Vector3[] SackAside;
        /// <summary>
        /// SackAside offsets are local to this transform and are turned into world positions with
        /// TransformPoint.
        /// </summary>
        public Transform House;
        public Transform StairsTop;
        public Transform StairsBottom;
        /// <summary>
        /// Degrees of rotation about the leaf's local X axis.
        /// </summary>
        public float OpenAngle = 108f;

        public bool Open { get; private set; }

        /// <summary>
        /// The current animated angle, which eases toward OpenAngle or 0.
        /// </summary>
        float angle;
        /// <summary>
        /// Not saved: the steps event happens at most once for each scene object, even if the hatch
        /// is later shut and reopened.
        /// </summary>
        bool stepsDone;
        Coroutine steps;
        /// <summary>
        /// A brief kick added to the closed angle. Bump sets it to 5 and Update decays it at 30 per
        /// second, so it lasts about 0.17 s.
        /// </summary>
        float bump;

        CampaignProgress P => GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
        /// <summary>
        /// With no progress, both stages count as done, so the hatch works fully outside a
        /// campaign.
        /// </summary>
        bool SacksMoved => P == null || P.CellarSacksMoved;
        bool Unlocked => P == null || P.CellarUnlocked;

        public bool CanKnock => SacksMoved;
        public bool CanFlyOpen => SacksMoved && Unlocked;
        /// <summary>
        /// Holding the hatch down only applies while it is shut.
        /// </summary>
        bool Knocking => HouseEvents.Instance != null && HouseEvents.Instance.Active == HouseEvents.Kind.Hatch && !Open;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        void Start()
        {
            // Puts the sacks back in their dragged-aside places when the save says they were
            // moved.
            if (SacksMoved) MoveSacks();
        }

        public void Bump()
        {
            bump = 5f;
        }

        /// <summary>
        /// Hold times: 2.5 s to hold it down, 1.5 s to drag the sacks, 1 s at the padlock, 0.5 s to
        /// open or shut.
        /// </summary>
        public override float HoldSeconds => Knocking ? 2.5f : !SacksMoved ? 1.5f : Unlocked ? 0.5f : 1f;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                if (Knocking) return Loc.T("Stand on the hatch and hold it down");
                int night = Night.State.Config.Night;
                if (!SacksMoved)
                    return night < 3 && P != null ? null : Loc.T("Drag the sacks of potatoes aside");
                if (!Unlocked)
                    return P == null || !P.CellarKey
                        ? Loc.T("A hatch in the floor. Padlocked")
                        : Loc.T("Unlock the padlock on the hatch");
                return Open ? Loc.T("Shut the cellar hatch") : Loc.T("Open the cellar hatch");
            }
        }

        public override void Use()
        {
            var p = P;
            // Checked first, so during the event a use resolves it instead of changing the hatch.
            if (Knocking)
            {
                HouseEvents.Instance.Resolve(HouseEvents.Kind.Hatch);
                return;
            }
            if (!SacksMoved)
            {
                if (p != null) p.CellarSacksMoved = true;
                MoveSacks();
                Sfx.PlayAt(Sfx.Variant("step_snow_", 5), transform.position, 0.5f, 0.6f, 10f);
                Subtitles.Show("Under the sacks, a hatch in the floor. Oak boards, a chain, a padlock.", 5);
                GameJournal.Note("Odtáhl pytle – poklop do sklepa.");
                return;
            }
            if (!Unlocked)
            {
                // Without the key, only a latch rattle plays and nothing changes.
                if (p == null || !p.CellarKey)
                {
                    Sfx.PlayAt("metalLatch", transform.position, 0.4f, 0.8f, 8f);
                    return;
                }
                // Unlocking uses up this action; opening needs another use.
                p.CellarUnlocked = true;
                Sfx.PlayAt("metalLatch", transform.position, 0.6f, 0.9f, 10f);
                Subtitles.Show("The key turns stiffly. The chain slides off.", 4);
                GameJournal.Note("Odemkl poklop do sklepa.");
                return;
            }
            SetOpen(!Open);
        }

        public void SetOpen(bool open)
        {
            // Setting the current state again is a no-op, so no sound or journal entry repeats.
            if (Open == open) return;
            Open = open;
            Sfx.PlayAt(open ? "creak2" : Sfx.Variant("log_thud_", 5), transform.position,
                open ? 0.5f : 0.6f, open ? 0.7f : 0.6f, 12f);
            // The leaf collider is off while the hatch is open.
            if (LeafCollider != null) LeafCollider.enabled = !open;
            // Shutting the hatch during the steps cancels them. stepsDone stays true, so they do
            // not come back.
            if (!open && steps != null)
            {
                StopCoroutine(steps);
                steps = null;
                Subtitles.Show("You slam the hatch down and stand on it. The steps stop.", 5);
            }
            GameJournal.Note(open ? "Otevřel poklop do sklepa." : "Zavřel poklop do sklepa.");
        }

        void MoveSacks()
        {
            // Skips the whole move if any reference is missing, and pairs sacks with positions
            // only up to the shorter array.
            if (Sacks == null || SackAside == null || House == null) return;
            for (int i = 0; i < Sacks.Length && i < SackAside.Length; i++)
                if (Sacks[i] != null) Sacks[i].position = House.TransformPoint(SackAside[i]);
        }

        void Update()
        {
            // 240 degrees per second, so a full 108-degree swing takes 0.45 s.
            angle = Mathf.MoveTowards(angle, Open ? OpenAngle : 0f, Time.deltaTime * 240f);
            bump = Mathf.MoveTowards(bump, 0f, Time.deltaTime * 30f);
            // The bump shows only while the hatch is shut.
            if (Leaf != null) Leaf.localRotation = Quaternion.Euler(angle + (Open ? 0f : bump), 0, 0);

            var n = Night;
            if (n == null || n.State == null || !n.Running) return;
            var s = n.State;
            // po třetí hodině ranní
            if (!stepsDone && Open && s.Config.Night >= 4 && s.Clock.Hour >= 27f && s.Current == null)
            {
                // Set before starting, so Update does not launch the steps again on later frames.
                stepsDone = true;
                steps = StartCoroutine(StepsUp(s));
            }
        }

        IEnumerator StepsUp(NightState s)
        {
            // Fallbacks: the bottom step is 2.2 units below the hatch and the top is the hatch
            // itself.
            var bottom = StairsBottom != null ? StairsBottom.position : transform.position + Vector3.down * 2.2f;
            var top = StairsTop != null ? StairsTop.position : transform.position;
            Subtitles.Directional("Slow steps on the cellar stairs. Coming up", bottom, 4f);
            // Nine steps at fractions 0/9 to 8/9 of the way up, so the last lands just short of
            // the top. They are 30/9 ≈ 3.33 s apart, about 30 s in all.
            for (int i = 0; i < 9; i++)
            {
                Sfx.PlayAt(Sfx.Variant("step_wood_", 5), Vector3.Lerp(bottom, top, i / 9f), 0.45f, 0.7f, 14f, 1600f);
                yield return new WaitForSeconds(30f / 9f);
                // Ends quietly if the hatch is no longer open after a wait.
                if (!Open) yield break;
            }
            // Reaching this point means the hatch stayed open for the whole climb.
            steps = null;
            s.Sanity.Shock(0.25f, SanityCause.CellarHatch);
            s.Light.Extinguish();
            s.Heat.Smother(float.MaxValue);
            s.Heat.ChillRoom(6f);
            var flow = GameFlow.Instance;
            // Adds 333 to the campaign seed; with no progress the seed is 1 + 333 = 334.
            int seed = (flow != null && flow.Progress != null ? flow.Progress.Seed : 1) + 333;
            PackingCrate.ScatterFromCrate(3, seed);
            Subtitles.Show("Cold air pours out of the floor. Every flame in the house goes out at once.", 6);
            GameJournal.Note("Ze sklepa vyšlo něco do domu (poklop zůstal otevřený).");
            BodyEffects.Spike(0.8f);
        }
    }
}
