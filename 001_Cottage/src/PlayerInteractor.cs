using System;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Each frame picks the prop under the crosshair, drives press or hold use and putting the
    /// carried lamp down, and in OnGUI draws the crosshair, prompts, hints and subtitles.
    /// </summary>
    public sealed class PlayerInteractor : MonoBehaviour
    {
        public Camera Cam;
        public float Reach = 2.2f;

        private Interactable current;
        private float held;
        private GUIStyle caption;
        private GUIStyle prompt;
        private GUIStyle big;
        private float nightSeenAt = -1f;

        public static string Overlay;

        /// <summary>The prop under the crosshair this frame, or null.</summary>
        public static Interactable Focus { get; private set; }

        /// <summary>
        /// Shared buffer for Aim: at most 16 hits per cast are seen and any beyond are dropped.
        /// </summary>
        private static readonly RaycastHit[] hits = new RaycastHit[16];

        /// <summary>
        /// Forward aim for held tools. Solid walls/floor first; a trigger on a prop without a prompt
        /// only if nothing solid was hit nearer.
        /// </summary>
        public static bool Aim(Vector3 from, Vector3 dir, float reach, Transform self, out RaycastHit hit)
        {
            hit = default;
            // Triggers are included so prompt-less props with only a trigger volume can still be
            // aimed at; the hits come back unordered, so the loop finds the nearest itself.
            int n = Physics.RaycastNonAlloc(from, dir, hits, reach, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
            float best = float.MaxValue, bestTrigger = float.MaxValue;
            bool solid = false, trigger = false;
            RaycastHit t = default;
            for (int i = 0; i < n; i++)
            {
                var h = hits[i];
                // Skips the player's own colliders so the aim never stops on the body.
                if (self != null && h.collider.transform.IsChildOf(self)) continue;
                if (h.collider.isTrigger)
                {
                    var entity = h.collider.GetComponentInParent<Interactable>();
                    // Any other trigger, including one on a prop with a prompt, competes as a
                    // solid hit.
                    if (entity != null && entity.Prompt == null) { if (h.distance < bestTrigger) { bestTrigger = h.distance; t = h; trigger = true; } continue; }
                }
                if (h.distance < best) { best = h.distance; hit = h; solid = true; }
            }
            if (trigger && (!solid || bestTrigger < best)) { hit = t; return true; }
            return solid;
        }

        private void Update()
        {
            Subtitles.Prune();
            // Cleared before the early returns so a blocked frame leaves no focus and no lamp
            // prompt.
            current = null;
            Focus = null;
            canPlaceLamp = false;
            bool notebookOpen = Notebook.Instance != null && Notebook.Instance.IsOpen;
            bool inMorning = GameFlow.Instance != null && GameFlow.Instance.State == FlowState.Morning;
            // With no GameFlow in the scene, the game counts as playing.
            bool playing = GameFlow.Instance == null || GameFlow.Instance.State == FlowState.Night || inMorning;
            if (FirstPersonController.InputBlocked || FirstPersonController.MoveBlocked || Cam == null || notebookOpen || !playing)
            {
                // A partial hold never survives a blocked frame.
                held = 0f;
                return;
            }

            // Looked up until found; while it is null, Aim excludes nothing.
            if (body == null)
            {
                var cc = GetComponentInParent<CharacterController>();
                body = cc != null ? cc.transform : null;
            }
            if (Aim(Cam.transform.position, Cam.transform.forward, Reach, body, out var hit))
                current = hit.collider.GetComponentInParent<Interactable>();
            // In the morning only props meant for it can be aimed at.
            if (inMorning && current != null && !current.InMorning)
                current = null;

            Focus = current;

            bool holding = Controls.UseHeld;
            bool pressed = Controls.UsePressed;
            var lp = LampInteractable.Instance;
            // While the lamp is carried and nothing usable is in focus, the use key only puts the
            // lamp down, and props are not used that frame.
            if ((current == null || current.Prompt == null) && lp != null && lp.Carried)
            {
                // Triggers are ignored and the cast reaches 0.4 further. normal.y > 0.75 means the
                // surface is within about 41° of flat, and the point must be at least 0.3 below
                // the eye.
                if (Physics.Raycast(Cam.transform.position, Cam.transform.forward, out var below,
                        Reach + 0.4f, ~0, QueryTriggerInteraction.Ignore)
                    && below.normal.y > 0.75f
                    && below.point.y < Cam.transform.position.y - 0.3f
                    && LampCanStandOn(below))
                {
                    canPlaceLamp = true;
                    placePoint = below.point;
                    // Releasing for a single frame restarts the hold from zero.
                    held = holding ? held + Time.deltaTime : 0f;
                    if (held >= LampPutDownSeconds)
                    {
                        held = 0f;
                        lp.PutDown(placePoint);
                    }
                }
                else held = 0f;
                return;
            }
            // Props with a null prompt can be focused but never used.
            if (current == null || current.Prompt == null) { held = 0f; return; }

            // A prop with no hold time is used on a single press.
            if (current.HoldSeconds <= 0f)
            {
                if (pressed)
                {
                    // Listeners get the prompt as it read before Use changes the prop's state.
                    Used?.Invoke(current, current.Prompt);
                    current.Use();
                    PlayerHands.Reach(0.55f);
                }
                return;
            }

            // Example: HoldSeconds 1.5 at 60 fps takes about 90 held frames. A hold built on
            // another prop starts again from zero.
            if (current != heldOn) held = 0f;
            heldOn = current;
            held = holding ? held + Time.deltaTime : 0f;
            // The hand reaches out while the hold builds.
            if (held > 0f) PlayerHands.Reach(0.2f);
            if (held >= current.HoldSeconds)
            {
                // Reset so the next use needs a full hold again.
                held = 0f;
                Used?.Invoke(current, current.Prompt);
                current.Use();
            }
        }

        // Standing the lamp is a press-and-hold, not a one-frame flick of the key.
        private const float LampPutDownSeconds = 0.6f;

        private Transform body;
        /// <summary>The prop the hold in held was built on.</summary>
        private Interactable heldOn;
        private bool canPlaceLamp;
        private Vector3 placePoint;

        /// <summary>
        /// Renderers on the collider's children are tried first, then on its parents. The hit must
        /// lie within a renderer's XZ bounds plus 3 cm and within 12 cm of its top. A table top at
        /// 0.80 accepts a hit at 0.75 but not at 0.60.
        /// </summary>
        private static bool LampCanStandOn(RaycastHit surf)
        {
            // Only the top face of a visible renderer counts as somewhere the lamp can stand.
            var rs = surf.collider.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) rs = surf.collider.GetComponentsInParent<Renderer>();
            foreach (var r in rs)
            {
                if (r == null || !r.enabled) continue;
                var b = r.bounds;
                if (surf.point.x > b.min.x - 0.03f && surf.point.x < b.max.x + 0.03f &&
                    surf.point.z > b.min.z - 0.03f && surf.point.z < b.max.z + 0.03f &&
                    Mathf.Abs(b.max.y - surf.point.y) < 0.12f) return true;
            }
            return false;
        }

        /// <summary>Fired when the player completes any interaction, with its prompt.</summary>
        public static event Action<Interactable, string> Used;

        public const float CaptionScale = 1.35f;

        private void Start()
        {
            // The highlight rides the camera it brightens.
            if (Cam != null && Cam.GetComponent<InteractHighlight>() == null)
                Cam.gameObject.AddComponent<InteractHighlight>();
        }
        /// <summary>
        /// Built lazily from OnGUI because GUI.skin can only be read there.
        /// </summary>
        private void Styles()
        {
            if (caption != null) return;
            caption = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 20, wordWrap = true };
            caption.normal.textColor = new Color(0.9f, 0.9f, 0.85f);
            prompt = new GUIStyle(caption) { fontSize = 18 };
            prompt.normal.textColor = new Color(1f, 0.85f, 0.6f);
            big = new GUIStyle(caption) { fontSize = 26 };
        }

        private void OnGUI()
        {
            Styles();
            float w = Screen.width, h = Screen.height;
            var flow = GameFlow.Instance;
            // No crosshair or subtitles outside the game.
            if (flow != null && !flow.InGame) return;
            bool noteOpen = Notebook.Instance != null && Notebook.Instance.IsOpen;
            if (!FirstPersonController.InputBlocked && !noteOpen)
            {
                // The crosshair: a dot in the middle of the screen.
                GUI.Label(new Rect(w / 2 - 10, h / 2 - 12, 20, 24), "·", big);

                if (current != null && current.Prompt != null)
                {
                    string p = current.Prompt;
                    string key = Controls.UseName;
                    if (current.HoldSeconds > 0f)
                        p += "  " + Loc.F("(hold {0})", key) + (held > 0f ? $"  {Mathf.RoundToInt(100f * held / current.HoldSeconds)} %" : "");
                    else p += "  (" + key + ")";
                    GUI.Label(new Rect(w / 2 - 300, h / 2 + 30, 600, 30), p, prompt);
                }
                else if (canPlaceLamp)
                {
                    GUI.Label(new Rect(w / 2 - 300, h / 2 + 30, 600, 30),
                        Loc.T("Put the lamp down") + "  " + Loc.F("(hold {0})", Controls.UseName) +
                        (held > 0f ? $"  {Mathf.RoundToInt(100f * held / LampPutDownSeconds)} %" : ""), prompt);
                }

                // A carried lamp's controls, the first time and only for a while.
                var lamp = LampInteractable.Instance;
                if (lamp != null && lamp.Carried && LampInteractable.FirstCarry && Time.time - lamp.CarriedSince < 6f)
                    GUI.Label(new Rect(w / 2 - 300, 16, 600, 26),
                        Controls.UsingGamepad ? Loc.T("X – turn the lamp down / light it") : Loc.T("F – turn the lamp down / light it"), caption);
            }

            // The notebook hint, fading in and out over the first seconds of the night.
            if (flow != null && flow.State == FlowState.Night)
            {
                // Set once and never reset here, so the hint shows only for this component's first
                // night.
                if (nightSeenAt < 0f) nightSeenAt = Time.time;
                float since = Time.time - nightSeenAt;
                if (since < 8f)
                {
                    var hint = new GUIStyle(caption) { fontSize = 16, alignment = TextAnchor.UpperCenter };
                    // Alpha rises from 0 at 1 s to 0.6 at 2.5 s, holds, then falls back to 0
                    // between 6.5 s and 8 s.
                    hint.normal.textColor = new Color(0.9f, 0.88f, 0.82f,
                        0.6f * Mathf.Clamp01(Mathf.Min(since - 1f, 8f - since) / 1.5f));
                    GUI.Label(new Rect(w / 2 - 300, 46, 600, 30),
                        Controls.UsingGamepad ? Loc.T("Y – notebook") : Loc.T("Tab – notebook"), hint);
                }
            }

            // Subtitles: white (or blue for sounds), newest at the bottom.
            // Caption size scales with the screen height.
            int size = Mathf.RoundToInt(GameSettings.CaptionSize * CaptionScale * Mathf.Max(1f, h / 1080f));
            caption.fontSize = size;
            // At the door the right side of the screen is taken, so captions centre in what is left.
            float captionAreaWidth = DoorInteractable.AtDoor ? w - Mathf.Min(470f, w * 0.36f) - 50f : w;
            float pad = size * 0.8f, between = size * 0.3f;
            // Capped at about 40 characters' worth and at the area minus the band padding.
            float width = Mathf.Min(size * 40f, captionAreaWidth - 20f - 2 * pad);
            float by = h - 40f - size;
            // Walking backwards draws the newest line lowest, with older lines stacking upward.
            for (int i = Subtitles.Lines.Count - 1; i >= 0; i--)
            {
                var l = Subtitles.Lines[i];
                string s = l.Sound ? "[ " + l.Text + " ]" : l.Text;
                var content = new GUIContent(s);
                var color = l.Sound ? new Color(0.8f, 0.87f, 0.96f) : new Color(1f, 0.97f, 0.9f);
                // At least 1.4 lines high, even for short text.
                float bh = Mathf.Max(size * 1.4f, caption.CalcHeight(content, width));
                var r = new Rect(captionAreaWidth / 2 - width / 2, by - bh - between, width, bh);
                // A dark band behind every caption, so white type stays readable.
                float bw = Mathf.Min(width, caption.CalcSize(content).x) + pad * 2;
                var band = new Rect(captionAreaWidth / 2 - bw / 2, r.y - between, bw, bh + between * 2);
                GUI.color = new Color(0.03f, 0.03f, 0.04f, 0.62f);
                GUI.DrawTexture(band, Texture2D.whiteTexture);
                GUI.color = new Color(0, 0, 0, 0.25f);
                // Drawn after the band and 3 px larger, so it darkens the band too and leaves a
                // soft rim.
                GUI.DrawTexture(new Rect(band.x - 3, band.y - 3, band.width + 6, band.height + 6), Texture2D.whiteTexture);
                // Reset so the labels are not tinted by the band colour.
                GUI.color = Color.white;
                // An offset dark copy as a shadow.
                caption.normal.textColor = new Color(0, 0, 0, 0.85f);
                GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), content, caption);
                caption.normal.textColor = color;
                GUI.Label(r, content, caption);
                by -= bh + between * 2 + 8f;
            }
            // Back to the 20 and the colour that Styles set, because the lamp hint and the notebook
            // hint built from caption are drawn before this next frame.
            caption.fontSize = 20;
            caption.normal.textColor = new Color(0.9f, 0.9f, 0.85f);
        }

    }
}
