/*
 * Keeps campaign progress across sessions in Unity PlayerPrefs, under keys that share one prefix.
 * Load reads each field with a fallback default and rebuilds the name set from a comma-joined
 * string. It also unpacks six cellar flags from a single integer bitmask. Save writes the same
 * keys, packs those flags into the same bits and flushes. Reset overwrites everything with a fresh
 * progress object that has a new random seed. HasProgress reads only the stored night.
 */
using UnityEngine;
using Cottage.Core.Scenarios;

namespace Cottage
{
    /// <summary>
    /// Stav noci a kampaně, co přežije zavření.
    /// </summary>
    public static class CampaignSave
    {
        /// <summary>
        /// Every key starts with this prefix, so changing it leaves earlier saves unread.
        /// </summary>
        const string Key = "Cottage.Campaign.";

        public static CampaignProgress Load()
        {
            var missingNext = PlayerPrefs.GetString(Key + "MissingNext", "");
            // A missing key falls back to its default: night 1, flags false, counters and masks
            // zero. Night is clamped to 1..Campaign.Nights, so a stored 0 loads as 1 and a value
            // past the last night loads as the last night. Echo is restored from its stored int
            // value.
            var p = new CampaignProgress
            {
                Night = Mathf.Clamp(PlayerPrefs.GetInt(Key + "Night", 1), 1, Campaign.Nights),
                TomasFroze = PlayerPrefs.GetInt(Key + "TomasFroze", 0) == 1,
                TomasHelped = PlayerPrefs.GetInt(Key + "TomasHelped", 0) == 1,
                HumansFrozen = PlayerPrefs.GetInt(Key + "HumansFrozen", 0),
                CreaturesLetIn = PlayerPrefs.GetInt(Key + "CreaturesLetIn", 0),
                Seed = PlayerPrefs.GetInt(Key + "Seed", 0),
                ChoppedLogs = PlayerPrefs.GetInt(Key + "ChoppedLogs", 0),
                CleanedMask = PlayerPrefs.GetInt(Key + "CleanedMask", 0),
                ScatteredMask = PlayerPrefs.GetInt(Key + "ScatteredMask", 0),
                BurntMask = PlayerPrefs.GetInt(Key + "BurntMask", 0),
                DiaryPages = PlayerPrefs.GetInt(Key + "DiaryPages", 0),
                Echo = (NightEcho)PlayerPrefs.GetInt(Key + "Echo", 0),
            };
            // Empty pieces are skipped, so an empty string (Split gives one empty entry) or
            // doubled commas add no names. Names must not contain commas, because Save joins them
            // with the same separator.
            foreach (var name in missingNext.Split(',')) if (name.Length > 0) p.MissingNext.Add(name);
            // Bit layout, shared with Save: 1 sacks moved, 2 key, 4 unlocked, 8 visited, 16 tin
            // taken, 32 mitten taken. For example, a stored 11 (1+2+8) loads as sacks moved, key
            // held and cellar visited, with the rest false.
            int cellarBits = PlayerPrefs.GetInt(Key + "Cellar", 0);
            p.CellarSacksMoved = (cellarBits & 1) != 0;
            p.CellarKey = (cellarBits & 2) != 0;
            p.CellarUnlocked = (cellarBits & 4) != 0;
            p.CellarVisited = (cellarBits & 8) != 0;
            p.CellarTinTaken = (cellarBits & 16) != 0;
            p.MittenTaken = (cellarBits & 32) != 0;
            return p;
        }

        public static void Save(CampaignProgress p)
        {
            PlayerPrefs.SetInt(Key + "Night", p.Night);
            PlayerPrefs.SetInt(Key + "TomasFroze", p.TomasFroze ? 1 : 0);
            PlayerPrefs.SetInt(Key + "TomasHelped", p.TomasHelped ? 1 : 0);
            PlayerPrefs.SetInt(Key + "HumansFrozen", p.HumansFrozen);
            PlayerPrefs.SetInt(Key + "CreaturesLetIn", p.CreaturesLetIn);
            PlayerPrefs.SetInt(Key + "Seed", p.Seed);
            PlayerPrefs.SetInt(Key + "ChoppedLogs", p.ChoppedLogs);
            PlayerPrefs.SetInt(Key + "CleanedMask", p.CleanedMask);
            PlayerPrefs.SetInt(Key + "ScatteredMask", p.ScatteredMask);
            PlayerPrefs.SetInt(Key + "BurntMask", p.BurntMask);
            PlayerPrefs.SetInt(Key + "DiaryPages", p.DiaryPages);
            PlayerPrefs.SetInt(Key + "Echo", (int)p.Echo);
            // An empty set is stored as an empty string, which Load reads back as no names.
            PlayerPrefs.SetString(Key + "MissingNext", string.Join(",", p.MissingNext));
            // Packs the flags into the same bits that Load unpacks; the two must stay in step.
            PlayerPrefs.SetInt(Key + "Cellar",
                (p.CellarSacksMoved ? 1 : 0) | (p.CellarKey ? 2 : 0) | (p.CellarUnlocked ? 4 : 0)
                | (p.CellarVisited ? 8 : 0) | (p.CellarTinTaken ? 16 : 0) | (p.MittenTaken ? 32 : 0));
            // Flushes to disk at once instead of waiting for Unity to write on quit.
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            // Random.Range with ints excludes the maximum, so the seed falls in 1..int.MaxValue-1
            // and is never 0. Every other field keeps whatever CampaignProgress starts with.
            Save(new CampaignProgress { Seed = Random.Range(1, int.MaxValue) });
        }

        /// <summary>
        /// A missing key counts as night 1, so with no save this reads false.
        /// </summary>
        public static bool HasProgress => PlayerPrefs.GetInt(Key + "Night", 1) > 1;
    }
}
