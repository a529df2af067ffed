/*
 * Each window or door cycles through three states. The wind manager calls Loosen to move it from
 * Fine to Loose, and calls Burst to make it Open if the latch stays loose too long. The player's
 * Use tightens a Loose latch or calls Close on an Open one, and both return it to Fine. Burst and
 * Close raise and lower the night's open-window heat count, and Close also tells the wind manager
 * to stop tracking this target.
 */
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Povolená klička otevře okno nebo dveře. Třesk je doopravdy (prasknutí + rána),
    /// ne „ticho, teď je postižené". Stejně tak zavření je (klapnutí + zastrčení), ne teleport.
    /// </summary>
    public sealed class GustTarget : Interactable
    {
        /// <summary>
        /// Fine is the only state the wind can loosen from and the only one a check protects; Loose
        /// and Open both make NeedsAttention true.
        /// </summary>
        public enum Status { Fine, Loose, Open }
        public bool IsDoor;
        public Renderer Glass;
        public Transform Swing;
        public Vector3 OpenEuler = new Vector3(0, 75, 0);
        /// <summary>Tělesa panelu (rám+křídla) viditelná, když je díra zakrytá.</summary>
        public GameObject[] ShutParts;
        /// <summary>
        /// Captured in Awake; every pose is built as closedRot times a fraction of OpenEuler, so a
        /// swing authored at an angle keeps that angle as shut.
        /// </summary>
        private Quaternion closedRot;
        /// <summary>
        /// Seconds a check, tighten or close keeps this target out of the wind manager's picks,
        /// which skip it while Time.time is below CheckedUntil.
        /// </summary>
        public float CheckedFor = 240;  // s

        public Status State { get; private set; }
        public float CheckedUntil { get; private set; }
        public bool NeedsAttention => State != Status.Fine;

        private AudioSource rattle, howl;
        /// <summary>
        /// lastCheck starts at -99 so the first check is never blocked by the 1.5 s debounce in
        /// Use.
        /// </summary>
        private float nextRattle, lastCheck = -99;
        private const float AjarRest = 0.05f, AjarKick = 0.11f;   // podíl OpenEuler: v klidu / po poryvu
        private float ajar;                                     // ~3.75°

        // Ukáže nebo skryje pevné díly okna podle stavu.
        private void ShowShutParts(bool on)
        {
            if (ShutParts == null) return;
            foreach (var p in ShutParts) if (p != null) p.SetActive(on);
        }

        private void Awake() { if (Swing != null) closedRot = Swing.localRotation; }

        public override string Prompt
        {
            get
            {
                if (Interactable.Night == null || Interactable.Night.State == null) return null;
                switch (State)
                {
                    case Status.Loose: return Loc.T(IsDoor ? "Push the bolt home" : "Tighten the latch");
                    case Status.Open: return Loc.T(IsDoor ? "Shut the door" : "Close the window");
                    default: return Loc.T(IsDoor ? "Check the bolt" : "Check the latch");
                }
            }
        }

        public override void Use()
        {
            switch (State)
            {
                case Status.Fine:
                    if (Time.time - lastCheck < 1.5f) return;
                    lastCheck = Time.time;
                    // Checking a latch that is already fine still refreshes the 240 s protection,
                    // so repeated checks keep pushing the wind elsewhere.
                    CheckedUntil = Time.time + CheckedFor;
                    // Kontrola kličku ozvučí a na chvíli ji ochrání před větrem.
                    Sfx.PlayAt("metalLatch", transform.position, 0.35f, 1.4f, 8, 0);
                    Subtitles.Show(IsDoor ? "The bolt holds." : "The latch holds.", 2);
                    break;
                case Status.Loose:
                    // No heat count changes, since only Burst adds one; the wind manager drops
                    // this target itself once it sees State back at Fine.
                    State = Status.Fine;
                    CheckedUntil = Time.time + CheckedFor;
                    ShowShut();
                    Sfx.PlayAt("metalLatch", transform.position, 0.5f, 1.2f, 10, 0);
                    GameJournal.Note("Utáhl kličku: " + name);
                    break;
                case Status.Open:
                    Close();
                    break;
            }
        }

        /// <summary>Vítr povolí kličku – křídlo se pootevře.</summary>
        public void Loosen()
        {
            // A second call on a Loose or Open target changes nothing.
            if (State != Status.Fine) return;
            State = Status.Loose;
            // Zero makes the first rattle play on the very next Update.
            nextRattle = 0;
            ajar = AjarRest;            // hned visí, ne po první seknutí proudu
            if (Swing != null)
            {
                Swing.gameObject.SetActive(true);
                if (!IsDoor && Glass != null) Glass.enabled = false;   // během otevřeného období sklo neexistuje
                Swing.localRotation = closedRot * Quaternion.Euler(OpenEuler * ajar);
                ShowShutParts(false);
            }
            GameJournal.Note("Klička povoluje: " + name);
        }

        private void ShowShut()
        {
            ajar = 0;
            if (Swing != null)
            {
                Swing.localRotation = closedRot;
                // A shut window hides the swing and shows the glass; a door keeps its swing
                // visible as the leaf.
                if (!IsDoor && Glass != null) Swing.gameObject.SetActive(false);
            }
            if (Glass != null) Glass.enabled = true;
            ShowShutParts(true);
        }

        /// <summary>Vítr klikou trhl ⇒ okno/dveře trčí, z domu uniká teplo.</summary>
        public void Burst()
        {
            // Keeps OpenWindows from counting the same opening twice.
            if (State == Status.Open) return;
            State = Status.Open;
            var ns = Interactable.Night != null ? Interactable.Night.State : null;
            if (ns != null) { ns.Heat.OpenWindows++; ns.Sanity.Shock(0.07f, SanityCause.Gust); }
            if (Glass != null) Glass.enabled = false;
            if (Swing != null)
            {
                Swing.gameObject.SetActive(true);
                Swing.localRotation = closedRot * Quaternion.Euler(OpenEuler);
                ShowShutParts(false);
            }
            Sfx.PlayAt(Sfx.Variant("knock_heavy_", 5), transform.position, 1f, 0.7f, 30, 0);
            Sfx.PlayAt(IsDoor ? "doorOpen_2" : "creak2", transform.position, 1f, 0.8f, 25, 0);
            // Created once and kept: Close only mutes it, and Update raises it toward 0.8 while
            // open, so a reopened target reuses it.
            if (howl == null) howl = Sfx.Loop("wind_howl", transform, Vector3.zero, 0, 1f, 18);
            BodyEffects.Spike(0.7f);
            Subtitles.Sound(IsDoor ? "A door bangs open" : "A window bangs open", 4);
            GameJournal.Note("Vítr rozrazil: " + name);
        }

        private void Close()
        {
            State = Status.Fine;
            CheckedUntil = Time.time + CheckedFor;
            var ns = Interactable.Night != null ? Interactable.Night.State : null;
            // Clamped so closing cannot drive the count below zero.
            if (ns != null) ns.Heat.OpenWindows = Mathf.Max(0, ns.Heat.OpenWindows - 1);
            ShowShut();
            if (howl != null) howl.volume = 0;
            Sfx.PlayAt(IsDoor ? "doorClose_2" : "creak1", transform.position, 0.8f, 1f, 15, 0);
            Sfx.PlayAt("metalLatch", transform.position, 0.6f, 1.1f, 12, 0);
            GameJournal.Note("Zavřel: " + name);
            // Clears the manager's loose reference if it points here and passes this position to
            // PhantomLight.AfterClosing.
            GustManager.Closed(this);
        }

        private void Update()
        {
            // Povolená klička párkrát klapne, než ji utáhneš.
            if (State == Status.Loose && Time.time > nextRattle)
            {
                // Each rattle kicks the leaf to 0.11 × 75 = 8.25°; easing back to 3.75° at 0.12
                // per second takes 0.5 s, so it settles between rattles.
                nextRattle = Time.time + Random.Range(1.6f, 3.2f);
                Sfx.PlayAt("metalLatch", transform.position, 0.45f, Random.Range(1.5f, 1.9f), 14, 0);
                ajar = AjarKick;        // poryv křídlo víc pootevře
            }
            if (State == Status.Loose && Swing != null)
            {
                // Po poryvu se křídlo pomalu vrací do pootevření.
                ajar = Mathf.MoveTowards(ajar, AjarRest, Time.deltaTime * 0.12f);
                Swing.localRotation = closedRot * Quaternion.Euler(OpenEuler * ajar);
            }
            // Otevřeným oknem/dveřmi vítr sílí.
            if (howl != null && State == Status.Open) howl.volume = Mathf.MoveTowards(howl.volume, 0.8f, Time.deltaTime);
        }

    }
}
