/*
 * Hands over diary pages from a chest, one per search, keeping the count found in the saved
 * progress. Start puts pages already found back into the notebook. Use gives the next page only
 * from FromNight on, and only if fewer than night − 1 pages are held.
 */
using UnityEngine;
using Cottage.Core;
using Cottage.Core.Scenarios;

namespace Cottage
{
    /// <summary>
    /// Grandmother's chest. Each search hands over the next diary page, at most one page per night
    /// after the first; pages already found are put back into the notebook on load.
    /// </summary>
    public sealed class DiaryChest : Interactable
    {
        public int FromNight = 2;   // pages turn up from this night on
        public static readonly string[] Pages =
        {
            "Diary, 4. 1. 1958. Jeníček has a fever. The doctor can't get up the hill. Tonight somebody knocked and asked for him by name.",
            "5. 1. 1958. It said: give me the boy and I'll leave this house alone for good. I said no. The fever got worse.",
            "5. 1. 1958, night. I opened. God forgive me, I opened the door. It took him on the threshold.",
            "6. 1. 1958. In the morning Jeníček was asleep in his bed. Warm. He remembers nothing. He won't touch salt.",
            "Every winter since, it comes for the rest of the debt. Thirty years I've kept it out. Now it's your turn, Jeníček.",
        };

        void Start()
        {
            var p = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
            if (p != null)
                for (int i = 0; i < p.DiaryPages && i < Pages.Length; i++)
                    Notebook.AddLetter(Loc.T(Pages[i]));
        }

        /// <summary>
        /// Per instance: once used, the prompt hides and further Use calls return.
        /// </summary>
        bool searched;

        /// <summary>
        /// No prompt once searched, or while there is no night state.
        /// </summary>
        public override string Prompt =>
            searched || Night == null || Night.State == null ? null : Loc.T("Search grandmother's chest");
        public override float HoldSeconds => 1.5f;

        public override void Use()
        {
            if (searched) return;
            searched = true;
            var gf = GameFlow.Instance;
            var p = gf != null ? gf.Progress : null;
            // Without GameFlow the night counts as 2 and progress is null, so the first page is
            // shown but its count is not saved.
            int night = gf != null ? gf.NightNumber : 2;
            Sfx.PlayAt("creak2", transform.position, 0.7f, 0.9f, 10f, 0f);
            Sfx.PlayAt("bookFlip1", transform.position, 0.5f, 1f, 8f, 0f);

            int have = p != null ? p.DiaryPages : 0;
            // Night 3 with one page held: 1 < 2, so page 2 is given; with two held, the chest is
            // empty.
            if (night < FromNight || have >= Pages.Length || have >= night - 1)
            {
                Subtitles.Show("Linen, moth balls, a christening gown. Nothing else.", 4f);
                return;
            }
            // have is zero-based, so Pages[have] is page have + 1; the count is saved before it is
            // shown.
            if (p != null) p.DiaryPages = have + 1;
            Notebook.AddLetter(Loc.T(Pages[have]));
            Subtitles.ShowRaw(Loc.T(Pages[have]), 10f);
            Night.State.Sanity.Shock(0.04f, SanityCause.Past);
            GameJournal.Note($"Babiččin deník, strana {have + 1}.");
        }
    }
}
