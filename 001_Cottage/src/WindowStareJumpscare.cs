/*
 * Runs two scares during the Night flow state when the night config enables FigureBehindYou, both
 * driven by whether the camera looks at one of the cottage's low windows. A walker crosses the
 * field outside a window only while that window stays watched, up to three times per component. A
 * staged jumpscare builds stare time at one window until armed. It then spawns a figure in front
 * of the player once that window is behind them. The figure runs at the player when they move and
 * vanishes with a loud hit on reaching them. The window list is gathered once in Start, and both
 * figures come from MakeFigure.
 */
using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Díval ses oknem delší čas. Po otočení se za zády objeví postava a rozběhne se k tobě.
    /// Respektuje pozici hráče v místnosti. Ne dříve než v určité části noci.
    /// </summary>
    public sealed class WindowStareJumpscare : MonoBehaviour
    {
        /// <summary>
        /// Seconds of stare needed to arm; with a walker outside, stare grows twice as fast, so 7
        /// becomes about 3.5.
        /// </summary>
        public float StareSeconds = 7f;
        /// <summary>
        /// While the night clock's Progress is below this, the stare timer is held at zero.
        /// </summary>
        public float EarliestProgress = 0.30f;
        /// <summary>
        /// Units per second while running; each step is capped at the remaining distance.
        /// </summary>
        public float RunSpeed = 8.5f;
        /// <summary>Materiál postavy, když není zadaná šablona.</summary>
        public Material FigureMaterial;
        public GameObject FigureTemplate;
        /// <summary>
        /// Shared by the walker and the jumpscare figure; the clone is activated so an inactive
        /// template still shows.
        /// </summary>
        public GameObject MakeFigure()
        {
            if (FigureTemplate == null) return BuildFigure(FigureMaterial);
            var go = Object.Instantiate(FigureTemplate);
            go.name = "StareFigure";
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Lower than EarliestProgress by default, so walkers can appear before the jumpscare can
        /// arm.
        /// </summary>
        public float WalkerEarliestProgress = 0.15f;
        /// <summary>
        /// Random delay range in seconds (x to y) before the next walker after one spawns.
        /// </summary>
        public Vector2 WalkerEvery = new Vector2(150f, 260f);
        /// <summary>
        /// The path midpoint lies this far beyond the window, and the path runs WalkerHalfPath to
        /// each side, so 26 units long by default.
        /// </summary>
        public float WalkerDistance = 26f;
        public float WalkerHalfPath = 13f;
        /// <summary>
        /// Units per second along the path; a 26-unit path takes about 30.6 s.
        /// </summary>
        public float WalkerSpeed = 0.85f;
        /// <summary>
        /// Negative means no walker is scheduled yet; the first eligible look schedules one 30 to
        /// 90 s later.
        /// </summary>
        float nextWalker = -1f;

        /// <summary>
        /// Once Done, the jumpscare never re-arms, but walkers can still appear.
        /// </summary>
        public bool Done => phase == Phase.Done;
        public bool WalkerOut => walker != null;

        void TryWalker(Transform cam, Transform w, NightState s)
        {
            // Bails if a walker is out, no window is watched, it is too early, or three walkers
            // have already been used.
            if (walker != null || w == null || s.Clock.Progress < WalkerEarliestProgress || walkers >= 3) return;
            if (nextWalker < 0f) nextWalker = Time.time + Random.Range(30f, 90f);
            if (Time.time < nextWalker) return;

            // Flattened direction from camera to window; it returns when the camera is practically
            // on the window to avoid normalizing a zero vector.
            var toWin = w.position - cam.position; toWin.y = 0f;
            if (toWin.sqrMagnitude < 0.01f) return;
            toWin.Normalize();
            // Horizontal perpendicular to the view line; the random side picks which way the
            // walker crosses.
            var right = Vector3.Cross(Vector3.up, toWin);
            var side = Random.value < 0.5f ? 1f : -1f;
            var mid = w.position + toWin * WalkerDistance; mid.y = groundY;
            // Casts from 30 above down 60 units, and rejects hits more than 1.5 above the guess so
            // a roof or tall object cannot become a path end.
            bool Ground(Vector3 p, out Vector3 at)
            {
                at = p;
                if (!Physics.Raycast(new Vector3(p.x, p.y + 30f, p.z), Vector3.down,
                        out var g, 60f, ~0, QueryTriggerInteraction.Ignore)) return false;
                if (g.point.y > p.y + 1.5f) return false;
                at = g.point; return true;
            }
            // A failed end leaves nextWalker unchanged, so the spawn is retried on a later frame
            // while the window is still watched.
            if (!Ground(mid - right * WalkerHalfPath * side, out walkFrom)) return;
            if (!Ground(mid + right * WalkerHalfPath * side, out walkTo)) return;
            walker = MakeFigure(); walker.name = "SnowWalker";
            walker.transform.position = walkFrom;
            walkT = 0f;
            walkLen = Vector3.Distance(walkFrom, walkTo);
            walkerWindow = w.position;
            walkers++;
            nextWalker = Time.time + Random.Range(WalkerEvery.x, WalkerEvery.y);
            GameJournal.Note("Za oknem jde přes pole postava.");
        }

        /// <summary>
        /// walkT is distance walked and k the path fraction; with walkLen 26 and speed 0.85, k
        /// reaches 1 after about 30.6 s.
        /// </summary>
        void UpdateWalker(Transform cam)
        {
            if (walker == null) return;
            walkT += WalkerSpeed * Time.deltaTime;
            var k = walkLen > 0.01f ? walkT / walkLen : 1f;
            // Jde jen, dokud se na ni od okna díváš. Jakmile ne, je pryč.
            var toW = walkerWindow - cam.position; toW.y = 0f;
            var fwd = cam.forward; fwd.y = 0f;
            // A looser test than LookedAtWindow: within 100 degrees of, and 6 units of, the window
            // the walker was spawned for.
            bool looked = Vector3.Angle(fwd, toW) <= 100f && toW.magnitude <= 6f;
            if (k >= 1f || !looked)
            {
                Object.Destroy(walker);
                walker = null;
                return;
            }
            var p = Vector3.Lerp(walkFrom, walkTo, k);
            // Absolute sine gives a small 0 to 0.04 bounce per step.
            p.y += Mathf.Abs(Mathf.Sin(walkT * 3.4f)) * 0.04f;
            walker.transform.position = p;
            var dir = walkTo - walkFrom; dir.y = 0f;
            if (dir.sqrMagnitude > 0.01f)
                walker.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0f, 0f, Mathf.Sin(walkT * 1.7f) * 2f);
        }

        /// <summary>
        /// Starts at Watching, the first enum value.
        /// </summary>
        Phase phase;
        Transform[] windows;
        /// <summary>
        /// The window the current stare belongs to; stare only accumulates for it.
        /// </summary>
        Transform watchedWindow;
        float stare;
        /// <summary>
        /// Seconds spent armed; arming lapses after 20.
        /// </summary>
        float armedFor;
        float standing;
        /// <summary>
        /// Player position when the figure appeared, used to detect movement.
        /// </summary>
        Vector3 standStart;
        GameObject figure;
        /// <summary>
        /// Time of the next running footstep.
        /// </summary>
        float nextStep;
        GameObject walker;
        Vector3 walkFrom, walkTo, walkerWindow;
        float walkT, walkLen;
        int walkers;
        /// <summary>
        /// Height of the cottage origin, used as the height of the walker path midpoint.
        /// </summary>
        float groundY;

        enum Phase { Watching, Armed, Standing, Running, Done }

        void Start()
        {
            // Without an object named Cottage the component disables itself and never runs Update.
            var cot = GameObject.Find("Cottage");
            if (cot == null) { enabled = false; return; }
            var ws = new List<Transform>();
            foreach (var t in cot.GetComponentsInChildren<Transform>())
            {
                // The && binds tighter than ||, so only Glass panes under 2.5 above the cottage
                // origin count, while Window_ByDoor counts at any height.
                if (t.name == "Glass" && t.position.y - cot.transform.position.y < 2.5f
                    || t.name == "Window_ByDoor") ws.Add(t);
            }
            windows = ws.ToArray();
            groundY = cot.transform.position.y;
        }

        void Update()
        {
            var run = NightRunner.Instance;
            var flow = GameFlow.Instance;
            var cam = Camera.main;
            // Nothing happens outside the Night state or without a runner, state, camera or flow.
            if (run == null || run.State == null || cam == null || flow == null || flow.State != FlowState.Night) return;
            var s = run.State;
            if (!s.Config.FigureBehindYou) return;

            // Any of these pauses the scare logic and resets stare in Watching.
            bool busy = s.Current != null || BedInteractable.Asleep || DoorInteractable.AtDoor || flow.Paused;

            // Postava jde přes pole za okny, jen dokud se díváš ven.
            // Může jít i dříve než ta, která stoupá za zády.
            UpdateWalker(cam.transform);
            // Walkers spawn only when not busy and no jumpscare is under way.
            if (!busy && (phase == Phase.Watching || phase == Phase.Done))
            {
                var wv = LookedAtWindow(cam.transform);
                if (wv != null) TryWalker(cam.transform, wv, s);
            }

            switch (phase)
            {
                case Phase.Watching:
                {
                    // Too early or busy wipes stare completely rather than draining it.
                    if (busy || s.Clock.Progress < EarliestProgress) { stare = 0f; break; }
                    var w = LookedAtWindow(cam.transform);
                    // Stare counts only for the same window; looking away drains it three times
                    // faster, so 6 s of stare drains in 2 s, and the window is forgotten only at
                    // zero.
                    if (w != null && (w == watchedWindow || watchedWindow == null))
                    { watchedWindow = w; stare += Time.deltaTime; }
                    else { stare = Mathf.Max(0f, stare - Time.deltaTime * 3f); if (stare <= 0f) watchedWindow = null; }
                    if (w != null && walker != null) stare += Time.deltaTime; // s postavou za oknem se pohled počítá dvojnásob
                    // Arming resets the armed timer.
                    if (stare >= StareSeconds) { phase = Phase.Armed; armedFor = 0f; }
                    break;
                }
                case Phase.Armed:
                {
                    armedFor += Time.deltaTime;
                    // Busy or 20 s without turning away returns to Watching with stare cleared.
                    if (busy || armedFor > 20f) { phase = Phase.Watching; stare = 0f; break; }
                    // Postava se objeví až tehdy, když je okno za zády.
                    var toWin = watchedWindow.position - cam.transform.position; toWin.y = 0f;
                    var fwd = cam.transform.forward; fwd.y = 0f;
                    // Above 110 degrees the window is mostly behind the player; if TrySpawn finds
                    // no room it is retried each frame until the 20 s limit.
                    if (Vector3.Angle(fwd, toWin) > 110f && TrySpawn(cam.transform))
                    { phase = Phase.Standing; standing = 0f; standStart = flow.Player.position; }
                    break;
                }
                case Phase.Standing:
                {
                    standing += Time.deltaTime;
                    Face(cam.transform.position);
                    var dx = flow.Player.position - standStart; dx.y = 0f;
                    // Runs if the player moved more than 0.15 units horizontally, or after 1.2 s
                    // any move input above 0.2 squared magnitude; standing still for 9 s makes it
                    // vanish quietly.
                    if (dx.magnitude > 0.15f || (standing > 1.2f && Controls.Move.sqrMagnitude > 0.2f))
                    {
                        phase = Phase.Running;
                        Sfx.PlayAt("creak3", figure.transform.position, 1f, 0.7f, 20f);
                        GameJournal.Note("Jumpscare: postava za zády se rozběhla.");
                    }
                    else if (standing > 9f) Vanish(false);
                    break;
                }
                case Phase.Running:
                {
                    // Target at the figure's own height keeps the run horizontal.
                    var target = cam.transform.position; target.y = figure.transform.position.y;
                    var to = target - figure.transform.position;
                    var dist = to.magnitude;
                    // Within 0.9 units the scare ends loudly.
                    if (dist < 0.9f) { Vanish(true); break; }
                    // At 60 fps a step is about 0.14 units; the Min prevents overshooting the
                    // camera.
                    figure.transform.position += to / dist * Mathf.Min(dist, RunSpeed * Time.deltaTime);
                    Face(cam.transform.position);
                    // Footsteps play every 0.17 s while running.
                    if (Time.time > nextStep)
                    {
                        nextStep = Time.time + 0.17f;
                        Sfx.PlayAt(Sfx.Variant("step_wood_", 5), figure.transform.position, 1f, Random.Range(0.8f, 0.95f), 25f);
                    }
                    // The smaller spike is applied on every running frame.
                    BodyEffects.Spike(0.6f);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the first window, in array order, within 2.4 units in full 3D distance and under
        /// 28 degrees of the view.
        /// </summary>
        Transform LookedAtWindow(Transform cam)
        {
            foreach (var w in windows)
            {
                var to = w.position - cam.position;
                if (to.magnitude <= 2.4f && Vector3.Angle(cam.forward, to) < 28f) return w;
            }
            return null;
        }

        /// <summary>Postava se objeví ve směru pohledu, když ses od okna otočil. Jen tehdy, když je na to dost místa.</summary>
        bool TrySpawn(Transform cam)
        {
            // Ve směru pohledu musí být aspoň kousek volného prostoru ke zdi.
            var flatFwd = cam.forward; flatFwd.y = 0f; flatFwd.Normalize();
            var origin = cam.position;
            // Free space ahead up to 9 units; under 3.2 spawning is refused.
            float room = Physics.Raycast(origin, flatFwd, out var wall, 9f, ~0, QueryTriggerInteraction.Ignore)
                ? wall.distance : 9f;
            if (room < 3.2f) return false;
            // Stands 0.7 before the wall but no further than 6 away, e.g. a wall at 5 gives 4.3,
            // no wall gives 6. A floor ray of 3 units downward from camera height then picks the
            // spot.
            float dist = Mathf.Min(room - 0.7f, 6f);
            // Postava stojí na podlaze pod tím místem.
            if (!Physics.Raycast(origin + flatFwd * dist, Vector3.down, out var hit, 3f, ~0, QueryTriggerInteraction.Ignore))
                return false;
            figure = MakeFigure();
            figure.transform.position = hit.point;
            // Turns the new figure toward the camera.
            Face(origin);
            GameJournal.Note("Jumpscare: za zády stojí postava.");
            return true;
        }

        /// <summary>
        /// Rotates around the vertical axis only, and skips near-zero directions so LookRotation
        /// never gets a zero vector.
        /// </summary>
        void Face(Vector3 at)
        {
            var d = at - figure.transform.position;
            d.y = 0f;
            if (d.sqrMagnitude > 0.001f) figure.transform.rotation = Quaternion.LookRotation(d);
        }

        /// <summary>
        /// Both paths set Done, so the jumpscare happens at most once per component; the loud one
        /// adds 2D sounds and a full spike.
        /// </summary>
        void Vanish(bool loud)
        {
            if (loud)
            {
                Sfx.Play2D(Sfx.Variant("knock_heavy_", 5), 1f, 0.6f);
                Sfx.Play2D("frost_crackle", 0.9f, 0.6f);
                BodyEffects.Spike(1f);
            }
            if (figure != null) Object.Destroy(figure);
            phase = Phase.Done;
        }

        /// <summary>Postava – lidská silueta: trup, pánev, nohy, ramena, hlava a paže.</summary>
        public static GameObject BuildFigure(Material mat)
        {
            // Root sits at the feet, and parts are built upward to about 2.1 units.
            var root = new GameObject("StareFigure");
            // Colliders are stripped so the figure does not block raycasts or the player; shadows
            // are off.
            GameObject Part(PrimitiveType t, Vector3 pos, Vector3 scale)
            {
                var p = GameObject.CreatePrimitive(t);
                Object.Destroy(p.GetComponent<Collider>());
                p.transform.SetParent(root.transform, false);
                p.transform.localPosition = pos;
                p.transform.localScale = scale;
                p.GetComponent<Renderer>().sharedMaterial = mat;
                p.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                return p;
            }
            Part(PrimitiveType.Capsule, new Vector3(0f, 1.12f, 0f), new Vector3(0.36f, 0.62f, 0.24f));
            Part(PrimitiveType.Sphere, new Vector3(0f, 0.58f, 0f), new Vector3(0.4f, 0.3f, 0.28f));
            Part(PrimitiveType.Capsule, new Vector3(-0.09f, 0.2f, 0f), new Vector3(0.1f, 0.22f, 0.11f));
            Part(PrimitiveType.Capsule, new Vector3(0.09f, 0.2f, 0f), new Vector3(0.1f, 0.22f, 0.11f));
            // ramena
            Part(PrimitiveType.Sphere, new Vector3(0f, 1.68f, 0f), new Vector3(0.46f, 0.16f, 0.26f));
            // Hlava: krk a oválná lebka, stejným materiálem jako tělo
            Part(PrimitiveType.Capsule, new Vector3(0f, 1.79f, 0.02f), new Vector3(0.09f, 0.08f, 0.09f));
            Part(PrimitiveType.Sphere, new Vector3(0f, 1.95f, 0.05f), new Vector3(0.19f, 0.26f, 0.21f))
                .transform.localRotation = Quaternion.Euler(14f, 0f, 6f);
            // Arms hang at the sides, tilted 3 degrees outward.
            var leftArm = Part(PrimitiveType.Capsule, new Vector3(-0.25f, 1.12f, 0.02f), new Vector3(0.08f, 0.55f, 0.08f));
            var rightArm = Part(PrimitiveType.Capsule, new Vector3(0.25f, 1.12f, 0.02f), new Vector3(0.08f, 0.55f, 0.08f));
            leftArm.transform.localRotation = Quaternion.Euler(0f, 0f, 3f);
            rightArm.transform.localRotation = Quaternion.Euler(0f, 0f, -3f);
            return root;
        }
    }
}
