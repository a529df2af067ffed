/*
 * Runs the night trip outside for wood. It tracks the player's position in house space and decides
 * when they cross the doorway in either direction. When no night is running, Update resets to the
 * inside, calm state. Otherwise it handles either the inside side (stepping out, pushing back a
 * player who may not leave, toggling Blocker) or the outside side (coming in, body chill, danger
 * stages). StepOut sets the calm budget SafeLeft. Calm drains that budget, Noticed drains
 * graceLeft while the footsteps close in, and Caught bites sanity every 2.5 s until the player
 * returns. A door visitor that is past the approaching phase ends the trip through FoundOutside.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Noční výprava ven pro dřevo a návrat. Venku ubývá klid (SafeLeft); když dojde, něco si hráče
    /// všimne, a když se nevrátí včas, dožene ho to. Návštěva u dveří ho vrátí dovnitř.
    ///
    /// Souřadnice domu: práh je v Z=0, záporné Z je venku.
    /// </summary>
    public sealed class NightOutside : MonoBehaviour
    {
        /// <summary>Jak blízko je to, co venku hlídá.</summary>
        public Stage Danger { get; private set; }

        /// <summary>Zda je venku za prahem.</summary>
        public bool Out { get; private set; }

        public int Trips { get; private set; }      // kolikrát vyšel
        public int Chops { get; private set; }      // kolik polen nacepal
        public int LogsLost { get; private set; }   // kolik polen ztratil
        public bool MayGoOut { get; private set; }  // dveře otevřel rukou a u dveří nikdo není
        public float SafeLeft { get; private set; } // do chvíle, než si ho něco všimne
        /// <summary>
        /// Chops can exceed MaxChops, so ChopsLeft is floored at zero.
        /// </summary>
        public int ChopsLeft => Mathf.Max(0, MaxChops - Chops);

        public Transform House;

        /// <summary>Odkud se blíží kroky; bez něj za zády hráče.</summary>
        public Transform DangerFrom;

        /// <summary>Blokuje dveřní otvor, dokud nesmí ven.</summary>
        public Collider Blocker;

        /// <summary>Kam se hráč přemístí dovnitř, když ho venku zastihne návštěva.</summary>
        public Transform InsideSpot;

        /// <summary>X dveřního otvoru v souřadnicích domu.</summary>
        public float DoorX = 6.9f;

        /// <summary>
        /// The calm budget is interpolated between these by night number: night 1 uses
        /// SafeFirstNight, and night 7 and later use SafeLastNight.
        /// </summary>
        [Header("How long before something notices (seconds outside)")]
        public float SafeFirstNight = 30f;
        public float SafeLastNight = 16f;

        /// <summary>Násobek klidu za každou další výpravu.</summary>
        public float TripFactor = 0.8f;

        /// <summary>Kolik klidu ubere jedno seknutí.</summary>
        public float ChopNoise = 3.5f;

        /// <summary>Čas mezi tím, co si ho všimne, a tím, co ho dožene.</summary>
        public float Grace = 10f;

        [Header("What it costs")]
        public int MaxChops = 6;
        /// <summary>
        /// BodyChill is applied per second outside. CaughtShock is the one-time sanity hit when
        /// caught, and BehindShock is the repeated hit every 2.5 s while Caught.
        /// </summary>
        public float BodyChill = 0.0035f;
        public float CaughtShock = 0.14f;
        public float BehindShock = 0.05f;

        /// <summary>Dál od prahu ubývá klid trojnásobně.</summary>
        public float FarMetres = 11f;

        public enum Stage { Calm, Noticed, Caught }

        public static NightOutside Instance { get; private set; }

        /// <summary>
        /// Crossing uses two thresholds along house Z: the player counts as out below -0.15 and
        /// back in above 0.75, so standing on the threshold does not flip state each frame.
        /// DoorwayZ bounds the strip where a player who may not leave is pushed back. DoorHalf is
        /// the doorway's half-width in X.
        /// </summary>
        private const float OutZ = -0.15f;
        private const float InZ = 0.75f;
        private const float DoorwayZ = 0.42f;
        private const float DoorHalf = 0.9f;

        /// <summary>
        /// The last NightState seen; a different one means a new night.
        /// </summary>
        private NightState state;
        private float graceLeft;
        /// <summary>
        /// nextStep and nextBite are compared against Time.time: nextStep times the next footstep
        /// sound, and nextBite times the next sanity hit while Caught.
        /// </summary>
        private float nextStep;
        private float nextBite;
        /// <summary>
        /// One-shot subtitle flags. visitWarned and farSaid are cleared on each trip, hurrySaid on
        /// each Notice, and firstSaid only on a new night.
        /// </summary>
        private bool visitWarned;
        private bool farSaid;
        private bool firstSaid;
        private bool hurrySaid;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        void Update()
        {
            var runner = NightRunner.Instance;
            var flow = GameFlow.Instance;
            var door = DoorInteractable.Instance;
            if (runner == null || flow == null || door == null || House == null || runner.Player == null) return;

            // Outside a running night the player counts as inside and calm, and the doorway
            // blocker is re-enabled. Trip and chop counts are kept until the next NightState.
            if (flow.State != FlowState.Night || !runner.Running || runner.State == null || runner.State.Over)
            {
                Out = false;
                Danger = Stage.Calm;
                MayGoOut = false;
                if (Blocker != null) Blocker.enabled = true;
                return;
            }

            var s = runner.State;
            if (s != state)
            {
                state = s;
                Trips = 0;
                Chops = 0;
                LogsLost = 0;
                Out = false;
                Danger = Stage.Calm;
                firstSaid = false;
            }

            // Poloha hráče v souřadnicích domu.
            var p = House.InverseTransformPoint(runner.Player.position);
            // Doorway test in house space: within DoorHalf of DoorX and between -0.5 and 2.2 in
            // height. Each caller checks Z separately.
            bool inDoorway = Mathf.Abs(p.x - DoorX) < DoorHalf && p.y > -0.5f && p.y < 2.2f;
            // Going out is allowed only while the door was opened by hand, is still open, and no
            // encounter is running.
            MayGoOut = door.OpenedByHand && door.IsOpen && s.Current == null;

            if (!Out)
            {
                // A step out needs Z between -3 and OutZ, so a position further out than -3 does
                // not count as crossing.
                if (inDoorway && p.z < OutZ && p.z > -3f) { StepOut(s, flow); return; }
                // Kdo ven nesmí, toho to ve dveřním otvoru vrátí dovnitř.
                if (!MayGoOut && inDoorway && p.z < DoorwayZ && p.z >= OutZ)
                    Place(runner.Player, House.TransformPoint(new Vector3(Mathf.Clamp(p.x, DoorX - 0.2f, DoorX + 0.2f), Mathf.Max(0f, p.y), 0.95f)));
                // The blocker stays up unless going out is allowed.
                if (Blocker != null) Blocker.enabled = !MayGoOut;
                return;
            }

            // Returning mirrors stepping out: the player must be in the doorway with Z between InZ
            // and 3.
            if (inDoorway && p.z > InZ && p.z < 3f) { ComeIn(flow, door); return; }

            // While the player is out, the door is held open and the blocker kept off every frame,
            // so the way back stays clear.
            door.KeepOpen();
            if (Blocker != null) Blocker.enabled = false;

            float dt = Time.deltaTime;
            float now = Time.time;

            s.Heat.ChillBody(BodyChill * dt);

            // Distance is measured in the ground plane from the doorway at (DoorX, 0). Beyond
            // FarMetres the calm and grace timers drain three times faster, so 10 s of calm lasts
            // about 3.3 s there.
            float dist = new Vector2(p.x - DoorX, p.z).magnitude;
            float factor = dist > FarMetres ? 3f : 1f;
            if (dist > FarMetres && !farSaid)
            {
                farSaid = true;
                Subtitles.Show("No further. Not in the dark.", 3f);
            }

            var enc = s.Current;
            if (enc != null)
            {
                // The visitor warning is given once per trip, because StepOut clears visitWarned.
                if (!visitWarned)
                {
                    visitWarned = true;
                    Subtitles.Show("Footsteps on the road. Someone is coming. Get inside.", 4f);
                    BodyEffects.Spike(0.6f);
                }
                // While the visitor is still on the road, the player only gets a warning. Any later
                // phase catches them outside.
                if (enc.Phase != EncounterPhase.Approaching)
                {
                    FoundOutside(s, enc, flow, door, runner.Player);
                    return;
                }
            }

            switch (Danger)
            {
                case Stage.Calm:
                    // Calm: SafeLeft counts down in scaled seconds, chops also subtract from it,
                    // and reaching zero moves the stage to Noticed.
                    SafeLeft -= dt * factor;
                    if (SafeLeft <= 0f) Notice(runner.Player);
                    break;

                case Stage.Noticed:
                    graceLeft -= dt * factor;
                    if (now > nextStep)
                    {
                        // Kroky se zrychlují a přibližují, jak ubývá času.
                        float closeness = 1f - Mathf.Clamp01(graceLeft / Mathf.Max(0.1f, Grace));
                        // closeness rises from 0 to 1 as graceLeft runs out. The step interval
                        // shrinks from 0.8 s to 0.34 s, and the sound moves from DangerFrom (or 14
                        // m behind the player) to 1.2 m behind. For example, with Grace 10 and
                        // graceLeft 5, closeness is 0.5 and the interval is 0.57 s.
                        nextStep = now + Mathf.Lerp(0.8f, 0.34f, closeness);
                        var from = DangerFrom != null ? DangerFrom.position : runner.Player.position - runner.Player.forward * 14f;
                        Sfx.PlayAt(Sfx.Variant("step_snow_", 5), Vector3.Lerp(from, runner.Player.position - runner.Player.forward * 1.2f, closeness), Mathf.Lerp(0.55f, 1f, closeness), Random.Range(0.8f, 0.9f), 30f);
                    }
                    // The hurry line comes once, when less than 55% of grace is left, which is
                    // under 5.5 s with Grace 10.
                    if (!hurrySaid && graceLeft < Grace * 0.55f)
                    {
                        hurrySaid = true;
                        Subtitles.Show("It is coming this way. Back inside, now!", 4f);
                    }
                    if (graceLeft <= 0f) Catch(s, runner.Player);
                    break;

                case Stage.Caught:
                    // Caught has no timer of its own and lasts until ComeIn or FoundOutside.
                    // During it, steps play every 0.3 s just behind the player.
                    if (now > nextStep)
                    {
                        nextStep = now + 0.3f;
                        Sfx.PlayAt(Sfx.Variant("step_snow_", 5), runner.Player.position - runner.Player.forward * DoorHalf, 1f, Random.Range(0.72f, 0.8f), 12f);
                    }
                    if (now > nextBite)
                    {
                        nextBite = now + 2.5f;
                        s.Sanity.Shock(BehindShock, SanityCause.Outdoors);
                        BodyEffects.Spike(0.8f);
                    }
                    break;
            }
        }

        private void StepOut(NightState s, GameFlow flow)
        {
            Out = true;
            Trips++;
            Danger = Stage.Calm;
            visitWarned = false;
            farSaid = false;
            graceLeft = Grace;
            // Klid se s nocí zkracuje a s každou další výpravou ubývá.
            float t = Mathf.Clamp01((s.Config.Night - 1) / 6f);
            // Example with the defaults: night 4 gives t 0.5 and a base of 23 s. On the second
            // trip this becomes 23 × 0.8 = 18.4 s, and the random factor then gives between 13.8
            // and 22.1 s. The result never drops below 5 s.
            SafeLeft = Mathf.Max(5f, Random.Range(0.75f, 1.2f) * Mathf.Lerp(SafeFirstNight, SafeLastNight, t) * Mathf.Pow(TripFactor, Trips - 1));
            flow.SetOutsideAtNight(true);
            if (!firstSaid)
            {
                firstSaid = true;
                Subtitles.Show("Quick. The chopping block is just right of the door. An armful of wood, and back in.", 6f);
            }
            GameJournal.Note($"Vyšel v noci na dvůr (výprava {Trips}, klid {SafeLeft:0} s).");
        }

        private void Notice(Transform player)
        {
            Danger = Stage.Noticed;
            hurrySaid = false;
            graceLeft = Grace;
            // Grace restarts from full, and nextStep 0 makes the first footstep play on the next
            // frame.
            nextStep = 0f;
            var from = DangerFrom != null ? DangerFrom.position : player.position - player.forward * 14f;
            Subtitles.Directional("Snow creaks behind the barn. Not your steps", from, 4f);
            BodyEffects.Spike(0.5f);
            GameJournal.Note("Venku: něco si ho všimlo.");
        }

        private void Catch(NightState s, Transform player)
        {
            Danger = Stage.Caught;
            // DropCarried returns how many logs fell. That count is added to LogsLost and also
            // picks the subtitle.
            int dropped = WoodStoreInteractable.DropCarried();
            LogsLost += dropped;
            s.Sanity.Shock(CaughtShock, SanityCause.Outdoors);
            s.Heat.ChillBody(0.08f);
            BodyEffects.Spike(1f);
            Sfx.PlayAt(Sfx.Variant("log_thud_", 5), player.position, 0.8f, 0.9f, 15f);
            Subtitles.Show(dropped > 0
                ? "Breath on your neck. The logs fall in the snow. Run."
                : "Breath on your neck. Run.", 4f
            );
            // The first repeated bite comes 2.5 s after the catch, which has already dealt
            // CaughtShock.
            nextBite = Time.time + 2.5f;
            nextStep = 0f;
            GameJournal.Note($"Venku: dohnalo ho to, ztratil {dropped} polen.");
        }

        /// <summary>Návštěva u dveří ho zastihla venku: ztratí dřevo a ocitne se uvnitř.</summary>
        private void FoundOutside(NightState s, DoorEncounter e, GameFlow flow, DoorInteractable door, Transform player)
        {
            int dropped = WoodStoreInteractable.DropCarried();
            LogsLost += dropped;
            // A human visitor costs 0.04 sanity, anything else 0.18.
            s.Sanity.Shock(e.Visitor.IsHuman ? 0.04f : 0.18f, SanityCause.Outdoors);
            BodyEffects.Spike(1f);
            // Without InsideSpot, the player is put 1.3 m inside the threshold at the door's X and
            // keeps their rotation.
            if (InsideSpot != null) Place(player, InsideSpot.position, InsideSpot.rotation);
            else Place(player, House.TransformPoint(new Vector3(DoorX, 0f, 1.3f)));

            Out = false;
            Danger = Stage.Calm;
            flow.SetOutsideAtNight(false);
            door.ShutBehind();
            Subtitles.Show("You are inside before you know how. The bar is down. Whoever it is stands on the step.", 6f);
            GameJournal.Note($"Venku ho zastihla návštěva ({e.Visitor.Id}), ztratil {dropped} polen.");
        }

        /// <summary>Vrátil se dovnitř sám.</summary>
        private void ComeIn(GameFlow flow, DoorInteractable door)
        {
            // Danger is read before the reset, so the message and the quiet time match how close
            // it got.
            var prior = Danger;
            Out = false;
            Danger = Stage.Calm;
            flow.SetOutsideAtNight(false);
            door.ShutBehind();

            switch (prior)
            {
                case Stage.Noticed:
                    Subtitles.Show("You drop the bar. Something stops on the other side of the door.");
                    Tempo.Quiet(12f);
                    break;
                case Stage.Caught:
                    Subtitles.Show("The bar is down. It breathes at the gap under the door. Then it doesn't.", 6f);
                    Tempo.Quiet(15f);
                    break;
                default:
                    Subtitles.Show("You shoulder the door shut and drop the bar.", 3f);
                    break;
            }

            GameJournal.Note($"Zpátky uvnitř ({prior}), nese {WoodStoreInteractable.Carrying} polen.");
        }

        /// <summary>Seknutí sekerou; hluk ubírá klid.</summary>
        public void Chopped()
        {
            Chops++;
            // Chopping costs calm only in the Calm stage; after that it has no effect on the
            // timers.
            if (Danger == Stage.Calm) SafeLeft -= ChopNoise;
        }

        /// <summary>Je-li venku v klidu, hned si ho něco všimne.</summary>
        public void HurryDanger()
        {
            // Zero is enough, because the next Calm update sees SafeLeft <= 0 and calls Notice.
            if (Out && Danger == Stage.Calm) SafeLeft = 0f;
        }

        static void Place(Transform player, Vector3 world)
        {
            Place(player, world, player.rotation);
        }

        /// <summary>
        /// The CharacterController is disabled around the move, because an enabled controller can
        /// override a direct transform change. It is re-enabled only if one was found.
        /// </summary>
        static void Place(Transform player, Vector3 world, Quaternion rot)
        {
            var cc = player.GetComponent<CharacterController>();
            if (cc != null) cc.enabled = false;
            player.SetPositionAndRotation(world, rot);
            if (cc != null) cc.enabled = true;
        }
    }
}
