using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Předmět, který hráč právě drží v ruce.
    /// </summary>
    public static class HeldThing
    {
        /// <summary>
        /// A static field: one value is shared by all code, starting as null.
        /// </summary>
        public static CleanupItem Current;
    }
}
