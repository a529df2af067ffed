/*
 * Runs one night on a scene-wide singleton. StartNight builds a fresh NightState from a config,
 * attaches subtitle and consequence handlers to its events, announces the evening bell and raises
 * NightStarted. Update then copies the curtain state into the night, ticks it with time scaled by
 * TimeScale and whether the player stands near the stove, and turns a pressed call key into an
 * answer to the forest. Nothing advances until StartNight has run, because Update returns while
 * Running is false or State is null.
 */
using System;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Drives a night: advances <see cref="NightState"/> and reacts to its events
    /// with subtitles and consequences.
    /// </summary>
    public sealed class NightRunner : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; the notebook reads the current night and its config through it.
        /// </summary>
        public static NightRunner Instance { get; private set; }

        /// <summary>
        /// Null until StartNight; each call replaces it with a new state, and the handlers below
        /// are attached to that new object.
        /// </summary>
        public NightState State { get; private set; }
        public Transform Player;
        public Transform Stove;

        /// <summary>Multiplier applied to the night's time.</summary>
        public float TimeScale = 1f;

        /// <summary>
        /// Set true at the end of StartNight; while false, Update neither ticks the night nor
        /// listens for the call key.
        /// </summary>
        public bool Running { get; set; }

        public System.Random Rng { get; } = new System.Random();

        public event Action NightStarted;

        /// <summary>
        /// Stops the shaking-hands warning from repeating every frame. It is set once sanity drops
        /// below 0.15 and cleared only when sanity rises above 0.3, so a value hovering between the
        /// two never shows it again.
        /// </summary>
        private bool edgeSaid;

        public bool PlayerNearStove
        {
            get
            {
                if (Player == null || Stove == null) return false;
                var d = Player.position - Stove.position;
                // Compares squared lengths to avoid a square root: with the default 1.8, the
                // player counts as near when the squared distance is under 3.24. A missing player
                // or stove counts as not near.
                return d.sqrMagnitude < NearStoveDistance * NearStoveDistance;
            }
        }

        /// <summary>How close the player must be to count as near the stove.</summary>
        public float NearStoveDistance = 1.8f;

        private void Awake()
        {
            Instance = this;
            Subtitles.Clear();
        }

        private void OnDestroy()
        {
            // Clears the static only if it still points here, so destroying an older runner does
            // not unregister a newer one.
            if (Instance == this) Instance = null;
        }

        public void StartNight(NightConfig cfg)
        {
            State = new NightState(cfg);
            Tempo.Reset();
            State.VisitStarted += OnVisitStarted;
            State.VisitResolved += OnVisitResolved;
            State.ForestCallStarted += c =>
            {
                var a = AudioDirector.Instance;
                var line = Loc.T("Voice from the forest:") + " „" + Loc.T(c.Line) + "“";
                // Prefers a positioned subtitle at the audio director's forest point and falls
                // back to a plain timed line when either is missing.
                if (a != null && a.ForestPoint != null) Subtitles.Said(line, a.ForestPoint.position, 6f);
                else Subtitles.ShowRaw(line, 6f);
            };
            State.Dawn += () => Subtitles.Show("The sky is getting lighter.", 6f);

            // Večerní zvon z kaple.
            var ad = AudioDirector.Instance;
            if (ad != null && ad.ChapelPoint != null)
                Subtitles.Directional("The evening bell rings from the chapel", ad.ChapelPoint.position, 6f);
            else
                Subtitles.Sound("The evening bell rings from the chapel", 6f);

            // Set only after the state and its handlers exist, so the first Update tick already
            // has them.
            Running = true;
            NightStarted?.Invoke();
        }

        private void OnVisitStarted(DoorEncounter e)
        {
            // Bez AudioDirectoru se kroky a klepání podepíšou titulky.
            if (AudioDirector.Instance == null)
            {
                Subtitles.Sound("The wind dies down. Footsteps in the snow, coming closer", 6f);
                // ExactlyThree gets the even-knock caption; every other style gets the uneven one.
                e.Knocked += style => Subtitles.Sound(
                    style == KnockStyle.ExactlyThree ? "Knocking: three even knocks" : "Knocking: uneven, hurried", 4f);
            }
        }

        private void OnVisitResolved(DoorEncounter e)
        {
            // Tempo is told the visit is over before the door animation or any outcome is handled.
            Tempo.VisitOver();
            // A forced door swings open whatever the outcome turns out to be.
            if (e.DoorForced && DoorInteractable.Instance != null)
                DoorInteractable.Instance.SwingOpen(3f);
            switch (e.Outcome)
            {
                case Outcome.Froze:
                    State.Sanity.Shock(0.12f, SanityCause.AtDoor);
                    break;
                case Outcome.Harmed:
                    State.Sanity.Shock(0.25f, SanityCause.LetIn);
                    // The uninvited rummages through the crate.
                    var progress = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
                    // The seed mixes save, night and hour. With no progress (base 1), night 2 and
                    // hour 23.57 it is 1 + 202 + 235 = 438; the cast truncates the hour, so
                    // re-running within the same tenth of an hour gives the same scatter.
                    int seed = (progress != null ? progress.Seed : 1) + State.Config.Night * 101
                               + (int)(State.Clock.Hour * 10f);
                    // Returns how many packed items actually moved; zero when nothing was packed,
                    // and only then is the crash line skipped.
                    int rummaged = PackingCrate.ScatterFromCrate(3, seed);
                    if (rummaged > 0)
                        Subtitles.Show("Something crashes in the hall. Her crate lies on its side, empty.", 6f);
                    break;
                case Outcome.Appeased:
                    State.Sanity.Shock(0.06f, SanityCause.AtDoor);
                    break;
                case Outcome.BroughtWood:
                    Subtitles.Show("Vašek puts logs by the stove.", 5f);
                    break;
                case Outcome.Helped:
                    Subtitles.Show("The stranger warms his hands by the stove.", 5f);
                    break;
            }
        }

        private void Update()
        {
            // Once the state reports Over, ticking, the sanity warning and calling out all stop.
            if (!Running || State == null || State.Over) return;
            State.CurtainsDrawn = CurtainInteractable.AllDrawn;
            // TimeScale multiplies frame time before it reaches the night, so 2 runs the clock
            // twice as fast and 0 freezes it.
            State.Tick(Time.deltaTime * TimeScale, PlayerNearStove);

            // Slabé nervy.
            if (!edgeSaid && State.Sanity.Value < 0.15f)
            {
                edgeSaid = true;
                Subtitles.Show("Your hands won't stop shaking. Your heart is going to burst.", 5f);
                GameJournal.Note("Nervy na hraně.");
            }
            else if (State.Sanity.Value > 0.3f) edgeSaid = false;

            // Call out into the forest — not while input is blocked or the notebook is open.
            if (Controls.CallPressed && !FirstPersonController.InputBlocked && !FirstPersonController.MoveBlocked
                && (Notebook.Instance == null || !Notebook.Instance.IsOpen))
            {
                // Only a press that passes the input, movement and notebook checks above reaches
                // the forest answer.
                Subtitles.Show("You call out: \"Hello? Who's there?\"", 3f);
                State.AnswerForest();
            }
        }
    }
}
