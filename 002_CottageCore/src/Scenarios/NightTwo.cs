/*
 * Builds the second night's data as plain object graphs: three visitor definitions, four door
 * questions and a NightConfig that schedules them. The knowledge keys link the parts by string.
 * AskDog and AskRoof name a key in RequiresKnowledge, and Create lists all three keys in
 * Knowledge. Visitor answers point at questions through the same Id strings, such as "dog". Create
 * is the single entry point and calls each visitor factory once to fill Visits.
 */
using System;
using System.Collections.Generic;

namespace Cottage.Core.Scenarios
{
    /// <summary>
    /// Bit flags: each member is a distinct power of two, so several can be combined in one value.
    /// For example, LetIn | Kind = 1 + 64 = 65, while None (0) means no flag is set.
    /// </summary>
    [Flags]
    public enum NightEcho
    {
        None = 0,
        LetIn = 1 << 0,
        Froze = 1 << 1,
        TurnedAway = 1 << 2,
        Circled = 1 << 3,
        Watched = 1 << 4,
        Hejkal = 1 << 5,
        Kind = 1 << 6,
    }

    /// <summary>
    /// Not a flags enum: exactly one ending applies, and None = 0 is what an unset field holds.
    /// </summary>
    public enum Ending
    {
        None = 0,
        Opened = 1,
        Alone = 2,
        NextWinter = 3,
        SixthOfJanuary = 4,
    }

    public static class NightTwo
    {
        /// <summary>
        /// The questions and Create refer to these keys only through the constants, so a key's
        /// string value needs changing in one place only.
        /// </summary>
        public const string KnowsDogName = "vasek_dog_brok";
        public const string KnowsRoof = "roof_fixed_by_gamekeeper";
        public const string KnowsTourist = "tourist_on_ridge";

        /// <summary>
        /// Static instances: the same Question objects go into every config that Create returns, so
        /// changing a field on one changes it for all of them.
        /// </summary>
        public static readonly Question AskName = new Question { Id = "name", Text = "Who's there?" };
        public static readonly Question AskWhere = new Question { Id = "where", Text = "Where did you come from?" };

        /// <summary>
        /// A gated question: RequiresKnowledge names KnowsDogName. About and TextOther hold a
        /// second wording that names Vašek instead of addressing the visitor directly.
        /// </summary>
        public static readonly Question AskDog = new Question
        {
            Id = "dog",
            Text = "What's your dog called?",
            RequiresKnowledge = KnowsDogName,
            About = "Vašek",
            TextOther = "What's Vašek's dog called?",
        };

        public static readonly Question AskRoof = new Question
        {
            Id = "roof",
            Text = "Who fixed your roof?",
            RequiresKnowledge = KnowsRoof,
            About = "Vašek",
            TextOther = "Who fixed Vašek's roof?",
        };

        /// <summary>
        /// Returns a new instance on each call. His "name" line is word for word the same as
        /// FalseVasek's, so that question alone cannot tell them apart. The irregular knock, breath
        /// on the glass, moving shadow and tracks from the road all differ from the imitator's
        /// settings.
        /// </summary>
        public static VisitorDef Vasek()
        {
            var v = new VisitorDef
            {
                Id = "vasek",
                NameKey = "Vašek",
                IsHuman = true,
                Knock = KnockStyle.Irregular,
                BreathOnGlass = true,
                ShadowStill = false,
                Tracks = Tracks.FromRoad,
                Patience = 60f,
            };
            v.Answers.Add(new VisitorAnswer { QuestionId = "name", Line = "It's me, Vašek. Open up, my fingers are falling off." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "where", Line = "From home, where else. I brought you some wood." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "dog", Line = "Brok. What's got into you, boy?" });
            v.Answers.Add(new VisitorAnswer { QuestionId = "roof", Line = "Rudolf, last summer. Why are you asking me this?" });
            v.Answers.Add(new VisitorAnswer { QuestionId = "drink", Line = "Slivovice. Don't remind me, my head's still splitting." });
            v.DefaultLine = "Jan? You there?";
            v.Carrier = true;
            v.OnOpen = Outcome.BroughtWood;
            // Every decision except Open maps to WentHome, so only opening the door gives
            // BroughtWood.
            v.OnRefuse = Outcome.WentHome;
            v.OnGift = Outcome.WentHome;
            v.OnSilent = Outcome.WentHome;
            v.GiftLogs = 4;
            v.GiftMilk = 1;
            return v;
        }

        /// <summary>
        /// A human who still comes from the forest. His dog and roof answers give neither known
        /// fact, so those questions get no confirmation from him. He is the only visitor here with
        /// GuestLines. Every decision except Open maps to Froze.
        /// </summary>
        public static VisitorDef Tourist()
        {
            var v = new VisitorDef
            {
                Id = "tourist",
                NameKey = "Tourist",
                IsHuman = true,
                Knock = KnockStyle.Irregular,
                BreathOnGlass = true,
                ShadowStill = false,
                Tracks = Tracks.FromForest,
                Patience = 80f,
            };
            v.Answers.Add(new VisitorAnswer { QuestionId = "name", Line = "Tomáš. Tomáš Beneš, from Prague. Please, I got lost on the ridge." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "where", Line = "From the ridge, through the forest. I saw your window." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "dog", Line = "What dog? I'm not from here, I swear." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "roof", Line = "I... I don't understand. Please, it's so cold." });
            v.DefaultLine = "Please... is anyone there?";
            v.GuestLines.Add("Thank you. I really thought that was it, up on the ridge.");
            v.GuestLines.Add("There was a light in the forest. It didn't move. I followed it for an hour.");
            v.GuestLines.Add("Your grandmother? I'm sorry. Was she the one who... no. Nothing.");
            v.GuestLines.Add("Do you hear that? Like somebody walking on the roof.");
            v.OnOpen = Outcome.Helped;
            v.OnRefuse = Outcome.Froze;
            v.OnGift = Outcome.Froze;
            v.OnSilent = Outcome.Froze;
            v.GiftMatches = 5;
            return v;
        }

        /// <summary>
        /// Imitates equals Vasek's Id and NameKey matches his, but IsHuman is false and every
        /// physical sign is reversed. He is the only visitor that sets QuestionTolerance (2) and
        /// PushSeconds (8).
        /// </summary>
        public static VisitorDef FalseVasek()
        {
            var v = new VisitorDef
            {
                Id = "false_vasek",
                NameKey = "Vašek",
                IsHuman = false,
                Knock = KnockStyle.ExactlyThree,
                BreathOnGlass = false,
                ShadowStill = true,
                Tracks = Tracks.EndInField,
                Patience = 70f,
                QuestionTolerance = 2,
                PushSeconds = 8f,
            };
            v.Answers.Add(new VisitorAnswer { QuestionId = "name", Line = "It's me, Vašek. Open up, my fingers are falling off." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "where", Line = "From home. From home." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "dog", Line = "Brok. Brok. You know that." });
            v.Answers.Add(new VisitorAnswer { QuestionId = "roof", Line = "The roof is fine. Open the door, Jan." });
            v.DefaultLine = "Jan. Open the door.";
            v.Imitates = "vasek";
            v.BaitGift = true;
            v.GiftMilk = 1;
            // Each of the four decisions gives a different outcome here: Open gives Harmed, Refuse
            // gives Circled, Gift gives Appeased and Silent gives Left.
            v.OnOpen = Outcome.Harmed;
            v.OnRefuse = Outcome.Circled;
            v.OnGift = Outcome.Appeased;
            v.OnSilent = Outcome.Left;
            return v;
        }

        /// <summary>
        /// Builds a fresh config on each call with new visitor objects but the shared Question
        /// instances. KeroseneSeconds (480) is half of RealSeconds (960).
        /// </summary>
        public static NightConfig Create()
        {
            // Hours keep rising past 24 instead of wrapping around. Visits at 19.5, 23 and 26.5
            // and forest calls at 21, 24.5 and 28 therefore each stay in ascending order and
            // alternate: visit, call, visit, call, visit, call.
            return new NightConfig
            {
                Night = 2,
                RealSeconds = 960f,
                OutsideTemp = -14f,
                StartRoomTemp = 11f,
                StartSpringHours = 4f,
                Supplies = new Supplies
                {
                    Logs = 3,
                    Matches = 8,
                    Candles = 2,
                    KeroseneSeconds = 480f,
                    Salt = 2,
                    Bread = 1,
                    Milk = 1,
                    Woodpile = 6,
                },
                Knowledge = new List<string> { KnowsDogName, KnowsRoof, KnowsTourist },
                Questions = new List<Question> { AskName, AskWhere, AskDog, AskRoof },
                KlekaniceHour = 17.8f,
                Fireworks = true,
                Visits = new List<ScheduledVisit>
                {
                    new ScheduledVisit { Hour = 19.5f, Visitor = Vasek() },
                    new ScheduledVisit { Hour = 23f, Visitor = Tourist() },
                    new ScheduledVisit { Hour = 26.5f, Visitor = FalseVasek() },
                },
                ForestCalls = new List<ForestCall>
                {
                    new ForestCall { Hour = 21f },
                    new ForestCall { Hour = 24.5f },
                    new ForestCall { Hour = 28f, Line = "Jan! Jan, help me!" },
                },
            };
        }
    }
}
