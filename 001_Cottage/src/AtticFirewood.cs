using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    // EN: An old chair that can be broken up into logs for the stove when the player's arms are free.
    //     Breaking it up is loud, takes a little time, and may cost a little sanity.
    // CZ: Stará židle, kterou lze rozbít na polena do kamen, když má hráč volné ruce. Rozbít ji je hlučné,
    //     trvá to chvíli a může to stát trochu duševního zdraví.
    public sealed class AtticFirewood : Interactable
    {
        public string PromptText = "Break up the old chair for firewood";
        public string Line = "The old wood splinters under your heel.";
        public int Index;
        public int Logs = 2;
        public float Cost;
        public GameObject Visual;

        private bool gone;

        public override float HoldSeconds => 2.5f;

        // EN: A chair already broken up earlier in the campaign stays gone.
        // CZ: Židle rozbitá už dříve v kampani zůstane pryč.
        private void Start()
        {
            var p = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
            // Each chair owns bit Index of BurntMask. An int shift uses only the low five bits of
            // Index, so only indexes 0 to 31 stay distinct.
            if (p != null && (p.BurntMask & (1 << Index)) != 0)
                Gone();
        }

        /// <summary>
        /// The prompt uses the same arms-full test as Use, so the player is told why nothing
        /// happens.
        /// </summary>
        public override string Prompt => gone || Night == null || Night.State == null ? null
            : WoodStoreInteractable.Carrying > 0 || HeldThing.Current != null ? Loc.T("Your arms are full")
            : Loc.T(PromptText);

        public override void Use()
        {
            // A broken chair or full arms makes Use do nothing: no sound, no sanity cost, no
            // second set of logs.
            if (gone || WoodStoreInteractable.Carrying > 0 || HeldThing.Current != null) return;
            Gone();
            var p = GameFlow.Instance != null ? GameFlow.Instance.Progress : null;
            // The bit is saved at once, so Start hides this chair on every later load.
            if (p != null) p.BurntMask |= 1 << Index;
            Sfx.PlayAt("chop", transform.position, 0.9f, 1f, 18f, 0f);
            Sfx.PlayAt("creak3", transform.position, 0.7f, 1.3f, 14f, 0f);
            WoodStoreInteractable.StartCarry(Logs);
            Subtitles.Show(Line, 5f);
            if (Cost > 0) Night.State.Sanity.Shock(Cost, SanityCause.Past);
            GameJournal.Note("Rozbil na dříví: " + name);
        }

        private void Gone()
        {
            gone = true;
            if (Visual != null) Visual.SetActive(false);
            var c = GetComponent<Collider>();
            if (c != null) c.enabled = false;
        }
    }
}
