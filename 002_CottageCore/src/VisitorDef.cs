using System.Collections.Generic;

namespace Cottage.Core {
    /// <summary>
    /// A fixed subject the player may ask about at the door. Not a conversation: the visitor
    /// says the same thing to anyone who asks the same thing, because the test is in what
    /// they DO, not what they say.
    /// </summary>
    public sealed class Question {
        public string Id;
        public string Text;

        /// <summary>The visitor's NameKey this question is about, when it is about one in particular.</summary>
        public string About;

        /// <summary>What is asked instead, when the one at the door is someone else.</summary>
        public string TextOther;
        /// <summary>Only knowledge already won may be asked.</summary>
        public string RequiresKnowledge;

        /// <summary>The text to ask this visitor with.</summary>
        public string TextFor(VisitorDef v) {
            // Text is used when the question is about no one, when no visitor is given, or when it
            // is about this visitor.
            return About != null && v != null && v.NameKey != About ? TextOther : Text;
        }
    }

    /// <summary>One subject and the fixed way this visitor answers it.</summary>
    public sealed class VisitorAnswer {
        public string QuestionId;
        public string Line;
    }

    public sealed class VisitorDef {
        public string Id;
        public string NameKey;

        /// <summary>Name of the voice asset to speak this visitor with.</summary>
        public string Voice;
        /// <summary>Name of the look asset to draw this visitor with.</summary>
        public string Look;

        /// <returns>Voice if set, otherwise Id — what the game should actually speak with.</returns>
        public string VoiceId { get { return Voice ?? Id; } }
        public string LookId { get { return Look ?? Id; } }

        /// <summary>True for a human traveller, false for everything the forest sends.</summary>
        public bool IsHuman;

        /// <summary>How this one knocks.</summary>
        public KnockStyle Knock;

        /// <summary>Whether breath forms on the glass, and whether the shadow stays still.</summary>
        public bool BreathOnGlass;
        public bool ShadowStill;

        /// <summary>
        /// The first answer with the id wins. Questions with no answer get DefaultLine.
        /// </summary>
        public string AnswerFor(string questionId) {
            for (int i = 0; i < Answers.Count; i++)
                if (Answers[i].QuestionId == questionId) return Answers[i].Line;
            return DefaultLine;
        }

        /// <summary>
        /// Any decision not listed maps to Outcome.None.
        /// </summary>
        public Outcome OutcomeFor(Decision d) {
            switch (d) {
                case Decision.Open: return OnOpen;
                case Decision.Refuse: return OnRefuse;
                case Decision.Gift: return OnGift;
                case Decision.Silent: return OnSilent;
                default: return Outcome.None;
            }
        }

        /// <summary>What the snow under the door says.</summary>
        public Tracks Tracks;

        public float PushSeconds;

        public Outcome OnOpen, OnRefuse, OnGift, OnSilent;

        /// <summary>What coming to the door was worth.</summary>
        public int GiftLogs;
        public int GiftMatches;

        /// <summary>Whether the matches are left on the step along with the wood.</summary>
        public bool Carrier;

        public int GiftBread;
        public int GiftMilk;
        /// <summary>A letter left on the step along with the wood.</summary>
        public string GiftLetter;
        public int GiftSalt;

        /// <summary>A creature that leaves spoiled gifts on the step as it goes.</summary>
        public bool BaitGift;

        /// <summary>Who a doppelgänger is standing in as.</summary>
        public string Imitates;
        public float Patience = 60f;
        public int QuestionTolerance = int.MaxValue;

        /// <summary>A creature's answer to a question nobody gave it.</summary>
        public string DefaultLine = "...";

        public List<VisitorAnswer> Answers = new List<VisitorAnswer>();
        public List<string> GuestLines = new List<string>();
    }
}
