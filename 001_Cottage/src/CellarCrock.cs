/*
 * Runs a salt crock in the cellar with two interactions and a one-time scare. The first use only
 * looks: it shows a subtitle, adds the contract to the notebook and sets an instance flag. Each
 * later use flips MittenTaken in the shared campaign progress and shows or hides the mitten object
 * to match. Separately, Update watches the player's distance. The first time the player comes
 * within 1.8 units, it marks the cellar visited and starts a timed sequence of knocks, a whisper,
 * a sanity shock and footsteps at the window. Progress comes from GameFlow, and each path checks
 * that it exists.
 */
using System.Collections;
using Cottage.Core;
using Cottage.Core.Scenarios;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Kamenáč se solí ve sklepě. Ve víku je Jeníčkova smlouva; v soli leží
    /// šedá dětská rukavička, kterou lze vzít a zase vrátit. Při první návštěvě
    /// sklepa se za oknem ozve klepání.
    /// </summary>
    public sealed class CellarCrock : Interactable
    {
        public GameObject Mitten;
        public Transform Window;

        /// <summary>
        /// The same text is passed through Loc.T when it goes into the notebook, so it also serves
        /// as the lookup key.
        /// </summary>
        public const string Contract =
            "Jeníček. The grey mitten in the salt is not yours. You were wearing it when you came back. The one who brought you back gave it to you. If you want to be free, give back what it gave. On the threshold, with bread and salt, in your full name. Don't open. Never open. What it will take back, I don't know. Perhaps the winter you can't remember.";

        /// <summary>
        /// Null when there is no GameFlow; Taken then reads false, so the mitten shows.
        /// </summary>
        CampaignProgress P => GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
        bool Taken => P != null && P.MittenTaken;
        /// <summary>
        /// Not saved, so after a reload the first use only looks again, even if the mitten was
        /// already taken.
        /// </summary>
        bool looked;
        /// <summary>
        /// Blocks a second start while the sequence runs; CellarVisited then prevents any later
        /// start.
        /// </summary>
        bool eventRunning;

        void Start()
        {
            // Restores visibility from saved progress: a taken mitten stays hidden.
            if (Mitten != null) Mitten.SetActive(!Taken);
        }

        /// <summary>
        /// The first look needs a longer hold, 1.5 s, than each later toggle at 0.8 s.
        /// </summary>
        public override float HoldSeconds => looked ? 0.8f : 1.5f;

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null) return null;
                if (!looked) return Loc.T("Look into the crock of salt");
                return Taken ? Loc.T("Put the grey mitten back in the salt") : Loc.T("Take the grey mitten");
            }
        }

        public override void Use()
        {
            if (!looked)
            {
                looked = true;
                Subtitles.Show("A stone crock full of salt. Deep in it, a grey child's mitten. Grandmother never knitted this one.", 7);
                Notebook.AddLetter(Loc.T(Contract));
                GameJournal.Note("Sklep: hrnec se solí, šedá rukavička, smlouva ve víku.");
                return;
            }
            // Without progress, uses after the look do nothing.
            if (P == null) return;
            // The same action both takes and returns the mitten.
            P.MittenTaken = !P.MittenTaken;
            if (Mitten != null) Mitten.SetActive(!P.MittenTaken);
            PlayerHands.Reach(0.8f);
            Subtitles.Show(P.MittenTaken ? "You put it in your pocket. It is colder than the salt."
                : "You bury it in the salt again. Your hand stops aching.", 4);
            GameJournal.Note(P.MittenTaken ? "Vzal šedou rukavičku." : "Vrátil šedou rukavičku do soli.");
        }

        void Update()
        {
            var p = P;
            var night = Night;
            // CellarVisited is saved as cellar bit 8 by CampaignSave, so once it is set and saved,
            // the event never runs again.
            if (eventRunning || p == null || p.CellarVisited || night == null
                || night.State == null || night.Player == null) return;
            if (Vector3.Distance(night.Player.position, transform.position) > 1.8f) return;
            // Set before the coroutine starts so the next frame cannot start it a second time.
            p.CellarVisited = true;
            StartCoroutine(FirstVisit(night));
        }

        IEnumerator FirstVisit(NightRunner n)
        {
            eventRunning = true;
            var s = n.State;
            // Without a Window transform, the window sounds play one unit above the crock.
            var wp = Window != null ? Window.position : transform.position + Vector3.up;
            var spirit = Object.FindFirstObjectByType<HouseSpirit>();
            // The hiss in the wall plays only if a HouseSpirit exists and is Fed.
            if (spirit != null && spirit.Fed)
            {
                Sfx.PlayAt("scratch_wall", transform.position + Vector3.up * 0.5f, 0.35f, 1.6f, 8f);
                Subtitles.Directional("A hiss inside the wall", transform.position);
            }
            yield return new WaitForSeconds(3f);
            // tři rány na okno
            for (int i = 0; i < 3; i++)
            {
                // The clip names are indexed, knock_medium_0 to knock_medium_2, one for each
                // knock, with 0.55 s between them.
                Sfx.PlayAt("knock_medium_" + i, wp, 0.5f, 1.15f, 14f, 2500f);
                yield return new WaitForSeconds(0.55f);
            }
            // Timeline: 3 s wait, about 1.65 s of knocks, 1.6 s pause, then whisper, shock and
            // spike, then 8 s until two snow steps 0.8 s apart.
            yield return new WaitForSeconds(1.6f);
            Subtitles.Show("A whisper through the boards – your own voice, small: \"Granny? Granny, let me in.\"", 6);
            s.Sanity.Shock(0.08f, SanityCause.CellarHatch);
            BodyEffects.Spike(0.4f);
            yield return new WaitForSeconds(8f);
            Sfx.PlayAt(Sfx.Variant("step_snow_", 5), wp + Vector3.up * 0.4f, 0.35f, 0.9f, 20f);
            yield return new WaitForSeconds(0.8f);
            Sfx.PlayAt(Sfx.Variant("step_snow_", 5), wp + new Vector3(1, 0.4f, 0), 0.25f, 0.9f, 20f);
            eventRunning = false;
        }
    }
}
