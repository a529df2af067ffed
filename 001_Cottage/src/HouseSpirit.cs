using System.Collections;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// The house spirit: pour milk into its saucer. Left unfed late in the
    /// night it clatters in the kitchen; fed, it hisses a warning from the wall
    /// when a visitor at the door is not human. Something outside may imitate
    /// the hiss.
    /// </summary>
    public sealed class HouseSpirit : Interactable
    {
        public Renderer Milk;            // the milk in the saucer, shown once poured
        public Transform WallPoint, OutsidePoint, KitchenPoint;
        public float SulkFromHour = 21f;
        public Vector2 SulkDelay = new Vector2(20f, 60f);

        public bool Fed { get; private set; }
        public int Warnings { get; private set; }      // honest hisses
        public int Imitations { get; private set; }    // the outside one
        public int Clatters { get; private set; }

        /// <summary>
        /// A negative value means not scheduled yet.
        /// </summary>
        float nextClatter = -1f;
        float nextScratch = -1f;

        void Start()
        {
            if (Milk != null) Milk.enabled = false;
        }

        public override string Prompt
        {
            get
            {
                var s = Night != null ? Night.State : null;
                // No prompt when the spirit is off for this night, there is no state, or it is
                // already fed.
                if (s == null || !s.Config.HouseSpirit || Fed) return null;
                return s.Supplies.Milk > 0 ? Loc.T("Pour milk into the saucer") : Loc.T("No milk left");
            }
        }

        public override void Use()
        {
            var s = Night.State;
            if (Fed || !s.Config.HouseSpirit || s.Supplies.Milk <= 0) return;
            // Milk is used up even when spoiled. Fed stays false, so the player can pour again if
            // there is any left.
            s.Supplies.TakeMilk(out bool spoiled);
            if (spoiled)
            {
                Sfx.PlayAt("salt_pour", transform.position, 0.3f, 0.45f, 6f);
                Subtitles.Show("The milk comes out in sour lumps. Nothing will drink that.", 5f);
                GameJournal.Note("Nalil kyselé mléko – hospodáříček ho nevypije.");
                return;
            }
            Fed = true;
            if (Milk != null) Milk.enabled = true;
            Sfx.PlayAt("salt_pour", transform.position, 0.3f, 0.45f, 6f);
            PlayerHands.Reach(0.6f);
            GameJournal.Note("Nalil mléko hospodáříčkovi.");
        }

        NightState hooked;

        void Update()
        {
            var runner = NightRunner.Instance;
            if (runner == null || runner.State == null) return;
            // Subscribes whenever the runner's state object changes, and lets go of the one before.
            // This happens before the Running check, so visits are heard even while paused.
            if (hooked != runner.State) { if (hooked != null) hooked.VisitStarted -= OnVisit; hooked = runner.State; hooked.VisitStarted += OnVisit; }
            var s = runner.State;
            if (!runner.Running || s.Over || !s.Config.HouseSpirit) return;

            float now = Time.time;
            // Scratching happens fed or unfed: first after 60–120 s, then every 90–170 s, half the
            // time from the kitchen.
            if (nextScratch < 0f) nextScratch = now + Random.Range(60f, 120f);
            if (now > nextScratch)
            {
                nextScratch = now + Random.Range(90f, 170f);
                var at = WallPoint != null ? WallPoint.position : transform.position;
                if (KitchenPoint != null && Random.value < 0.5f) at = KitchenPoint.position;
                Sfx.PlayAt("scratch_wall", at, 0.35f, Random.Range(0.9f, 1.15f), 10f, 3000f);
            }

            // Only an unfed spirit sulks. The first clatter comes SulkDelay after the hour is
            // reached, then every 150–220 s. Feeding stops any further clatters.
            if (!Fed && s.Clock.Hour >= SulkFromHour)
            {
                if (nextClatter < 0f) nextClatter = now + Random.Range(SulkDelay.x, SulkDelay.y);
                if (now > nextClatter)
                {
                    nextClatter = now + Random.Range(150f, 220f);
                    var at = KitchenPoint != null ? KitchenPoint.position : transform.position;
                    Sfx.PlayAt(Sfx.Variant("log_thud_", 5), at, 0.6f, 1.7f, 18f);
                    Sfx.PlayAt("metalLatch", at + Vector3.right * 0.2f, 0.5f, 1.9f, 18f);
                    s.Sanity.Shock(0.03f, SanityCause.Spirit);
                    BodyEffects.Spike(0.3f);
                    BedInteractable.Startle();
                    Clatters++;
                    GameJournal.Note("Hospodáříček zlobí – něco spadlo v kuchyni.");
                }
            }
        }

        void OnDestroy()
        {
            if (hooked != null) hooked.VisitStarted -= OnVisit;
        }

        /// <summary>Called on every door visit: a fed spirit answers a
        /// visitor that is not human with a hiss from the wall, after a beat.</summary>
        public void OnVisit(DoorEncounter e)
        {
            // Uses the state it subscribed to, not the runner's current one.
            var s = hooked;
            if (s == null || !s.Config.HouseSpirit) return;
            // The real hiss needs both milk and a visitor who is not human. The imitation depends
            // on neither, so it can follow human visitors too.
            if (Fed && !e.Visitor.IsHuman)
                StartCoroutine(Hiss(WallPoint, 1.5f, real: true));
            if (s.Config.SpiritImitated)
                StartCoroutine(Hiss(OutsidePoint, 3.2f, real: false));
        }

        IEnumerator Hiss(Transform where, float delay, bool real)
        {
            yield return new WaitForSeconds(delay);
            var at = where != null ? where.position : transform.position;
            Sfx.PlayAt("hiss_wall", at, real ? 0.7f : 0.6f, real ? 1f : 0.93f, 18f, real ? 3500f : 0f);
            // Counted when the sound plays, after the delay, not when the visit starts.
            if (real) Warnings++; else Imitations++;
            GameJournal.Note(real ? "Hospodáříček zasyčel ve zdi (varování)." : "Syčení venku – napodobenina.");
        }
    }
}
