using System;
using System.Collections.Generic;

namespace Cottage.Core
{
    /// <summary>
    /// A visit runs Approaching, Silence, then Knocking and AtDoor, going back to Knocking on each
    /// re-knock. Pushing only follows a refusal, and Resolved is final.
    /// </summary>
    public enum EncounterPhase { Approaching, Silence, Knocking, AtDoor, Pushing, Resolved }

    /// <summary>
    /// Jedna návštěva od chvíle, kdy se blíží, do chvíle, kdy padne rozhodnutí.
    /// </summary>
    public sealed class DoorEncounter
    {
        public VisitorDef Visitor { get; }
        public EncounterPhase Phase { get; private set; }
        public float PhaseTime { get; private set; }      // sekundy v aktuální fázi
        public float TimeAtDoor { get; private set; }     // celkový čas, co je venku
        public int KnockCount { get; private set; }
        public int QuestionsAsked => asked.Count;
        public bool Angered { get; private set; }
        public bool ObservedShadow { get; private set; }
        public bool ObservedBreath { get; private set; }
        public Decision Decision { get; private set; }
        public Outcome Outcome { get; private set; }
        public bool Resolved => Phase == EncounterPhase.Resolved;

        public event Action<EncounterPhase> PhaseChanged;
        public event Action<KnockStyle> Knocked;
        public event Action PushStarted;

        public float ApproachSeconds = 14f;
        public float SilenceSeconds = 7f;
        public float KnockingSeconds = 3f;
        public float ReknockInterval = 10f;
        public float QuestionSeconds = 5f;
        public float BarGraceSeconds = 1.2f;

        readonly List<string> asked = new List<string>();
        public float UnheldPushSeconds { get; private set; }
        public bool DoorForced { get; private set; }

        /// <summary>Závora je držena – tlak na dveře se nepočítá.</summary>
        public bool BarHeld;
        /// <summary>Na prahu je sůl – škodu od nečlověka odrazí.</summary>
        public bool SaltLine;
        public bool IsPushing => Phase == EncounterPhase.Pushing;
        public bool DoorWasOpened => Decision == Decision.Open || DoorForced;

        public DoorEncounter(VisitorDef visitor)
        {
            Visitor = visitor ?? throw new ArgumentNullException(nameof(visitor));
            Phase = EncounterPhase.Approaching;
        }

        /// <summary>Lze klepat nebo odpovídat?</summary>
        public bool CanInteract => Phase == EncounterPhase.Knocking || Phase == EncounterPhase.AtDoor;
        public bool HasAsked(string questionId) => asked.Contains(questionId);

        /// <summary>
        /// Time at the door builds up only while Knocking or AtDoor, and patience is checked only
        /// in AtDoor, so a visitor never gives up in the middle of a knock.
        /// </summary>
        public void Tick(float dt)
        {
            if (dt <= 0f || Resolved) return;
            PhaseTime += dt;
            switch (Phase)
            {
                case EncounterPhase.Approaching:
                    if (PhaseTime >= ApproachSeconds) SetPhase(EncounterPhase.Silence);
                    break;
                case EncounterPhase.Silence:
                    if (PhaseTime >= SilenceSeconds) Knock();
                    break;
                case EncounterPhase.Knocking:
                    TimeAtDoor += dt;
                    if (PhaseTime >= KnockingSeconds) SetPhase(EncounterPhase.AtDoor);
                    break;
                case EncounterPhase.AtDoor:
                    TimeAtDoor += dt;
                    if (TimeAtDoor >= Visitor.Patience) { Resolve(Decision.Silent); break; }
                    if (PhaseTime >= ReknockInterval) Knock();
                    break;
                case EncounterPhase.Pushing:
                    // Each tick adds at most 0.3 s of unheld push. With the 1.2 s grace, that
                    // takes at least four unheld ticks. The count is not reset when the bar is
                    // held again.
                    if (!BarHeld) UnheldPushSeconds += Math.Min(dt, 0.3f);
                    // Forcing is checked before the push timeout, so if both happen on the same
                    // tick the door counts as forced.
                    if (UnheldPushSeconds >= BarGraceSeconds) { DoorForced = true; Resolve(Decision); break; }
                    if (PhaseTime >= Visitor.PushSeconds) Resolve(Decision);
                    break;
            }
        }

        /// <summary>Položí otázku; vrátí odpověď, nebo null, pokud otázku nelze položit.</summary>
        public string Ask(Question q)
        {
            if (q == null || !CanInteract || HasAsked(q.Id)) return null;
            asked.Add(q.Id);
            // A question uses up patience, but running out is only caught on the next AtDoor tick.
            // While Knocking, resetting PhaseTime also delays the move to AtDoor.
            TimeAtDoor += QuestionSeconds;
            PhaseTime = 0f;   // čas na práhu se počítá od poslední otázky
            string answer = Visitor.AnswerFor(q.Id);
            // nečlověk, který dostal víc otázek, než snese, se urazí
            if (!Visitor.IsHuman && asked.Count > Visitor.QuestionTolerance)
            {
                // With a tolerance of 2, the third question angers. The answer is still returned
                // after the visit resolves.
                Angered = true;
                Resolve(Decision.Silent);
            }
            return answer;
        }

        /// <summary>Pohled oknem na stín. Dokud se návštěva blíží nebo je rozhodnuto, nic neukáže.</summary>
        public bool ObserveShadow()
        {
            // Works from Silence through Pushing. The flag records the look even when it shows
            // nothing.
            if (Phase == EncounterPhase.Approaching || Resolved) return false;
            ObservedShadow = true;
            return Visitor.ShadowStill;
        }

        /// <summary>Pohled na dech na skle. Dokud se návštěva blíží nebo je rozhodnuto, nic neukáže.</summary>
        public bool ObserveBreath()
        {
            if (Phase == EncounterPhase.Approaching || Resolved) return false;
            ObservedBreath = true;
            return Visitor.BreathOnGlass;
        }

        /// <summary>
        /// Vrací true, pokud rozhodnutí něco spustilo. Odmítnutý nečlověk se nejdřív
        /// opře do dveří a teprve pak se návštěva uzavře.
        /// </summary>
        public bool Decide(Decision d)
        {
            // Only while Knocking or AtDoor. None is ignored and returns false.
            if (!CanInteract || d == Decision.None) return false;
            if (d == Decision.Refuse && !Visitor.IsHuman && Visitor.PushSeconds > 0f)
            {
                // Decision is stored now so that the later Resolve keeps Refuse. Outcome stays
                // unset until the push ends.
                Decision = d;
                UnheldPushSeconds = 0f;
                SetPhase(EncounterPhase.Pushing);
                PushStarted?.Invoke();
                return true;
            }
            Resolve(d);
            return true;
        }

        void Knock()
        {
            // Re-knocks count as well.
            KnockCount++;
            SetPhase(EncounterPhase.Knocking);
            Knocked?.Invoke(Visitor.Knock);
        }

        void Resolve(Decision d)
        {
            Decision = d;
            // A forced door outranks anger, and both outrank the visitor's own outcome for the
            // decision.
            Outcome = DoorForced ? Outcome.Harmed
                    : Angered ? Outcome.Circled
                    : Visitor.OutcomeFor(d);
            // sůl na prahu odrazí škodu od nečlověka
            if (!Visitor.IsHuman && SaltLine && Outcome == Outcome.Harmed) Outcome = Outcome.Repelled;
            // The phase is set last so that PhaseChanged handlers already see the final Decision
            // and Outcome.
            SetPhase(EncounterPhase.Resolved);
        }

        void SetPhase(EncounterPhase p)
        {
            Phase = p;
            PhaseTime = 0f;
            PhaseChanged?.Invoke(p);
        }
    }
}
