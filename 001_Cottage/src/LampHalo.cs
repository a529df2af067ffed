using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Lamp glare facing the player. Sits just below the lamp's own light source, shows only
    /// while it is lit and scales with its intensity.
    /// </summary>
    public sealed class LampHalo : MonoBehaviour
    {
        public Light Source;
        public float Size = 0.45f;
        public float ReferenceIntensity = 1.6f;
        /// <summary>How far below the source the halo sits.</summary>
        public float DropBelow = 0.1f;

        Renderer rend;

        void Awake() { rend = GetComponent<Renderer>(); }

        void LateUpdate()
        {
            if (Source == null || rend == null) return;
            // At or below 0.05 intensity the lamp counts as out and the halo is hidden.
            bool lit = Source.isActiveAndEnabled && Source.intensity > 0.05f;
            rend.enabled = lit;
            if (!lit) return;

            transform.position = Source.transform.position + Vector3.down * DropBelow;
            // Face the player, not a world direction – a halo that rotates with the lamp sits off to one side.
            var cam = Camera.main;
            // Forward points from the camera to the halo and roll follows the camera's up, so the
            // quad faces the view squarely.
            if (cam != null) transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position, cam.transform.up);
            // Intensity 1.6 gives scale 1 and the full 0.45. The clamp keeps the size between
            // 0.387 and 0.486, and Max avoids dividing by zero.
            float scale = Mathf.Clamp(Source.intensity / Mathf.Max(0.01f, ReferenceIntensity), 0.3f, 1.4f);
            transform.localScale = Vector3.one * Size * (0.8f + 0.2f * scale);
        }
    }
}
