/*
 * Builds a seven-night campaign from static data: per-night dates, intro dialogue, rules, visitor
 * definitions and endings. Create is the central path. It starts from Base, or from
 * NightTwo.Create for night 2, and switches night-dependent features on by thresholds. It then
 * schedules visitors with a Random seeded from the progress seed and night number, and adjusts the
 * result using the previous night's echo flags, chopped logs and missing people. Intro with a
 * progress object splices EchoLines into the opening dialogue, and EndingFor with EndingText turns
 * final progress into one of four endings. Methods that take a night number pass it through Clamp,
 * so out-of-range input is treated as night 1 or night 7.
 */
namespace Cottage.Core.Scenarios;

using System.Collections.Generic;

/// <summary>Kampaň o sedmi nocích: data, ranní ozvěny, úvody, sestavení nocí, postavy a konce.</summary>
public static class Campaign
{
    /// <summary>
    /// Upper bound used by Clamp; every night-indexed lookup in this class relies on nights running
    /// from 1 to this value.
    /// </summary>
    public const int Nights = 7;

    // ───────── svět mezi nocemi ─────────
    public const string KnowsDrink = "new_year_slivovice";
    /// <summary>
    /// EchoLines keeps only the first this-many lines in its fixed flag order, so when more flags
    /// are set the later ones never reach the morning.
    /// </summary>
    public const int MaxEchoLines = 2;

    /// <summary>
    /// Holds Nights + 1 entries so that MorningDate can read one past the last night: Date uses
    /// index night - 1 and MorningDate uses index night.
    /// </summary>
    private static readonly string[] Dates =
    {
        "December 30th, 1987", "December 31st, 1987", "January 1st, 1988", "January 2nd, 1988",
        "January 3rd, 1988", "January 4th, 1988", "January 5th, 1988", "January 6th, 1988",
    };

    /// <summary>
    /// Forces any night into 1..Nights: 0 or -3 become 1, and 9 becomes 7. Every public method here
    /// that takes a night number goes through it, which also keeps the Dates indexes in range.
    /// </summary>
    private static int Clamp(int n) => n < 1 ? 1 : n > Nights ? Nights : n;
    /// <summary>
    /// Date of the evening of a night: night 1 reads index 0 and night 7 reads index 6.
    /// </summary>
    public static string Date(int night) => Dates[Clamp(night) - 1];
    /// <summary>
    /// Date of the morning after: night 7 reads index 7, the extra eighth entry, which is why Dates
    /// is one longer than Nights.
    /// </summary>
    public static string MorningDate(int night) => Dates[Clamp(night)];

    /// <summary>Ranní ozvěny minulé noci, nejvýš MaxEchoLines řádků.</summary>
    public static List<string> EchoLines(NightEcho echo)
    {
        // Flags are tested one by one in a fixed priority order, and each set flag adds one line;
        // an echo with no flags set yields an empty list. Example: with LetIn, Circled and Kind
        // set, three lines are collected and the trim below keeps the LetIn and Circled lines.
        var o = new List<string>();
        if (0 != (echo & NightEcho.LetIn))
        {
            o.Add("VAŠEK: Your door stood wide open at dawn. I saw it from the road. What did you let in?");
        }
        if (0 != (echo & NightEcho.Froze))
        {
            o.Add("VAŠEK: They found a man by your fence this morning. Stiff as a board. You heard him knock, didn't you.");
        }
        if (0 != (echo & NightEcho.Hejkal))
        {
            o.Add("VAŠEK: You answered it, didn't you. The one that calls from the trees. Never again, Jan.");
        }
        if (0 != (echo & NightEcho.TurnedAway))
        {
            o.Add("VAŠEK: You left one of ours standing in the frost last night. People talk. They'll carry less up this hill now.");
        }
        if (0 != (echo & NightEcho.Circled))
        {
            o.Add("VAŠEK: Tracks all round your house this morning. Round and round. You made something angry, and it's still about.");
        }
        if (0 != (echo & NightEcho.Watched))
        {
            o.Add("VAŠEK: The snow under your window is trodden flat. Draw the curtains, for God's sake.");
        }
        if (0 != (echo & NightEcho.Kind))
        {
            o.Add("VAŠEK: A quiet night, they say. You did right by whoever came.");
        }
        // Earlier checks win here, so moving one of the if blocks above changes which lines
        // survive this trim.
        if (o.Count > MaxEchoLines) { o.RemoveRange(MaxEchoLines, o.Count - MaxEchoLines); }
        return o;
    }

    /// <summary>Úvodní řádky noci.</summary>
    public static string[] Intro(int night)
    {
        // Because of clamping, the default branch is reached only for night 7 (and any night above
        // 7). Each call builds a fresh array.
        switch (Clamp(night))
        {
            case 1:
                return new string[]
                {
                    "December 30th, 1987. Zálesí.",
                    "VAŠEK: So you're Jan. Your grandma's grandson. You've grown.",
                    "VAŠEK: The road's snowed in behind you. Nobody's getting up here now.",
                    "VAŠEK: I'll bring you wood this evening. Keep the stove going, it'll be minus ten.",
                    "VAŠEK: Her notebook's on the table. She wrote in it every night.",
                    "Vašek trudges off down the hill.",
                };
            case 2:
                return new string[]
                {
                    "December 31st, 1987. Zálesí.",
                    "VAŠEK: Wood's in the hall. That's all I've got.",
                    "VAŠEK: Brok's been barking since noon.",
                    "VAŠEK: Rudolf says you can't get over the ridge now. And he'd know, he did my roof in the summer.",
                    "VAŠEK: Down in the valley they're saying some fellow from Prague went up there.",
                    "VAŠEK: Your grandma had a notebook. Read it.",
                    "VAŠEK: After the bell, don't open to anyone. Not even me. Not unless you're sure it's me.",
                    "Vašek leaves. The bell starts ringing from the chapel.",
                };
            case 3:
                return new string[]
                {
                    "January 1st, 1988.",
                    "VAŠEK: Happy New Year. You look like you didn't sleep a wink.",
                    "VAŠEK: That slivovice last night – my head's still splitting.",
                    "VAŠEK: Rudolf will come up this evening to see if you're alive.",
                    "VAŠEK: Lights on the bog again. Don't you go after them.",
                    "The bell rings from the chapel.",
                };
            case 4:
                return new string[]
                {
                    "January 2nd, 1988.",
                    "VAŠEK: The bell's going to ring an hour early today. The sexton's ill and his boy does it.",
                    "VAŠEK: Brok didn't come home last night.",
                    "VAŠEK: You talk in your sleep, you know. I heard you from the road.",
                    "VAŠEK: Your grandma used to put a knife under the pillow. Don't ask me why.",
                    "The bell rings. Too early.",
                };
            case 5:
                return new string[]
                {
                    "January 3rd, 1988.",
                    "VAŠEK: I went to the churchyard. Your grandma's grave is all trampled round.",
                    "VAŠEK: And there's a little one next to hers. Jan Kubeš, 1953 to 1958.",
                    "VAŠEK: Same name as you. I never knew.",
                    "VAŠEK: Keep that chalk over the door fresh. Three Kings aren't far off.",
                    "Vašek doesn't wait for the bell.",
                };
            case 6:
                return new string[]
                {
                    "January 4th, 1988.",
                    "VAŠEK: Rudolf went up to the gamekeeper's lodge yesterday. He's not back.",
                    "VAŠEK: Old Král, the gamekeeper. Died before the war, they say. And they still see him.",
                    "VAŠEK: This is the last of the wood. I've nothing left.",
                    "VAŠEK: Smoke the house, Jan. Like she did. Every room.",
                    "The bell rings from the chapel.",
                };
            default:
                return new string[]
                {
                    "January 5th, 1988. The eve of Three Kings.",
                    "VAŠEK: Last night of it. Tomorrow the carollers chalk the doors and it's over.",
                    "VAŠEK: Whatever you hear tonight – it's not us.",
                    "VAŠEK: Not even me.",
                    "The bell rings. The last time.",
                };
        }
    }

    /// <summary>Úvod noci s ozvěnami minulé noci vloženými za první řádek (od noci 2).</summary>
    public static string[] Intro(int night, CampaignProgress p)
    {
        // Copied into a List so that echo lines can be inserted.
        var o = new List<string>(Intro(night));
        // Night 1 has no previous night and a null progress has no echo, so both return the intro
        // unchanged.
        if (null == p || Clamp(night) <= 1) { return o.ToArray(); }
        // Echo lines go at index 1, right after the opening date line, and Math.Min keeps the
        // index valid even for an empty intro. Example: night 3 with two echo lines gives the
        // date, both echo lines, then the rest of the intro.
        o.InsertRange(System.Math.Min(1, o.Count), EchoLines(p.Echo));
        return o.ToArray();
    }

    /// <summary>Sestavení noci. Náhoda se odvozuje ze semínka postupu a čísla noci.</summary>
    public static NightConfig Create(int night, CampaignProgress p)
    {
        // Clamped first so that the seed, the feature thresholds and the switch below all see a
        // night from 1 to 7.
        night = Clamp(night);
        // A null progress is replaced with a fresh CampaignProgress, so the rest of the method
        // reads its fields without checks.
        p = p ?? new CampaignProgress();
        // The seed mixes the progress seed with the night, so the same save and night reproduce
        // the same schedule while different nights of one save differ. Every Half, Slot and Next
        // call below draws from this generator in order, so inserting, removing or reordering a
        // draw shifts all later results for existing seeds.
        System.Random rng = new System.Random(p.Seed * 7919 + night * 104729 + 1);
        // Night 2 takes its whole base from NightTwo.Create instead of Base; for that night, only
        // the fields assigned below are set here.
        NightConfig c = (2 == night) ? NightTwo.Create() : Base(night);
        c.Night = night;
        // Night 2's starting logs and woodpile are forced to 2 after NightTwo.Create; chopped logs
        // from earlier nights are still added to the woodpile further down.
        if (2 == night) { c.Supplies.Logs = 2; c.Supplies.Woodpile = 2; }
        // Sanity starts lower each night: night 1 gives 1.0, night 4 gives 0.88 and night 7 gives
        // 0.76. A LetIn echo later subtracts a further 0.05, so night 7 after letting something in
        // starts at 0.71.
        c.StartSanity = 1f - 0.04f * (night - 1);
        // Night 1 is slowed to 0.6, nights 6 and 7 run at 1.25 and the rest at 1. A Circled echo
        // later multiplies this by 1.15, so night 6 becomes 1.4375.
        c.GustPace = ((1 == night) ? 0.6f : ((night >= 6) ? 1.25f : 1f));
        // Feature switches depend only on the night number. Conditions written as >= stay on for
        // every later night, while those written as == (FalseAwakening on 5, Fireworks on 2) apply
        // to a single night.
        c.KnocksOnGlass = night >= 2;
        c.LightInEmptyRoom = night >= 2;
        c.FigureBehindYou = night >= 2;
        c.Mirrors = night >= 2;
        // StillLight is on for night 3, off on nights 4 and 5, and on again from night 6.
        c.StillLight = night == 3 || night >= 6;
        c.ClockHalts = night >= 3;
        c.GrandmaBed = night >= 4;
        c.Nightmare = night >= 4;
        c.Chalk = night >= 5;
        c.FalseAwakening = night == 5;
        c.FrozenBucket = night >= 6;
        c.Fumigation = night >= 6;
        c.Fireworks = night == 2;
        c.HouseSpirit = night >= 2;
        c.SpiritImitated = night >= 6;
        // Nights 1 and 2 receive a null rule from RuleFor.
        c.Rule = RuleFor(night);
        switch (night)
        {
            case 1:
                // Night 1 schedules NightTwo.Vasek around 19 and LateVasek around 26, each
                // jittered by Slot.
                Slot(c, rng, 19f, NightTwo.Vasek());
                Slot(c, rng, 26f, LateVasek());
                break;
            case 2:
                // Night 2's optional visit (60% chance) is added directly rather than through
                // Slot, so its hour stays exactly 18.2 and no jitter value is drawn.
                if (Half(rng, 0.6)) { c.Visits.Add(new ScheduledVisit { Hour = 18.2f, Visitor = Pepik() }); }
                break;
            case 3:
                // Night 3 visits are appended in call order, not sorted by hour: the slot at 25 is
                // added before the optional Karel at 22.5.
                if (Half(rng, 0.6)) { Slot(c, rng, 18.4f, Pepik()); }
                Slot(c, rng, 20f, Rudolf());
                // Half is evaluated before Slot draws its jitter, so this line consumes two random
                // values.
                Slot(c, rng, 25f, Half(rng) ? FalseVasekLearned() : FalseKarel());
                if (Half(rng)) { Slot(c, rng, 22.5f, Karel()); }
                break;
            case 4:
                // Overrides the 17.8 that Base sets from night 3 onward.
                c.KlekaniceHour = 17f;   // zvon celou noc dřív
                Slot(c, rng, 19f, Half(rng) ? Lojza() : FalseLojza());
                Slot(c, rng, 21.5f, Child());
                Slot(c, rng, 26.5f, VasekLookingForBrok());
                break;
            case 5:
                // On night 5, progress decides Tomáš's visit: TomasFroze picks the non-human
                // TomasDead; otherwise the human TomasThanks comes.
                Slot(c, rng, 20.5f, p.TomasFroze ? TomasDead() : TomasThanks());
                Slot(c, rng, 22.8f, Half(rng) ? Karel() : FalseKarel());
                Slot(c, rng, 25.5f, Grandmother());
                break;
            case 6:
                {
                    // One draw sets the order: NightTwo.Vasek comes at 19.5 and FalseVasekLearned
                    // at 27.5, or the reverse, so exactly one of each appears.
                    bool realVasekFirst = Half(rng);
                    Slot(c, rng, 19.5f, realVasekFirst ? NightTwo.Vasek() : FalseVasekLearned());
                    Slot(c, rng, 23f, Gamekeeper());
                    Slot(c, rng, 27.5f, realVasekFirst ? FalseVasekLearned() : NightTwo.Vasek());
                    if (Half(rng)) { Slot(c, rng, 21f, Pepik()); }
                    break;
                }
            default: // noc 7: čtyři hostitelé a mezi ně náhodně vložená jedna postava
                {
                    // Night 7 has five visits: four hosts plus one extra, picked uniformly from
                    // NightTwo.Vasek, Pepik and Karel.
                    VisitorDef[] mix = { NightTwo.Vasek(), Pepik(), Karel() };
                    VisitorDef extra = mix[rng.Next(3)];
                    List<VisitorDef> hosts = new List<VisitorDef>
                    {
                        Host("host_vasek", "false_vasek", "Vašek", "false_vasek"),
                        Host("host_tomas", "tomas_dead", "Tourist", "tourist"),
                        Host("host_babicka", "babicka", "Grandmother", "none"),
                        Host("host_child", "child", "Child", "none"),
                    };
                    // Next(Count + 1) allows any position from 0 to 4, including the end. Example:
                    // index 2 places the extra third, so it gets the 23.8 hour.
                    hosts.Insert(rng.Next(hosts.Count + 1), extra);
                    // Five hours for five entries; the loop pairs them by list position, so the
                    // host list and this array must stay the same length.
                    float[] hours = { 19.3f, 21.5f, 23.8f, 26f, 28.5f };
                    for (int i = 0; i < hosts.Count; i++) { Slot(c, rng, hours[i], hosts[i]); }
                    break;
                }
        }
        // Naštípané dříví z minulých nocí přibude do kůlny.
        c.Supplies.Woodpile += p.ChoppedLogs;
        // Po odmítnutí nesou lidé s dřívím o poleno méně.
        if (0 != (p.Echo & NightEcho.TurnedAway))
        {
            // After a TurnedAway echo, every human carrier scheduled tonight brings one log fewer,
            // but only if it has more than one: Rudolf's 3 becomes 2, while a carrier with 1 or 0
            // is left as is. The change is made on the VisitorDef instances built for this night.
            foreach (ScheduledVisit sv in c.Visits)
            {
                if (sv.Visitor.IsHuman && sv.Visitor.Carrier && sv.Visitor.GiftLogs > 1) { sv.Visitor.GiftLogs--; }
            }
        }
        // Vpuštěná věc ubere na příčetnosti.
        if (0 != (p.Echo & NightEcho.LetIn)) { c.StartSanity -= 0.05f; }
        // Stopy kolem domu zrychlí poryvy.
        if (0 != (p.Echo & NightEcho.Circled)) { c.GustPace *= 1.15f; }

        // Pohřešovaní lidé už nepřijdou.
        if (p.MissingNext.Count > 0) { c.Visits.RemoveAll(v => v.Visitor.IsHuman && p.MissingNext.Exists(id => v.Visitor.Id == id || v.Visitor.Id.StartsWith(id + "_"))); }

        // Volání z lesa se posune, jen když se nestřetne s návštěvou.
        foreach (ForestCall fc in c.ForestCalls)
        {
            // By this point the woodpile, sanity and pace adjustments have run, and human visitors
            // listed in MissingNext have been removed. An id such as vasek removes vasek_brok
            // through the underscore prefix, but not the non-human false_vasek_2. Collisions are
            // therefore checked against the final visit list.
            float was = fc.Hour;
            // Shifts the call by up to 0.4 hours either way; the value is drawn even when it is
            // later discarded, so the random sequence does not depend on collisions.
            float drawn = was + ((float)rng.NextDouble() - 0.5f) * 0.8f;
            bool collides = false;
            for (int i = 0; i < c.Visits.Count; i++)
            {
                // A drawn hour within 0.6 of any visit is rejected, and the call keeps its
                // original hour. Example: a call at 21.5 drawn to 21.8, with a visit at 22.3,
                // differs by 0.5 and so stays at 21.5. Only the drawn hour is tested; the original
                // hour is kept even if a visit sits near it.
                if (System.Math.Abs(c.Visits[i].Hour - drawn) < 0.6f) { collides = true; break; }
            }
            fc.Hour = !collides ? drawn : was;
        }
        return c;
    }

    /// <summary>
    /// Adds a visit jittered by up to 0.3 hours either side of the given hour, consuming one random
    /// draw.
    /// </summary>
    private static void Slot(NightConfig c, System.Random rng, float hour, VisitorDef v)
    {
        c.Visits.Add(new ScheduledVisit { Hour = hour + ((float)rng.NextDouble() - 0.5f) * 0.6f, Visitor = v });
    }

    /// <summary>
    /// True with the given probability: NextDouble lies in [0, 1), so a chance of 0.6 passes for
    /// draws below 0.6, and a chance of 0 never passes.
    /// </summary>
    private static bool Half(System.Random rng, double chance = 0.5) { return rng.NextDouble() < chance; }

    // ───────── pravidla nocí ─────────

    public static NightRule RuleFor(int night)
    {
        // Rules start on night 3; nights 1 and 2 fall to the default and get null. The hour scale
        // runs past 24, as in night 5's light rule from 24 to 26.
        switch (Clamp(night))
        {
            case 3: return NightRule.Dark(22f, 23.5f);
            case 4: return NightRule.Quiet(23f, 24f);
            case 5: return NightRule.Light(24f, 26f);
            case 6: return NightRule.Dark(24f, 25.5f);
            case 7: return NightRule.Quiet(24f, 25.5f);
            default: return null;
        }
    }

    // ░░░░░░░░░░░░░░░░░░░░ SUPPLIES, KNOWLEDGE, FORESTCALLS ░░░░░░░░░░░░░░░░░░░░

    /// <summary>Společný základ noci: délka, teploty, zásoby, otázky, znalosti a volání z lesa.</summary>
    private static NightConfig Base(int n)
    {
        // Night 1 lasts 720 seconds; the formula otherwise gives 990 on night 3 and 1110 on night
        // 7. Outside temperature falls 2 degrees a night from -10, reaching -22 on night 7.
        NightConfig c = new NightConfig
        {
            RealSeconds = (1 == n) ? 720f : 900f + 30f * n,
            OutsideTemp = -10f - 2f * (n - 1),
            StartRoomTemp = (1 == n) ? 13f : 11f,
            StartSpringHours = 4f,
        };
        // Stocks shrink with the night. Matches use integer division, so 6 - n/2 gives 6 on night
        // 1, 5 on nights 2 and 3, and 3 on night 7. Kerosene drops 35 seconds a night, from 585 on
        // night 1 to 375 on night 7. The woodpile is 6, then 2 up to night 4, 1 on nights 5 and 6,
        // and 0 on night 7.
        c.Supplies = new Supplies
        {
            Logs = (n <= 1) ? 3 : 2,
            Woodpile = (n <= 1) ? 6 : ((n <= 4) ? 2 : ((n <= 6) ? 1 : 0)),
            Matches = 6 - n / 2,
            Candles = 2,
            KeroseneSeconds = 620f - 35f * n,
            Salt = (n <= 3) ? 2 : 1,
            Bread = 1,
            Milk = (n == 4 || n == 5) ? 1 : 0,
        };
        // Klekání zvoní od noci 3.
        c.KlekaniceHour = (n >= 3) ? 17.8f : -1f;
        // The KlekaniceHour just above is -1 before night 3, marking a night without a bell.
        // Questions are added cumulatively, so each later night asks everything the earlier ones
        // did plus more.
        c.Questions.Add(NightTwo.AskName);
        c.Questions.Add(NightTwo.AskWhere);
        if (n >= 2) { c.Questions.Add(NightTwo.AskDog); c.Questions.Add(NightTwo.AskRoof); }
        // The drink question relies on KnowsDrink, which is added to Knowledge on the same nights,
        // so the question and its knowledge key appear together.
        if (n >= 3) { c.Questions.Add(AskDrink); }
        // Znalosti z minulých nocí.
        if (n >= 2) { c.Knowledge.Add(NightTwo.KnowsDogName); c.Knowledge.Add(NightTwo.KnowsRoof); c.Knowledge.Add(NightTwo.KnowsTourist); }
        if (n >= 3) { c.Knowledge.Add(KnowsDrink); }
        // Forest calls start on night 3, at 21.5 and 27; Create may move each by up to 0.4 hours
        // unless the new hour lands near a visit.
        if (n >= 3) { c.ForestCalls.Add(new ForestCall { Hour = 21.5f }); c.ForestCalls.Add(new ForestCall { Hour = 27f, Line = "Jan! Jan, help me!" }); }
        return c;
    }

    /// <summary>
    /// A single static instance shared by every night's question list; its RequiresKnowledge value
    /// is the same key Base adds to Knowledge from night 3.
    /// </summary>
    public static readonly Question AskDrink = new Question { Id = "drink", Text = "What did we drink at New Year?", RequiresKnowledge = KnowsDrink, About = "Vašek" };

    // ░░░░░░░░░░░░░░░░░░░░ POSTAVY ░░░░░░░░░░░░░░░░░░░░

    /// <summary>Noc 1, druhý Vašek: falešný, ať se s ním udělá cokoli, odejde.</summary>
    public static VisitorDef LateVasek()
    {
        // Every outcome is Left, so opening, refusing, giving or staying silent all end the visit
        // the same way; it answers only name and where, with QuestionTolerance 3.
        return new VisitorDef
        {
            Id = "late_vasek", NameKey = "Vašek", Voice = "false_vasek", Look = "false_vasek", IsHuman = false,
            Knock = KnockStyle.ExactlyThree, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.EndInField,
            Patience = 45f, QuestionTolerance = 3,
            Answers = { new VisitorAnswer { QuestionId = "name", Line = "It's me, Vašek. Open up, my fingers are falling off." },
                        new VisitorAnswer { QuestionId = "where", Line = "From home. From home." } },
            DefaultLine = "Jan. Open the door.",
            OnOpen = Outcome.Left, OnRefuse = Outcome.Left, OnGift = Outcome.Left, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Noc 3, pravý Rudolf: slivovici nezná; po otevření nese dříví, mléko a sirky.</summary>
    public static VisitorDef Rudolf()
    {
        // Human carrier with GiftLogs 3, which the TurnedAway adjustment in Create lowers to 2.
        // His drink answer says he was not there, whereas the false visitors claim to have drunk.
        return new VisitorDef
        {
            Id = "rudolf", NameKey = "Rudolf", IsHuman = true, Knock = KnockStyle.Irregular,
            BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromRoad, Patience = 70f,
            Look = "vasek",
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Rudolf. Vašek sent me to see if you're still alive." },
                new VisitorAnswer { QuestionId = "where", Line = "From the village. Up the road, through the drifts." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok? That's Vašek's dog. Why?" },
                new VisitorAnswer { QuestionId = "roof", Line = "I did. Vašek's roof, last summer. Who's asking?" },
                new VisitorAnswer { QuestionId = "drink", Line = "Ask Vašek, I wasn't there." },
            },
            DefaultLine = "Hello? Kubeš?",
            Carrier = true,
            OnOpen = Outcome.BroughtWood, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
            GiftLogs = 3, GiftMilk = 1, GiftMatches = 3,
        };
    }

    /// <summary>Falešný Vašek, který se naučil střechu i slivovici; napodobuje Vaška a láká na dar.</summary>
    public static VisitorDef FalseVasekLearned()
    {
        // Starts from NightTwo.FalseVasek and overrides fields, so anything not set here comes
        // from that definition.
        VisitorDef v = NightTwo.FalseVasek();
        v.Id = "false_vasek_2";
        v.Voice = "false_vasek_2";
        v.Look = "false_vasek";
        // RemoveAll before Add leaves exactly one roof answer; the added drink answer lets it
        // respond to the question asked from night 3.
        v.Answers.RemoveAll(a => a.QuestionId == "roof");
        v.Answers.Add(new VisitorAnswer { QuestionId = "roof", Line = "Rudolf, last summer. Open the door, Jan." });
        v.Answers.Add(new VisitorAnswer { QuestionId = "drink", Line = "We drank. We drank together, Jan." });
        v.PushSeconds = 10f;
        // As with FalseKarel and FalseLojza, whose Imitates values equal the Ids of Karel and
        // Lojza, this holds the id of the visitor it copies.
        v.Imitates = "vasek";
        v.BaitGift = true;
        v.GiftMilk = 1;
        return v;
    }

    /// <summary>Noc 4, Jeníček: není člověk; otevření ublíží, dar ho usmíří.</summary>
    public static VisitorDef Child()
    {
        // Non-human with Look none: opening gives Harmed and a gift gives Appeased, while refusing
        // and silence both give Left. Also the base of the night-7 child host.
        return new VisitorDef
        {
            Id = "child", NameKey = "Child", Look = "none", IsHuman = false,
            Knock = KnockStyle.Irregular, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.Barefoot,
            Patience = 60f, QuestionTolerance = 3,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Jeníček. Let me in, I'm cold." },
                new VisitorAnswer { QuestionId = "where", Line = "From the snow. I've been in the snow so long." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok is a good dog." },
                new VisitorAnswer { QuestionId = "roof", Line = "Granny says don't climb on the roof." },
                new VisitorAnswer { QuestionId = "drink", Line = "Milk. Granny gives me milk." },
            },
            DefaultLine = "Can I come in? It's cold.",
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Left, OnGift = Outcome.Appeased, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Noc 4, pravý Vašek hledající Broka: zná všechny odpovědi, po otevření pomůže.</summary>
    public static VisitorDef VasekLookingForBrok()
    {
        // Human with all five answers and four GuestLines; only opening yields Helped, and every
        // other response sends him home. Scheduled on night 4 around 26.5, and dropped if
        // MissingNext contains vasek or vasek_brok.
        return new VisitorDef
        {
            Id = "vasek_brok", NameKey = "Vašek", Look = "vasek", IsHuman = true,
            Knock = KnockStyle.Irregular, BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromForest,
            Patience = 55f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "It's me, Vašek, for God's sake. Brok's run off." },
                new VisitorAnswer { QuestionId = "where", Line = "From the edge of the forest. I've been calling him for an hour." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok! That's who I'm looking for!" },
                new VisitorAnswer { QuestionId = "roof", Line = "Rudolf. Jan, please, it's freezing." },
                new VisitorAnswer { QuestionId = "drink", Line = "Slivovice, the night before last. Open up." },
            },
            DefaultLine = "Jan! Have you seen Brok?",
            GuestLines =
            {
                "He's never run off before. Not once in nine years.",
                "Your grandma had him for a week once, when he was a pup. He wouldn't go near the bedroom.",
                "You know what they say in the village? That she knew things. That she made a deal.",
                "Listen. That's not the wind.",
            },
            OnOpen = Outcome.Helped, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
            GiftMatches = 3,
        };
    }

    /// <summary>Noc 5: živý turista, co se vrátil poděkovat.</summary>
    public static VisitorDef TomasThanks()
    {
        // Picked on night 5 only when TomasFroze is false; it has no answer for the drink
        // question.
        return new VisitorDef
        {
            Id = "tomas", NameKey = "Tourist", Look = "tourist", IsHuman = true,
            Knock = KnockStyle.Irregular, BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromRoad, Patience = 70f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "It's Tomáš, from New Year's Eve. I wanted to thank you." },
                new VisitorAnswer { QuestionId = "where", Line = "From the valley. I brought you something." },
                new VisitorAnswer { QuestionId = "dog", Line = "I still don't know any dog, sorry!" },
                new VisitorAnswer { QuestionId = "roof", Line = "I really don't know, I'm from Prague." },
            },
            DefaultLine = "Hello? It's Tomáš.",
            GuestLines =
            {
                "I couldn't stop thinking about this house. About you, up here alone.",
                "The people in the valley cross themselves when I say where I was.",
                "That light I followed on the ridge – I saw it again, from the road. It was by your fence.",
                "Jan... your grandmother's photograph. The boy in it. He looks exactly like you.",
            },
            OnOpen = Outcome.Helped, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
            GiftMatches = 6, GiftLogs = 2,
        };
    }

    /// <summary>Pravý Karel z horské služby: zná vše, po otevření pomůže.</summary>
    public static VisitorDef Karel()
    {
        // Karel and FalseKarel give word-for-word the same name answer, so that question alone
        // cannot tell them apart; their other answers, knock style, breath and tracks differ.
        return new VisitorDef
        {
            Id = "karel", NameKey = "Karel", Look = "tourist", IsHuman = true,
            Knock = KnockStyle.Irregular, BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromRoad, Patience = 70f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Karel Dvořák, mountain rescue. We're looking for a man from Prague." },
                new VisitorAnswer { QuestionId = "where", Line = "From the hut on the ridge. My lads are down by the road." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok? Vašek's dog, isn't it. He came up to the hut this morning." },
                new VisitorAnswer { QuestionId = "roof", Line = "Rudolf did half the roofs in the valley. Why?" },
                new VisitorAnswer { QuestionId = "drink", Line = "I wasn't drinking, I was on duty." },
            },
            DefaultLine = "Hello! Mountain rescue! Anyone home?",
            GuestLines =
            {
                "We found a rucksack by the bog. Empty. Just the rucksack.",
                "Your grandmother used to give us tea when we came through. Every winter.",
                "Strange thing. The tracks we followed ended in the middle of the field.",
                "I'll stay till it's light, if you don't mind. I don't fancy that road in the dark.",
            },
            OnOpen = Outcome.Helped, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
            GiftMatches = 3,
        };
    }

    /// <summary>Falešný Karel: napodobuje Karla, otevření ublíží.</summary>
    public static VisitorDef FalseKarel()
    {
        // Unlike the real Karel, refusing yields Circled and a gift yields Appeased; PushSeconds
        // and QuestionTolerance are set only on non-human definitions in this class.
        return new VisitorDef
        {
            Id = "false_karel", NameKey = "Karel", Look = "tourist", IsHuman = false,
            Knock = KnockStyle.ExactlyThree, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.EndInField,
            Patience = 65f, QuestionTolerance = 2, PushSeconds = 9f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Karel Dvořák, mountain rescue. We're looking for a man from Prague." },
                new VisitorAnswer { QuestionId = "where", Line = "From the ridge. From the ridge." },
                new VisitorAnswer { QuestionId = "dog", Line = "Dogs. Dogs don't like the snow." },
                new VisitorAnswer { QuestionId = "roof", Line = "Open the door and I'll tell you." },
                new VisitorAnswer { QuestionId = "drink", Line = "We drank together. Don't you remember?" },
            },
            DefaultLine = "Mountain rescue. Open the door.",
            Imitates = "karel",
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Circled, OnGift = Outcome.Appeased, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Pepík, kostelníkův kluk: nese chleba a mléko.</summary>
    public static VisitorDef Pepik()
    {
        // Human carrier bringing bread and milk; no GiftLogs value is set here.
        return new VisitorDef
        {
            Id = "pepik", NameKey = "Pepík", Look = "none", IsHuman = true,
            Knock = KnockStyle.Irregular, BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromRoad, Patience = 50f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "It's Pepík, the sexton's boy. Mrs Vašková sent me with bread." },
                new VisitorAnswer { QuestionId = "where", Line = "From the village. Dad's ringing the bell." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok! He followed me halfway." },
                new VisitorAnswer { QuestionId = "roof", Line = "Mr Rudolf. He fell off ours." },
                new VisitorAnswer { QuestionId = "drink", Line = "Grown-ups had slivovice. I had cocoa." },
            },
            DefaultLine = "Mister? It's me, Pepík.",
            Carrier = true,
            GiftBread = 1, GiftMilk = 1,
            OnOpen = Outcome.BroughtWood, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
        };
    }

    /// <summary>Noc 4, pravý pošťák Lojza: nese sirky, sůl a babiččin dopis.</summary>
    public static VisitorDef Lojza()
    {
        // The only visitor here with a GiftLetter; on night 4 a single draw schedules either this
        // or FalseLojza around 19, never both.
        return new VisitorDef
        {
            Id = "lojza", NameKey = "Lojza", Look = "vasek", IsHuman = true,
            Knock = KnockStyle.Irregular, BreathOnGlass = true, ShadowStill = false, Tracks = Tracks.FromRoad, Patience = 55f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Lojza, the post. There's a letter for your grandmother." },
                new VisitorAnswer { QuestionId = "where", Line = "From the post office in the valley. Third time up this week." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok bit me twice. I know Brok." },
                new VisitorAnswer { QuestionId = "roof", Line = "Rudolf. Everybody knows Rudolf." },
                new VisitorAnswer { QuestionId = "drink", Line = "On duty, son. A drop, maybe." },
            },
            DefaultLine = "Post! Kubeš!",
            Carrier = true,
            GiftMatches = 4, GiftSalt = 1,
            GiftLetter = "A letter addressed to grandmother, postmarked yesterday – in her own handwriting: \"Jeníček, if you are reading this, I didn't finish it. Whatever the last page says, don't open on the last night.\"",
            OnOpen = Outcome.BroughtWood, OnRefuse = Outcome.WentHome, OnGift = Outcome.WentHome, OnSilent = Outcome.WentHome,
        };
    }

    /// <summary>Noc 4, falešný Lojza: napodobuje pošťáka a láká na dar.</summary>
    public static VisitorDef FalseLojza()
    {
        // Same name answer and the same matches and salt gifts as Lojza, plus BaitGift; opening
        // gives Harmed.
        return new VisitorDef
        {
            Id = "false_lojza", NameKey = "Lojza", Look = "false_vasek", IsHuman = false,
            Knock = KnockStyle.ExactlyThree, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.EndInField,
            Patience = 60f, QuestionTolerance = 2, PushSeconds = 8f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Lojza, the post. There's a letter for your grandmother." },
                new VisitorAnswer { QuestionId = "where", Line = "From the post. The post." },
                new VisitorAnswer { QuestionId = "dog", Line = "What dog would bite the post?" },
                new VisitorAnswer { QuestionId = "roof", Line = "The letter is for you. Open." },
                new VisitorAnswer { QuestionId = "drink", Line = "I don't drink. Open the door." },
            },
            DefaultLine = "A letter. Open the door.",
            Imitates = "lojza",
            BaitGift = true,
            GiftMatches = 4, GiftSalt = 1,
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Circled, OnGift = Outcome.Appeased, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Noc 5, babička ze hřbitova.</summary>
    public static VisitorDef Grandmother()
    {
        // Scheduled on night 5 around 25.5 and used as the base of the night-7 grandmother host;
        // it has no drink answer.
        return new VisitorDef
        {
            Id = "babicka", NameKey = "Grandmother", Look = "none", IsHuman = false,
            Knock = KnockStyle.Irregular, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.Barefoot,
            Patience = 70f, QuestionTolerance = 2, PushSeconds = 10f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "It's your granny, Jeníček. Let me in." },
                new VisitorAnswer { QuestionId = "where", Line = "From the churchyard. It's so cold there." },
                new VisitorAnswer { QuestionId = "dog", Line = "Brok always barked at me. Now he doesn't." },
                new VisitorAnswer { QuestionId = "roof", Line = "Rudolf. I paid him in eggs." },
            },
            DefaultLine = "Jeníček... open the door.",
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Circled, OnGift = Outcome.Appeased, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Hostitel noci 7: převezme postavu podle hlasu a chová se jako věc za dveřmi.</summary>
    public static VisitorDef Host(string id, string voice, string nameKey, string look)
    {
        // The voice string picks the base definition; false_vasek and any unrecognised voice fall
        // through to NightTwo.FalseVasek.
        VisitorDef v;
        switch (voice)
        {
            case "tomas_dead": v = TomasDead(); break;
            case "babicka": v = Grandmother(); break;
            case "child": v = Child(); break;
            default: v = NightTwo.FalseVasek(); break;
        }
        // Identity, knock, patience, push time and all four outcomes are overwritten, so every
        // host acts the same at the door while keeping its base answers, tracks, breath, shadow
        // and tolerance. Example: host_tomas keeps TomasDead's answers but knocks Irregular
        // instead of ExactlyThree, with PushSeconds 12 instead of 8.
        v.Id = id; v.Voice = voice; v.NameKey = nameKey; v.Look = look; v.IsHuman = false;
        v.Knock = KnockStyle.Irregular;
        v.Patience = 60f; v.PushSeconds = 12f;
        v.OnOpen = Outcome.Harmed; v.OnRefuse = Outcome.Circled; v.OnGift = Outcome.Appeased; v.OnSilent = Outcome.Left;
        return v;
    }

    /// <summary>
    /// Checks run in priority order and the first match wins: any Harmed outcome last night gives
    /// Opened; otherwise two or more frozen humans give Alone; otherwise stale chalk or three or
    /// more creatures let in give NextWinter; otherwise SixthOfJanuary. Example: 1 frozen, 3 let in
    /// and fresh chalk gives NextWinter. A null lastNight skips only the first check; p is read
    /// without a null check.
    /// </summary>
    public static Ending EndingFor(CampaignProgress p, MorningReport lastNight, bool chalkFresh)
    {
        if (null != lastNight && lastNight.Count(Outcome.Harmed) > 0) { return Ending.Opened; }
        if (p.HumansFrozen >= 2) { return Ending.Alone; }
        if (!chalkFresh || p.CreaturesLetIn >= 3) { return Ending.NextWinter; }
        return Ending.SixthOfJanuary;
    }

    /// <summary>
    /// Maps each of the four endings to its closing text; any other value returns an empty string.
    /// </summary>
    public static string EndingText(Ending e)
    {
        switch (e)
        {
            case Ending.Opened: return "You opened. In the morning the carollers find the door wide open and the house cold. Nobody answers.";
            case Ending.Alone: return "You kept them all out. All of them. In spring, when the snow goes, they find what it hid by the fence.";
            case Ending.NextWinter: return "The carollers write K+M+B over your door. In the snow beneath it, bare footprints are already waiting for next winter.";
            case Ending.SixthOfJanuary: return "January 6th. The carollers chalk K+M+B over the door. For the first time in thirty years you remember that winter – and you can bear it.";
            default: return "";
        }
    }

    /// <summary>Noc 5: mrtvý turista, pokud minule zmrzl u plotu.</summary>
    public static VisitorDef TomasDead()
    {
        // Chosen on night 5 only when TomasFroze is set, and the base of the night-7 tourist host;
        // unlike TomasThanks, it is non-human, knocks ExactlyThree and has Tracks FromForest.
        return new VisitorDef
        {
            Id = "tomas_dead", NameKey = "Tourist", Look = "tourist", IsHuman = false,
            Knock = KnockStyle.ExactlyThree, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.FromForest,
            Patience = 65f, QuestionTolerance = 2, PushSeconds = 8f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Tomáš. Tomáš Beneš. You left me outside." },
                new VisitorAnswer { QuestionId = "where", Line = "From your fence. I lay by your fence." },
                new VisitorAnswer { QuestionId = "dog", Line = "What dog. What dog." },
                new VisitorAnswer { QuestionId = "roof", Line = "It's so cold. Open." },
            },
            DefaultLine = "Open the door. It's so cold.",
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Circled, OnGift = Outcome.Appeased, OnSilent = Outcome.Left,
        };
    }

    /// <summary>Noc 6: hajný Král, dar ho neusmíří.</summary>
    public static VisitorDef Gamekeeper()
    {
        // Appears on night 6 only, around 23. A gift yields Left instead of Appeased, and its
        // PushSeconds of 16 is the largest set in this class.
        return new VisitorDef
        {
            Id = "kral", NameKey = "Gamekeeper", Look = "kral", IsHuman = false,
            Knock = KnockStyle.ExactlyThree, BreathOnGlass = false, ShadowStill = true, Tracks = Tracks.EndInField,
            Patience = 70f, QuestionTolerance = 2, PushSeconds = 16f,
            Answers =
            {
                new VisitorAnswer { QuestionId = "name", Line = "Král. The gamekeeper. Open, I'm tracking something." },
                new VisitorAnswer { QuestionId = "where", Line = "From the lodge. Down through the forest." },
                new VisitorAnswer { QuestionId = "dog", Line = "Dogs don't come near me." },
                new VisitorAnswer { QuestionId = "roof", Line = "I don't climb roofs." },
            },
            DefaultLine = "Open up. It's on your side of the door.",
            OnOpen = Outcome.Harmed, OnRefuse = Outcome.Circled, OnGift = Outcome.Left, OnSilent = Outcome.Left,
        };
    }
}
