/*
 * Models a duty that applies between two hours. Active tests the window, and Tick adds up the
 * seconds spent breaking the rule and hands out strikes up to MaxStrikes. Kept reports success
 * once the window has passed with no strikes. The static factories build the three rule kinds with
 * their texts and allowances.
 */
namespace Cottage.Core
{
    public enum RuleKind { None, DarkHour, QuietHour, KeepLight }

    /// <summary>
    /// Noční pravidlo: povinnost platná v rozmezí hodin, s tolerancí porušení před každým úderem.
    /// </summary>
    public sealed class NightRule
    {
        public RuleKind Kind;
        public float FromHour, ToHour;
        public string Text;        // znění pravidla
        public string StartLine;   // řádek na začátku
        public string BrokenLine;  // řádek při porušení
        public string KeptLine;    // řádek při udržení

        public float Allowance = 12f;   // sekundy porušení na jeden úder
        public int MaxStrikes = 3;

        public float BrokenSeconds { get; private set; }
        public int Strikes { get; private set; }

        /// <summary>
        /// The window is half-open: a rule from 20 to 22 is active at 20.0 but not at 22.0, and
        /// Kind None is never active.
        /// </summary>
        public bool Active(float hour) => Kind != RuleKind.None && hour >= FromHour && hour < ToHour;
        public bool Over(float hour) => hour >= ToHour;

        /// <summary>Udržel se, když jeho čas skončil.</summary>
        public bool Kept(float hour) => Kind != RuleKind.None && Over(hour) && Strikes == 0;

        /// <summary>Počítá porušení; true, když právě padl další úder.</summary>
        public bool Tick(float dt, float hour, bool breaking)
        {
            // Time counts only while the rule is being broken inside its window, and nothing more
            // builds up once MaxStrikes is reached.
            if (dt <= 0f || !breaking || !Active(hour) || Strikes >= MaxStrikes) return false;
            BrokenSeconds += dt;
            // BrokenSeconds is never reset, so strike n falls at n times Allowance in total: with
            // 12 s and 3 strikes, strikes fall at 12, 24 and 36 seconds of breaking.
            float due = Allowance * (Strikes + 1);
            if (BrokenSeconds < due) return false;
            Strikes++;
            return true;
        }

        /// <summary>
        /// Text keeps {0} and {1} placeholders so the from and to hours can be formatted in.
        /// </summary>
        public static NightRule Dark(float from, float to) => new NightRule
        {
            Kind = RuleKind.DarkHour, FromHour = from, ToHour = to, Allowance = 12f,
            Text   = "Her rule for tonight: from {0} till {1} no light may be seen from the house",
            StartLine = "It is time. No light may show outside now. Draw the curtains.",
            BrokenLine = "Light in the window. Out in the field something turns towards it.",
            KeptLine   = "The hour is over. Nothing came to the light."
        };

        /// <summary>
        /// The quiet hour is the strictest, with 6 s per strike against 12 for the dark hour and 15
        /// for keeping a light.
        /// </summary>
        public static NightRule Quiet(float from, float to) => new NightRule
        {
            Kind = RuleKind.QuietHour, FromHour = from, ToHour = to, Allowance = 6f,
            Text   = "Her rule for tonight: from {0} till {1} tread softly. Nothing in the house may hear you walk",
            StartLine = "It is time. Softly now. Crouch, and go slowly.",
            BrokenLine = "The boards answer your step. Something in the walls goes still and listens.",
            KeptLine   = "The hour is over. You can walk upright again."
        };

        public static NightRule Light(float from, float to) => new NightRule
        {
            Kind = RuleKind.KeepLight, FromHour = from, ToHour = to, Allowance = 15f,
            Text   = "Her rule for tonight: from {0} till {1} a light must burn in the house, lamp or candle",
            StartLine = "It is time. A light has to burn now, lamp or candle.",
            BrokenLine = "Dark. Something moves where the light should be.",
            KeptLine   = "The hour is over. The light held."
        };
    }
}
