/*
 * Stages short phantom scenes in a room beside the player, using a point light and a capsule that
 * casts only a shadow, both built in Start. Scenes start in two ways. AfterClosing runs the
 * lit-room scene (Show) when a door closes, subject to chance, cooldown, night progress and
 * config. Update schedules doorway shadow passes (ShadowPass and Pass) while sanity stays below a
 * threshold. Both scenes choose a doorway through Pick, which scores fixed doorway points in House
 * coordinates by view angle and distance and needs a clear line of sight. They share the busy
 * flag, so only one runs at a time, and each ends with a sanity shock.
 */
using System.Collections;
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Zjevení ve vedlejší místnosti: po zavření dveří se tam občas rozsvítí a projde stín,
    /// a při slábnoucích nervech se ve dveřích osvětlené místnosti mihne stín.
    /// </summary>
    public sealed class PhantomLight : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points at this component; the
        /// static AfterClosing reaches the scene through it.
        /// </summary>
        public static PhantomLight Instance { get; private set; }

        /// <summary>
        /// Pick converts the doorway table through this transform, so while it is null no scene can
        /// start.
        /// </summary>
        public Transform House;
        /// <summary>
        /// Compared against Random.value, so 0.35 lets roughly a third of eligible door closings
        /// show the light.
        /// </summary>
        [Range(0, 1)] public float Chance = 0.35f;
        public float EarliestProgress = 0.15f;
        /// <summary>
        /// Seconds measured from lastTime, which only Show sets, so shadow passes never start or
        /// extend the cooldown.
        /// </summary>
        public float Cooldown = 150f;

        public int Shown { get; private set; }

        private Light glow;
        private Transform shade;
        /// <summary>
        /// Set on the first step of Show and Pass and cleared at their ends, including Show's early
        /// exit, so a failed pick never leaves the scene locked.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Starts far in the past so the first cooldown check in AfterClosing passes.
        /// </summary>
        private float lastTime = -999;

        private void Awake() { Instance = this; }
        private void OnDestroy() { if (Instance == this) Instance = null; }

        private void Start()
        {
            // The glow starts disabled at zero intensity; Show moves it past the doorway and
            // animates its intensity.
            var go = new GameObject("PhantomGlow");
            go.transform.SetParent(transform, false);
            glow = go.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = new Color(1f, 0.68f, 0.38f);
            glow.range = 4.2f;
            glow.intensity = 0;
            glow.shadows = LightShadows.Soft;
            glow.enabled = false;

            var stand = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            // Removing the collider keeps the capsule from blocking the player and from being hit
            // by the raycast in Pick.
            Destroy(stand.GetComponent<Collider>());
            stand.name = "PhantomShade";
            stand.transform.SetParent(transform, false);
            stand.transform.localScale = new Vector3(0.45f, 0.8f, 0.35f);
            // ShadowsOnly hides the capsule itself, so the player sees only the shadow it throws
            // from the glow or a room light.
            stand.GetComponent<Renderer>().shadowCastingMode =
                UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            shade = stand.transform;
            shade.gameObject.SetActive(false);
        }

        /// <summary>Po zavření dveří: s danou šancí ukáže světlo ve vedlejší místnosti.</summary>
        public static void AfterClosing(Vector3 where)
        {
            var i = Instance;
            if (i == null || i.busy || i.House == null) return;

            var night = NightRunner.Instance;
            if (night == null || night.State == null || !night.State.Config.LightInEmptyRoom
                || night.State.Clock.Progress < i.EarliestProgress) return;
            // Example: lastTime 100 and Cooldown 150 allow no new light before Time.time reaches
            // 250.
            if (Time.time - i.lastTime < i.Cooldown || Random.value > i.Chance) return;
            // Show with its default delay waits a random 1.2 to 2.5 s before picking the doorway,
            // so the pick uses where the player is looking at that moment.
            i.StartCoroutine(i.Show());
        }

        // ---- Stíny ve dveřích ----

        public int ShadowsShown { get; private set; }

        public float ShadowBelowNerves = 0.45f;
        public Vector2 ShadowEvery = new Vector2(25f, 50f);
        /// <summary>
        /// A negative value means no pass is scheduled; Update resets it whenever sanity recovers.
        /// </summary>
        private float nextShadow = -1f;

        private void Update()
        {
            var night = NightRunner.Instance;
            if (busy || night == null || !night.Running || night.State == null
                || night.State.Over || BedInteractable.Asleep) return;

            // The reset gives each new fall below the threshold a fresh first delay of 8 to 16 s.
            if (night.State.Sanity.Value >= ShadowBelowNerves) { nextShadow = -1f; return; }
            if (nextShadow < 0f) nextShadow = Time.time + Random.Range(8f, 16f);
            if (Time.time < nextShadow) return;

            // Čím slabší nervy, tím častěji.
            float depth = Mathf.InverseLerp(ShadowBelowNerves, 0.05f, night.State.Sanity.Value);
            // Example: sanity 0.25 gives depth = InverseLerp(0.45, 0.05, 0.25) = 0.5, so the
            // multiplier is 0.75 and the next pass comes in 18.75 to 37.5 s.
            nextShadow = Time.time + Random.Range(ShadowEvery.x, ShadowEvery.y) * Mathf.Lerp(1f, 0.5f, depth);
            // The next time is already set, so an attempt that finds no doorway or light waits a
            // full interval.
            ShadowPass();
        }

        /// <summary>
        /// Returns true only when a pass starts, and a pass needs a lit, shadow-casting point light
        /// behind the chosen doorway.
        /// </summary>
        public bool ShadowPass()
        {
            var cam = Camera.main;
            if (busy || cam == null || House == null) return false;

            if (!Pick(cam.transform, out var door, out var away, out var sideways)) return false;

            // Stín má smysl jen tam, kde za dveřmi svítí světlo se stíny.
            Light source = null;
            float best = float.MaxValue;
            // A point 1.8 m beyond the doorway and 1 m up stands for the room behind it.
            var inDoor = door + away * 1.8f + Vector3.up;
            foreach (var l in FindObjectsByType<Light>(FindObjectsSortMode.None))
            {
                if (l == glow || !l.isActiveAndEnabled || l.type != LightType.Point
                    || l.intensity < 0.3f || l.shadows == LightShadows.None) continue;

                float dist = Vector3.Distance(l.transform.position, inDoor);
                // The closest qualifying light within 4.5 m wins, and the dot product must exceed
                // 0.3 so the light lies on the far side of the doorway.
                if (dist < 4.5f && dist < best
                    && Vector3.Dot(l.transform.position - door, away) > 0.3f)
                { best = dist; source = l; }
            }
            if (source == null) return false;

            StartCoroutine(Pass(door, away, sideways, source));
            return true;
        }

        private IEnumerator Pass(Vector3 door, Vector3 away, Vector3 side, Light src)
        {
            busy = true;
            ShadowsShown++;

            GameJournal.Note("Stín ve dveřích osvětlené místnosti.");

            shade.gameObject.SetActive(true);
            // The shade stands 55 % of the way from the light, taken at door height, toward the
            // doorway, so its shadow falls through the opening.
            var over = Vector3.Lerp(new Vector3(src.transform.position.x, door.y, src.transform.position.z), door, 0.55f);
            var track = over + Vector3.up * 0.85f;
            shade.rotation = Quaternion.LookRotation(side);

            // Over 2.2 s the shade moves from -1.3 to +1.3 m along the side axis with ease-in and
            // ease-out.
            for (float t = 0; t < 2.2f; t += Time.deltaTime)
            {
                float n = t / 2.2f;
                shade.position = track + side * Mathf.Lerp(-1.3f, 1.3f, Mathf.SmoothStep(0, 1, n));
                yield return null;
            }
            shade.gameObject.SetActive(false);

            // The runner is looked up again because it may be gone after the coroutine's frames.
            var state = NightRunner.Instance != null ? NightRunner.Instance.State : null;
            if (state != null)
                state.Sanity.Shock(0.02f, SanityCause.Phantoms);
            busy = false;
        }

        /// <summary>Ukáže světlo hned, bez čekání a bez šance.</summary>
        public bool ForceShow()
        {
            // Skips the chance, cooldown, progress and config checks, but Show still needs Pick,
            // so a true result does not promise a visible light.
            if (busy || House == null) return false;
            StartCoroutine(Show(0f));
            return true;
        }

        // Průchody v souřadnicích domu: (x, z, 1 = osa X / 0 = osa Z).
        private static readonly Vector3[] Doorways =
        {
            new Vector3(6.05f, 2.1f, 1f), new Vector3(6.05f, 4.8f, 1f), new Vector3(6.05f, 7.5f, 1f),
            new Vector3(8.4f, 2.1f, 1f), new Vector3(8.4f, 6.7f, 1f),
            new Vector3(9.4f, 3.95f, 0f),
            new Vector3(13.8f, 3.95f, 0f),
        };

        private IEnumerator Show(float delay = -1f)
        {
            busy = true;

            yield return new WaitForSeconds(delay >= 0 ? delay : Random.Range(1.2f, 2.5f));

            var cam = Camera.main;
            // Leaves lastTime unchanged, so a failed pick does not use up the cooldown.
            if (cam == null || !Pick(cam.transform, out var door, out var away, out var side)) { busy = false; yield break; }

            lastTime = Time.time;
            Shown++;
            GameJournal.Note("Světlo ve vedlejší místnosti.");
            // The glow sits 1.7 m beyond the doorway and the shade 0.9 m beyond it, so the shade
            // stands between the light and the player.
            glow.transform.position = door + away * 1.7f + Vector3.up * 1.05f;
            glow.enabled = true;
            shade.gameObject.SetActive(true);
            var track = door + away * 0.9f + Vector3.up * 0.8f;
            shade.rotation = Quaternion.LookRotation(side);

            for (float t = 0; t < 3f; t += Time.deltaTime)
            {
                float n = t / 3f;
                // Ramps up over the first quarter and down over the last third; for example n=0.1
                // gives 0.4, n=0.5 gives 1 and n=0.9 gives 0.3.
                float fade = Mathf.Clamp01(n * 4f) * Mathf.Clamp01((1f - n) * 3f);

                glow.intensity = fade * (1.6f + 0.35f * Mathf.PerlinNoise(t * 7f, 0.3f));

                // Unity's SmoothStep eases between 0.2 and 0.75 here, so the shade moves only from
                // -0.66 to +0.55 m along the side axis.
                shade.position = track + side * Mathf.Lerp(-1.1f, 1.1f, Mathf.SmoothStep(0.2f, 0.75f, n));
                yield return null;
            }

            // Reset after the loop because the last frame's fade need not be zero.
            glow.intensity = 0;
            glow.enabled = false;
            shade.gameObject.SetActive(false);

            var state = NightRunner.Instance != null ? NightRunner.Instance.State : null;
            if (state != null)
                state.Sanity.Shock(0.05f, SanityCause.Phantoms);

            busy = false;
        }

        private bool Pick(Transform eye, out Vector3 door, out Vector3 away, out Vector3 side)
        {
            side = away = door = Vector3.zero;
            float best = float.MaxValue;
            bool found = false;

            var here = eye.position;
            // Distances are measured at the house's base height, so the player's eye height does
            // not affect the range check.
            here.y = House.position.y;
            foreach (var d in Doorways)
            {
                var worldD = House.TransformPoint(new Vector3(d.x, 0, d.y));
                var toD = worldD - here;
                float dist = toD.magnitude;
                // Doorways nearer than 2.5 m or farther than 9 m are skipped.
                if (dist < 2.5f || dist > 9f) continue;

                var fwd = eye.forward; fwd.y = 0;
                float angle = Vector3.Angle(fwd, toD);
                if (angle > 55f) continue;

                // Osa průchodu otočená směrem od hráče.
                var axis = House.TransformDirection(d.z > 0.5f ? Vector3.right : Vector3.forward);
                var through = Vector3.Dot(axis, toD) >= 0 ? axis : -axis;
                // Rejects doorways seen too obliquely, more than 60° off their passage axis.
                if (Vector3.Angle(through, toD) > 60f) continue;

                var eyePos = eye.position;
                var aimPoint = worldD + Vector3.up * 1.2f;
                // Casts across all layers, ignoring triggers, toward a point 1.2 m above the
                // doorway and stops 0.3 m short; any hit that is not the player means the view is
                // blocked.
                if (Physics.Raycast(eyePos, (aimPoint - eyePos).normalized, out var hit,
                    (aimPoint - eyePos).magnitude - 0.3f, ~0, QueryTriggerInteraction.Ignore)
                    && hit.collider.GetComponentInParent<FirstPersonController>() == null) continue;

                // Lower score wins: 20° at 5 m scores 30, while 10° at 8 m scores 26 and is
                // chosen.
                float score = angle + dist * 2f;
                if (score < best)
                {
                    best = score; found = true;
                    door = worldD;
                    away = through;
                    // The side axis is horizontal and perpendicular to the passage, and both
                    // scenes move the shade along it.
                    side = Vector3.Cross(Vector3.up, through).normalized;
                }
            }
            return found;
        }
    }
}
