using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// The lamp you carry. It is lit with a match, which may fail; with no kerosene
    /// or no matches left it stays dark. While carried, the wick can be turned
    /// down to a glimmer or back up, and an open window or door makes the flame
    /// flicker.
    /// </summary>
    public sealed class LampInteractable : Interactable
    {
        public Light LampLight;
        public float Intensity = 1.6f;

        public static LampInteractable Instance { get; private set; }

        public bool Carried { get; private set; }

        public Vector3 LightPosition => LampLight != null ? LampLight.transform.position : transform.position;

        void Awake()
        {
            // The last lamp to wake becomes the instance. OnDestroy clears it only while it still
            // points at this lamp.
            Instance = this;
            col = GetComponent<Collider>();
            // This is the parent the lamp returns to when it is put down.
            home = transform.parent;
            rends = GetComponentsInChildren<Renderer>(true);
        }

        /// <summary>
        /// The player's controller ignores the lamp's collider, so walking into
        /// the lamp does not shove it around.
        /// </summary>
        void Start()
        {
            var player = GameFlow.Instance != null ? GameFlow.Instance.Player : null;
            var cc = player != null ? player.GetComponent<CharacterController>() : null;
            if (cc != null && col != null) Physics.IgnoreCollision(col, cc, true);
        }

        void OnDestroy() { if (Instance == this) Instance = null; }

        public override string Prompt
        {
            get
            {
                if (Night == null || Night.State == null || Carried) return null;
                var s = Night.State;
                if (s.Light.LampLit) return Loc.T("Take the lamp");
                if (s.Supplies.KeroseneSeconds <= 0f) return Loc.T("The lamp is out of kerosene");
                if (s.Supplies.Matches <= 0) return Loc.T("No matches left");
                return Loc.F("Light the lamp ({0} matches)", s.Supplies.Matches);
            }
        }

        public override void Use()
        {
            if (Night.State.Light.LampLit) PickUp();
            else Kindle();
        }

        void Kindle()
        {
            var s = Night.State;
            // With no kerosene or no matches this does nothing, and the prompt already says why.
            if (s.Supplies.KeroseneSeconds <= 0f || s.Supplies.Matches <= 0) return;
            bool caught = s.LightLamp(Night.Rng.NextDouble());
            AudioDirector.Match(caught);
            PlayerHands.StrikeMatch(caught);
            if (!caught)
                Subtitles.Show(s.Light.LastMatchDamp
                    ? "The match is damp. It just smears on the box."
                    : "The match snaps and goes out.", 3f);
        }

        public void PickUp()
        {
            var hands = PlayerHands.Instance;
            // Without hands or an anchor nothing changes, and the lamp stays uncarried.
            if (hands == null || hands.LampAnchor == null) return;
            Carried = true;
            // everCarried is static, so FirstCarry is true only on the first pickup of any lamp.
            FirstCarry = !everCarried; everCarried = true;
            CarriedSince = Time.time;
            hands.HoldingLamp = true;
            if (col != null) col.enabled = false;
            // The local pose is set right after this, so the world pose is not kept.
            transform.SetParent(hands.LampAnchor, false);
            // The lamp sits 1 cm below its half height on the anchor: 0.16 gives 0.15.
            transform.localPosition = new Vector3(0f, HalfHeight - 0.01f, 0f);
            transform.localRotation = Quaternion.identity;
            // The carried copy is not a shadow caster: it sits on the camera and
            // its penumbra swims past the frustum edges.
            foreach (var r in rends) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            Sfx.PlayAt("metalLatch", transform.position, 0.25f, 1.6f, 6f);
        }

        public void PutDown(Vector3 point)
        {
            var hands = PlayerHands.Instance;
            Carried = false;
            if (hands != null) hands.HoldingLamp = false;
            // The world pose is kept here and then replaced by the drop point.
            transform.SetParent(home, true);
            // point is the surface, so lifting by HalfHeight rests the base on it.
            transform.position = point + Vector3.up * HalfHeight;
            // Only the yaw is kept, so the lamp always stands upright.
            transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y, 0f);
            if (col != null) col.enabled = true;
            foreach (var r in rends) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            Sfx.PlayAt(Sfx.Variant("log_thud_", 5), point, 0.15f, 1.8f, 6f);
            PlayerHands.Reach(0.4f);
        }

        /// <summary>Once anyone has ever raised it — never resets between nights.</summary>
        static bool everCarried;
        public static bool FirstCarry { get; private set; } = true;

        /// <summary>When the lamp was last picked up.</summary>
        public float CarriedSince { get; private set; } = -100f;

        void Update()
        {
            if (Night == null || Night.State == null || LampLight == null) return;
            var s = Night.State;

            // The lamp key works only while carried, with input free and away from the door. If
            // the lamp is unlit, it strikes a match instead.
            if (Carried && Controls.LampPressed && !FirstPersonController.InputBlocked
                        && !DoorInteractable.AtDoor)
            {
                if (s.Light.LampLit)
                {
                    bool low = !s.Light.Dimmed;
                    s.Light.SetDimmed(low);
                    Sfx.PlayAt("metalLatch", transform.position, 0.12f, 2.2f, 4f);
                    Subtitles.Show(low ? "You turn the wick down to a glimmer."
                                       : "You turn the wick back up.", 2.5f);
                    // Journal notes stay in Czech whatever the interface language.
                    GameJournal.Note(low ? "Stáhl knot lampy." : "Vytáhl knot lampy.");
                }
                else
                {
                    Kindle();
                }
            }

            bool lit = s.Light.LampLit;
            bool gap = s.Heat.OpenWindows > 0 || (DoorInteractable.Instance != null && DoorInteractable.Instance.IsOpen);
            // A draught comes in quickly and settles more slowly.
            draught = Mathf.MoveTowards(draught, gap ? 1f : 0f, Time.deltaTime * (gap ? 2f : 0.8f));
            // In still air flick is about 0.95 to 1.0. A full draught takes off up to 0.3 and
            // carrying adds ±0.02, so roughly 0.63 to 1.02.
            float flick = 0.95f + 0.05f * Mathf.PerlinNoise(Time.time * 7f, 0.3f) - draught * 0.3f * Mathf.PerlinNoise(Time.time * 13f, 4.1f) +
                          (Carried ? 0.04f * (Mathf.PerlinNoise(Time.time * 6f, 1.7f) - 0.5f) : 0f);
            LampLight.enabled = lit;
            // Dimmed keeps 12%: at 1.6 and a flick of 1 that is about 0.19.
            LampLight.intensity = Intensity * flick * (s.Light.Dimmed ? 0.12f : 1f);
        }

        float draught;

        public float HalfHeight = 0.16f;
        Collider col;
        Transform home;
        Renderer[] rends;
    }
}
