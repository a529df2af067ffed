using Cottage.Core.Scenarios;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Grows a decoration a little each night, reaching its full size at night seven.
    ///
    /// The scale is interpolated from <see cref="FirstNight"/> on night one to <see cref="LastNight"/> on
    /// night seven, along the axes marked in <see cref="Axis"/>. The step is small enough that no single
    /// night looks like a sudden change.
    /// </summary>
    public sealed class GrowsByNight : MonoBehaviour
    {
        public Vector3 Axis = Vector3.up;
        public float FirstNight = 0.45f;
        public float LastNight = 1.6f;

        Vector3 baseScale;
        /// <summary>
        /// -1 matches no night, so the first Update always sets the scale.
        /// </summary>
        int shown = -1;

        void Awake()
        {
            // Each night scales from this base rather than from the last size, so growth never
            // compounds.
            baseScale = transform.localScale;
        }

        void Update()
        {
            // Without a GameFlow or Progress, night one is shown. Nights past seven stay at full
            // size.
            int night = 1;
            GameFlow flow = GameFlow.Instance;
            if (flow != null && flow.Progress != null) night = Mathf.Clamp(flow.Progress.Night, 1, Campaign.Nights);
            if (night == shown) return;
            shown = night;

            // With the defaults, night 4 gives t = 0.5 and s = 1.025.
            float t = (night - 1) / 6f;
            float s = Mathf.Lerp(FirstNight, LastNight, t);
            Vector3 v = baseScale;
            // Only positive Axis components scale; zero or negative leaves that axis at its base
            // size.
            v = new Vector3(
                Axis.x > 0f ? v.x * s : v.x,
                Axis.y > 0f ? v.y * s : v.y,
                Axis.z > 0f ? v.z * s : v.z);
            transform.localScale = v;
        }
    }
}
