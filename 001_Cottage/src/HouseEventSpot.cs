/*
 * Resolves one kind of house event: the prompt shows and Use works only while HouseEvents reports
 * that kind as active, and the hold length comes from Hold.
 */
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Místo, kde hráč podržením vyřeší aktivní událost domu.
    /// </summary>
    public sealed class HouseEventSpot : Interactable
    {
        public HouseEvents.Kind Kind;
        public string PromptText;
        public float Hold;
        public override float HoldSeconds => Hold;

        public override string Prompt
        {
            get
            {
                var he = HouseEvents.Instance;
                if (he == null || he.Active != Kind) return null;
                if (Interactable.Night == null || Interactable.Night.State == null) return null;
                return Loc.T(PromptText);
            }
        }

        public override void Use()
        {
            var he = HouseEvents.Instance;
            // Checked again because the event may have ended between the prompt showing and the
            // use arriving.
            if (he == null || he.Active != Kind) return;
            Sfx.PlayAt("metalLatch", transform.position, 0.4f, 1.3f, 8, 0);
            PlayerHands.Reach(0.6f);
            he.Resolve(Kind);
        }
    }
}
