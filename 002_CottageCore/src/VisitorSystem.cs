/*
 * Shared vocabulary for the door encounters. It covers how a visitor arrives and knocks, what the
 * player decides, what results, and why sanity drops. It also holds two small value structs.
 */
namespace Cottage.Core
{
    public enum Tracks
    {
        FromRoad,
        FromForest,
        EndInField,
        Barefoot,
    }

    public enum KnockStyle
    {
        Irregular,
        ExactlyThree,
    }

    /// <summary>
    /// None is member 0, so a default Outcome reads as no result yet.
    /// </summary>
    public enum Outcome
    {
        None,
        BroughtWood,
        Helped,
        Froze,
        WentHome,
        Harmed,
        Circled,
        Appeased,
        Left,
        Repelled,
    }

    /// <summary>
    /// None (0) is the default value, so an unset Decision is distinguishable from any of the four
    /// actual choices.
    /// </summary>
    public enum Decision
    {
        None,
        Open,
        Refuse,
        Gift,
        Silent,
    }

    public enum SanityCause
    {
        Night,
        Dark,
        DarkNoMatches,
        DarkNoKerosene,
        Open,
        Neglect,
        Mirror,
        Clock,
        Bed,
        Chalk,
        Unsmoked,
        Phantoms,
        Gust,
        HouseNoise,
        Spirit,
        LetIn,
        AtDoor,
        WrongGuest,
        CellarHatch,
        Past,
        Sleep,
        Klekanice,
        StillLight,
        Unseen,
        Outdoors,
        BrokenRule,
        Other,
    }

    /// <summary>
    /// Pairs a sanity loss with its cause, so every drained amount can be attributed to one
    /// SanityCause.
    /// </summary>
    public struct DrainEntry
    {
        public SanityCause Cause;
        public float Amount;
    }

    public enum SpeechKind
    {
        Nothing,
        Question,
        Refuse,
        Gift,
    }

    /// <summary>
    /// The default value is Kind Nothing with a null QuestionId.
    /// </summary>
    public struct SpeechMatch
    {
        public SpeechKind Kind;
        public string QuestionId;
    }
}
