using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Kbelík s vodou. Během noci zamrzne; led se dá rozbít a za čas zamrzne znovu.
    /// </summary>
    public sealed class WaterBucket : Interactable
    {
        public float FirstFreezeAt = 0.18f;
        public float RefreezeSeconds = 240f;
        /// <summary>
        /// Stays negative until the ice is first broken. Update uses it to tell the first freeze
        /// from a refreeze.
        /// </summary>
        private float refreezeAt = -1f;
        public Renderer Ice;

        public static WaterBucket Instance { get; private set; }

        /// <summary>
        /// The most recently awakened bucket becomes Instance. OnDestroy clears only its own
        /// reference.
        /// </summary>
        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>Zamrzlý, dokud led někdo nerozbije.</summary>
        public bool Frozen { get; private set; }

        private void Start()
        {
            // Led je na začátku skrytý.
            if (Ice != null) Ice.enabled = false;
        }

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null || !Frozen) return null;
                return Loc.T("Break the ice");
            }
        }

        public override void Use()
        {
            // Ice breaks only while frozen, and the refreeze timer starts from this moment.
            if (!Frozen) return;
            Frozen = false;
            if (Ice != null) Ice.enabled = false;
            // Po rozbití asi za čtyři minuty zamrzne zase.
            refreezeAt = Time.time + RefreezeSeconds;
            Sfx.PlayAt("frost_crackle", transform.position, 0.8f, 1.3f, 10f);
            Sfx.PlayAt(Sfx.Variant("log_thud_", 5), transform.position, 0.3f, 1.8f, 8f);   // rozbití ledu
            PlayerHands.Reach(0.6f);
            GameJournal.Note("Rozbil led v kbelíku.");
        }

        /// <summary>Zamrazí kbelík.</summary>
        public void Freeze()
        {
            // Freezing twice does nothing. Freeze can be called before the progress threshold.
            if (Frozen) return;
            Frozen = true;
            if (Ice != null) Ice.enabled = true;
        }

        private void Update()
        {
            var run = NightRunner.Instance;
            if (run == null || !run.Running || run.State == null)
                return;
            // No freeze check runs while the bucket is frozen or on nights without a frozen
            // bucket.
            if (Frozen || !run.State.Config.FrozenBucket)
                return;
            // První zámrz podle postupu noci, další až po rozbití ledu.
            if (refreezeAt < 0f ? run.State.Clock.Progress >= FirstFreezeAt : Time.time >= refreezeAt)
                Freeze();
        }
    }
}
