using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Repeats another light: this light's intensity is the source's scaled by
    /// <see cref="Factor"/>, and it switches off when that is close to zero or
    /// the source is disabled.
    /// </summary>
    public sealed class LightFollow : MonoBehaviour
    {
        public Light Source;
        public float Factor = 0.25f;

        Light own;

        void Awake()
        {
            own = GetComponent<Light>();
        }

        void LateUpdate()
        {
            if (own == null || Source == null) return;
            // This runs in LateUpdate to read an intensity set in Update this frame; for example,
            // 1.6 × 0.25 gives 0.4.
            var i = Source.isActiveAndEnabled ? Source.intensity * Factor : 0f;
            own.intensity = i;
            own.enabled = i > 0.01f;
        }
    }
}
