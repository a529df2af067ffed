/*
 * Shows a glowing orb with a point light at one of several house-relative spots in the field. A
 * showing starts when the night's progress passes each threshold in AtProgress, or on demand
 * through ForceShow. Update only starts the Show coroutine, which places the orb, keeps it lit for
 * ShowSeconds and uses Watching to count how long the main camera looks straight at it. Each
 * completed stare raises the shared closer value, which places every later showing nearer the
 * house, costs sanity and triggers a body effect.
 */
using System.Collections;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>Nehybné světlo na poli. Kdo se na něj déle dívá, tomu se příště ukáže blíž.</summary>
    public sealed class StillLight : MonoBehaviour
    {
        public Transform House;
        /// <summary>
        /// Points in the House transform's local space; Show picks one at random and TransformPoint
        /// turns it into a world position.
        /// </summary>
        public Vector3[] Spots = new[]
        { new Vector3(32f, 0.9f, 7f), new Vector3(8f, 0.9f, 34f),
          new Vector3(-22f, 0.9f, 5f), new Vector3(26f, 0.9f, -20f) };

        /// <summary>
        /// Night progress values read in order; shown indexes the next unused one, so each value
        /// starts one showing.
        /// </summary>
        public float[] AtProgress = { 0.22f, 0.5f, 0.78f };
        public float ShowSeconds = 75f;
        public float StareSeconds = 3f;
        public int Stares { get; private set; }

        private Light lamp;
        private Transform orb;
        private int shown;
        /// <summary>
        /// Grows by 0.35 per stare and is clamped to 0..1 where it is used, so after three stares
        /// the orb sits at its nearest point.
        /// </summary>
        private float closer;
        private bool active;
        public bool Visible => active;

        private void Start()
        {
            var orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Destroy(orb.GetComponent<Collider>());
            orb.name = "StillLightOrb";
            orb.transform.SetParent(transform, false);
            orb.transform.localScale = Vector3.one * 0.16f;
            var r = orb.GetComponent<Renderer>();
            var m = new Material(r.sharedMaterial);
            m.EnableKeyword("_EMISSION");
            m.SetColor("_BaseColor", new Color(1f, 0.9f, 0.7f));
            m.SetColor("_EmissionColor", new Color(3.0f, 2.4f, 1.6f));
            r.sharedMaterial = m;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            this.orb = orb.transform;

            var go = new GameObject("StillLightGlow");
            go.transform.SetParent(this.orb, false);
            lamp = go.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = new Color(1f, 0.85f, 0.6f);
            lamp.range = 6f;
            lamp.intensity = 1.4f;
            lamp.shadows = LightShadows.None;
            this.orb.gameObject.SetActive(false);
        }

        private void Update()
        {
            var run = NightRunner.Instance;
            // Nothing new starts while a showing runs; a threshold passed in the meantime is taken
            // on a later frame, after active is cleared.
            if (active || run == null || !run.Running || run.State == null || run.State.Over) return;
            if (!run.State.Config.StillLight || House == null) return;
            if (shown >= AtProgress.Length) return;
            if (run.State.Clock.Progress < AtProgress[shown])
            {
                return;
            }
            shown++;
            StartCoroutine(Show());
        }

        /// <summary>Ukaž bludičku hned, ne až podle postupu noci.</summary>
        public void ForceShow()
        {
            if (!active) StartCoroutine(Show());
        }

        private IEnumerator Show()
        {
            active = true;
            Vector3 from = Spots[Random.Range(0, Spots.Length)];
            var to = new Vector3(7.5f, 0.9f, 4.8f);
            // Lerps from the chosen spot toward a point 9 units short of the target, on the line
            // between the two. At closer 0 the orb is at the spot; at 1 it stops 9 units from the
            // target.
            Vector3 pos = Vector3.Lerp(from, to + (from - to).normalized * 9f, Mathf.Clamp01(closer));
            orb.position = House.TransformPoint(pos);
            orb.gameObject.SetActive(true);
            GameJournal.Note("Nehybné světlo na poli.");

            float watched = 0f;
            for (float t = 0f; t < ShowSeconds; t += Time.deltaTime)
            {
                if (Watching()) watched += Time.deltaTime;
                if (watched >= StareSeconds)
                {
                    watched = -999f;                     // jedna návštěva jedno zírání
                    Stares++;
                    closer += 0.35f;
                    var state = NightRunner.Instance != null ? NightRunner.Instance.State : null;
                    if (state != null) state.Sanity.Shock(0.06f, SanityCause.StillLight);
                    BodyEffects.Spike(0.4f);
                    GameJournal.Note("Díval se na bludičku – příště blíž.");
                }
                yield return null;
            }
            orb.gameObject.SetActive(false);
            active = false;
        }

        private bool Watching()
        {
            var cam = Camera.main;
            if (cam == null) return false;
            Vector3 to = orb.position - cam.transform.position;
            // Counts as watching only within 60 units of the camera and within 7 degrees of its
            // view direction.
            if (to.magnitude > 60f || Vector3.Angle(cam.transform.forward, to) > 7f) return false;
            // Nesmí být za zdí (ale za sklem ano).
            foreach (var hit in Physics.RaycastAll(cam.transform.position, to.normalized,
                to.magnitude - 0.3f, ~0, QueryTriggerInteraction.Ignore))
            {
                // Hits on colliders named Glass and on anything under a CharacterController do not
                // block the view; the ray stops 0.3 units short of the orb.
                if (hit.collider.name == "Glass") continue;
                if (hit.collider.GetComponentInParent<CharacterController>() != null) continue;
                return false;
            }
            return true;
        }
    }
}
