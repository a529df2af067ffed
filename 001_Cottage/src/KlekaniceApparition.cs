using System.Collections;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Klekánice – a witch who rustles the snow outside Grandma's window, wanting in, and if she
    /// catches the eye it is bad luck.
    ///
    /// A thin silhouette that fades in at the window: the player has to see her and not look.
    /// Drawn curtains send her away.
    /// </summary>
    public sealed class KlekaniceApparition : MonoBehaviour
    {
        public Transform Figure;
        /// <summary>Points the rustling walks between when she passes away from the window.</summary>
        public Transform[] Path;
        public float StaySeconds = 40f;

        Renderer[] rends;
        Material mat;
        AudioSource rustle;
        /// <summary>
        /// hooked is the night state whose event is subscribed. seen means she has been looked at
        /// for over half a second during this pass.
        /// </summary>
        NightState hooked;
        bool seen;

        void Start()
        {
            // One shared material copy, so the whole figure fades together.
            if (Figure != null)
            {
                rends = Figure.GetComponentsInChildren<Renderer>(true);
                if (rends.Length > 0)
                {
                    // A copy of the first renderer's material, so fading never touches the shared
                    // asset.
                    mat = new Material(rends[0].sharedMaterial);
                    foreach (var r in rends) r.sharedMaterial = mat;
                }
                // Hidden until a pass brings her to the window.
                Figure.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            var runner = NightRunner.Instance;
            if (runner == null || runner.State == null || hooked == runner.State) return;
            hooked = runner.State;
            // Each pass raised by the night state runs as its own coroutine on this component.
            runner.State.KlekanicePassed += atWindow => StartCoroutine(Pass(atWindow));
        }

        IEnumerator Pass(bool atWindow)
        {
            AudioDirector.Wind(0.25f);
            // Dragging/rustling in the snow.
            rustle = Sfx.Loop(Sfx.Pick(new[] { "skirt_snow", "wind_bed" }), transform, Vector3.zero, 0f, 1f, 35f);
            // The rustle is low-passed more heavily when the source is not spatialised.
            if (rustle != null) rustle.gameObject.AddComponent<AudioLowPassFilter>().cutoffFrequency = rustle.spatialize ? 5000f : 2200f;
            Subtitles.Sound("Rustling in the snow", 5f);

            if (atWindow && Figure != null)
            {
                seen = false;
                Figure.gameObject.SetActive(true);
                SetAlpha(0f);
                if (rustle != null) rustle.transform.position = Figure.position + Vector3.up * 0.3f;
                // A three-second fade-in. The rustle's volume follows her alpha, up to 0.5.
                for (float a = 0f; a < 1f; a += Time.deltaTime / 3f) { SetAlpha(a); Fade(a); yield return null; }
                SetAlpha(1f);
                float t = 0f, watched = 0f;
                while (t < StaySeconds && !seen)
                {
                    t += Time.deltaTime;
                    var ns = NightRunner.Instance != null ? NightRunner.Instance.State : null;
                    if (ns != null && ns.CurtainsDrawn) break;  // curtains shut, she fades
                    Figure.rotation = Quaternion.Slerp(Figure.rotation, FacePlayer(), Time.deltaTime * 0.3f);
                    // The look must be unbroken: one frame without sight resets the count, and
                    // over 0.5 s of it counts as seen.
                    watched = PlayerSees() ? watched + Time.deltaTime : 0f;
                    if (watched > 0.5f)
                    {
                        seen = true;                        // do not look at her – bad luck
                        BodyEffects.Spike(0.95f);
                        if (NightRunner.Instance != null && NightRunner.Instance.State != null)
                            NightRunner.Instance.State.Sanity.Shock(0.08f, SanityCause.Klekanice);
                        GameJournal.Note("Viděl klekánici u okna.");
                    }
                    yield return null;
                }
                // She fades out in 0.6 s after being seen, 2.5 s otherwise.
                for (float a = 1f; a > 0f; a -= Time.deltaTime / (seen ? 0.6f : 2.5f)) { SetAlpha(a); Fade(a); yield return null; }
                Figure.gameObject.SetActive(false);
            }
            else if (Path != null && Path.Length > 1 && rustle != null)
            {
                float total = 22f, t = 0f;
                while (t < total)
                {
                    // f runs from 0 to the last point's index. With four points and 22 s, f is 1.5
                    // at 11 s, halfway between points 1 and 2. Min keeps i + 1 inside the array.
                    float f = t / total * (Path.Length - 1);
                    int i = Mathf.Min(Path.Length - 2, (int)f);
                    rustle.transform.position = Vector3.Lerp(Path[i].position, Path[i + 1].position, f - i);
                    // The volume swells from silence to 0.55 at the midpoint and back to silence.
                    rustle.volume = 0.55f * Mathf.Sin(Mathf.PI * t / total);
                    yield return null;
                    t += Time.deltaTime;
                }
            }
            if (rustle != null) Destroy(rustle.gameObject);
            AudioDirector.Wind(1f);
        }

        void Fade(float a) { if (rustle != null) rustle.volume = 0.5f * a; }

        Quaternion FacePlayer()
        {
            var cam = Camera.main;
            if (cam == null) return Figure.rotation;
            var to = cam.transform.position - Figure.position; to.y = 0f;
            return to.sqrMagnitude < 0.01f ? Figure.rotation : Quaternion.LookRotation(to);
        }

        bool PlayerSees()
        {
            var cam = Camera.main;
            if (cam == null) return false;
            var to = Figure.position + Vector3.up * 1.3f - cam.transform.position;
            // The sight line aims 1.3 above her pivot. She counts as seen only within 40 units and
            // 14 degrees of the view's centre.
            if (to.magnitude > 40f || Vector3.Angle(cam.transform.forward, to) > 14f) return false;
            // The ray stops 0.4 short of her. Any hit other than a collider named Glass or part of
            // the figure blocks sight. All layers are tested and triggers are ignored.
            foreach (var h in Physics.RaycastAll(cam.transform.position, to.normalized, to.magnitude - 0.4f, ~0, QueryTriggerInteraction.Ignore))
                if (h.collider.name != "Glass" && !h.collider.transform.IsChildOf(Figure)) return false;
            return true;
        }

        void SetAlpha(float a)
        {
            if (mat == null) return;
            // Alpha tops out at 0.92, and emission scales with it down to black at zero.
            var c = mat.GetColor("_BaseColor"); c.a = a * 0.92f; mat.SetColor("_BaseColor", c);
            mat.SetColor("_EmissionColor", new Color(0.16f, 0.18f, 0.22f) * a);
        }
    }
}
