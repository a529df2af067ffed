namespace Cottage.Core {
    /// <summary>A visitor due to appear at a moment in the night.</summary>
    public sealed class ScheduledVisit {
        /// <summary>
        /// Compared against NightClock.Hour. NightState sorts visits by it before the night begins.
        /// </summary>
        public float Hour;
        public VisitorDef Visitor;
    }
}
