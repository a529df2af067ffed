/*
 * Plain data for one night: clock length, temperatures, starting supplies, scripted visits and
 * forest calls, an optional rule, and switches for individual events, all with defaults so a
 * config can be filled in partially.
 */
using System.Collections.Generic;

namespace Cottage.Core
{
    /// <summary>Volání z lesa v danou hodinu.</summary>
    public sealed class ForestCall
    {
        public float Hour;
        public float Duration = 12f;
        public string Line = "Hey! Hey!";
    }

    /// <summary>
    /// Jedna noc jako data.
    /// </summary>
    public sealed class NightConfig
    {
        public int Night;
        public float RealSeconds = 960f;       // 16 minut noci
        public float OutsideTemp = -14f;
        public float StartRoomTemp = 12f;
        /// <summary>
        /// This matches the default of the spring parameter in NightClock's constructor.
        /// </summary>
        public float StartSpringHours = 4f;

        /// <summary>
        /// Each config creates its own Supplies and empty lists, so configs never share them and
        /// none start null.
        /// </summary>
        public Supplies Supplies = new Supplies();
        public List<string> Knowledge = new List<string>();
        public List<Question> Questions = new List<Question>();
        public List<ScheduledVisit> Visits = new List<ScheduledVisit>();
        public List<ForestCall> ForestCalls = new List<ForestCall>();
        /// <summary>
        /// Rule stays null unless it is set; no rule object is created by default.
        /// </summary>
        public NightRule Rule;

        public bool StillLight;
        public bool Fireworks;
        public bool Nightmare;
        public bool FalseAwakening;
        public bool SpiritImitated;

        /// <summary>Hodina, kdy přijde Klekanice; -1 = nepřijde.</summary>
        public float KlekaniceHour = -1f;
        public float WatchedWindowShare = 0.35f;
        /// <summary>Úvodní příčetnost.</summary>
        public float StartSanity = 1f;
        public float GustPace = 1f;
        /// <summary>
        /// The event switches all default to true, so a night turns an event off rather than on.
        /// </summary>
        public bool KnocksOnGlass = true;
        public bool LightInEmptyRoom = true;
        public bool FigureBehindYou = true;
        public bool Mirrors = true;
        public bool ClockHalts = true;
        public bool GrandmaBed = true;
        public bool Chalk = true;
        public bool FrozenBucket = true;
        public bool Fumigation = true;
        public bool HouseSpirit = true;
    }
}
