using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// What wore the nerves down tonight, read from the sanity ledger: the largest causes for the
    /// breakdown screen, the whole ledger for the journal.
    /// </summary>
    public static class DrainReport
    {
        /// <summary>How many causes the failure screen names.</summary>
        const int ScreenCauses = 3;
        /// <summary>Below this share a cause is too small to blame on the failure screen.</summary>
        const float ScreenMinimum = 0.02f;

        /// <summary>One readable label per cause, in English for Loc and in Czech for the journal.</summary>
        static readonly Dictionary<SanityCause, (string En, string Cs)> Labels = new Dictionary<SanityCause, (string, string)>
        {
            { SanityCause.Night, ("The long night", "Dlouhá noc") },
            { SanityCause.Dark, ("The dark", "Tma") },
            { SanityCause.DarkNoMatches, ("The dark, with no matches left", "Tma, když došly sirky") },
            { SanityCause.DarkNoKerosene, ("The dark, with the lamp run dry", "Tma, když došel petrolej") },
            { SanityCause.Open, ("A door or window left open", "Otevřené dveře nebo okno") },
            { SanityCause.Neglect, ("The cottage left untended", "Zanedbaná chalupa") },
            { SanityCause.Mirror, ("The uncovered mirror", "Nezakryté zrcadlo") },
            { SanityCause.Clock, ("The stopped clock", "Zastavené hodiny") },
            { SanityCause.Bed, ("Her unmade bed", "Její rozestlaná postel") },
            { SanityCause.Chalk, ("The faded chalk mark", "Vybledlý znak křídou") },
            { SanityCause.Unsmoked, ("The rooms left unsmoked", "Nevykouřené světnice") },
            { SanityCause.Phantoms, ("The feeling that someone is there", "Pocit, že tu někdo je") },
            { SanityCause.Gust, ("The wind bursting in", "Vítr, který se vlámal dovnitř") },
            { SanityCause.HouseNoise, ("Noises in the house", "Zvuky v domě") },
            { SanityCause.Spirit, ("The house spirit", "Domácí duch") },
            { SanityCause.LetIn, ("What you let in", "Co jsi pustil dovnitř") },
            { SanityCause.AtDoor, ("Whoever stood at the door", "Kdo stál za dveřmi") },
            { SanityCause.WrongGuest, ("The guest who was not right", "Host, se kterým něco nebylo v pořádku") },
            { SanityCause.CellarHatch, ("The cellar hatch", "Poklop do sklepa") },
            { SanityCause.Past, ("Her things, and the past", "Její věci a vzpomínky") },
            { SanityCause.Sleep, ("Bad dreams", "Zlé sny") },
            { SanityCause.Klekanice, ("The Klekanice", "Klekanice") },
            { SanityCause.StillLight, ("The light that stood still", "Světlo, které stálo") },
            { SanityCause.Unseen, ("Something unseen", "Něco, co nebylo vidět") },
            { SanityCause.Outdoors, ("Being outside at night", "Venku v noci") },
            { SanityCause.BrokenRule, ("Her rule, broken", "Porušené pravidlo") },
            { SanityCause.Other, ("Other frights", "Jiná leknutí") },
        };

        /// <summary>A share of the whole nerves (1.0) as whole percent.</summary>
        static int Percent(float amount) => Mathf.RoundToInt(amount * 100f);

        /// <summary>The causes that wore the nerves down most, largest first, in the shown language.</summary>
        public static List<string> FailureLines(SanityModel sanity)
        {
            var lines = new List<string>();
            foreach (var d in sanity.Ledger.Top(ScreenCauses, ScreenMinimum))
                lines.Add(Loc.T(Labels[d.Cause].En) + " – " + Percent(d.Amount) + " %");
            return lines;
        }

        /// <summary>The whole ledger with its total, in Czech like every journal line.</summary>
        public static List<string> JournalLines(NightState night)
        {
            var ledger = night.Sanity.Ledger;
            var lines = new List<string> { $"Úbytek nervů podle příčin, celkem {Percent(ledger.Total)} %:" };
            foreach (var d in ledger.Sorted())
                lines.Add($"  {Labels[d.Cause].Cs} – {d.Amount * 100f:0.0} %");
            return lines;
        }
    }
}
