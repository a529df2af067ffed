using UnityEngine;
using UnityEngine.InputSystem;

namespace Cottage
{
    // One place for every control in the game: keyboard + mouse, or a gamepad.
    // The rest of the code asks this class what the player wants, never which button it
    // corresponds to, so adding a control scheme is here.
    public static class Controls
    {
        /// <summary>
        /// Starts at -1 so the very first call always runs, since Time.frameCount is never
        /// negative.
        /// </summary>
        static int frame = -1;
        static Keyboard Kb => Keyboard.current;
        static Gamepad Gp => Gamepad.current;
        static Mouse Ms => Mouse.current;

        public static bool UsingGamepad { get; private set; }

        /// <summary>
        /// Runs lazily from every getter, guarded to once per frame. On frames where no getter is
        /// read, nav state and device detection do not advance.
        /// </summary>
        static void Update()
        {
            // Several callers ask per frame; do the device work once.
            if (frame == Time.frameCount) return;
            frame = Time.frameCount;

            // Whichever device the player is touching right now is their device. Sticks/buttons say
            // gamepad, any key or a deliberate (non-jitter) mouse move says keyboard.
            if (Gp != null && Gp.wasUpdatedThisFrame)
            {
                // A sqrMagnitude of 0.1 is a stick or d-pad push of about 0.32, so resting drift
                // does not flip the device.
                if (Gp.leftStick.ReadValue().sqrMagnitude > 0.1f
                    || Gp.rightStick.ReadValue().sqrMagnitude > 0.1f
                    || Gp.buttonSouth.isPressed || Gp.buttonEast.isPressed
                    || Gp.buttonNorth.isPressed || Gp.buttonWest.isPressed
                    || Gp.dpad.ReadValue().sqrMagnitude > 0.1f
                    || Gp.startButton.isPressed)
                    UsingGamepad = true;
            }
            // Checked after the pad, so if both are touched in one frame the keyboard wins. A
            // mouse sqrMagnitude above 4 means more than 2 pixels of movement.
            if ((Kb != null && Kb.anyKey.wasPressedThisFrame)
                || (Ms != null && Ms.delta.ReadValue().sqrMagnitude > 4f))
                UsingGamepad = false;

            Vector2 rawNav = Vector2.zero;
            // D-pad, stick and keys are summed and may exceed 1. Only the sign beyond 0.5 counts
            // below.
            if (Gp != null) rawNav += Gp.dpad.ReadValue() + Gp.leftStick.ReadValue();
            if (Kb != null)
            {
                if (Kb.upArrowKey.isPressed || Kb.wKey.isPressed) rawNav.y += 1f;
                if (Kb.downArrowKey.isPressed || Kb.sKey.isPressed) rawNav.y -= 1f;
                if (Kb.rightArrowKey.isPressed || Kb.dKey.isPressed) rawNav.x += 1f;
                if (Kb.leftArrowKey.isPressed || Kb.aKey.isPressed) rawNav.x -= 1f;
            }

            // Quantised to -1, 0 or 1; a stick held at 0.4 gives 0.
            int nx = rawNav.x > 0.5f ? 1 : rawNav.x < -0.5f ? -1 : 0;
            int ny = rawNav.y > 0.5f ? 1 : rawNav.y < -0.5f ? -1 : 0;
            int lx = lastNav.x > 0.5f ? 1 : lastNav.x < -0.5f ? -1 : 0;
            int ly = lastNav.y > 0.5f ? 1 : lastNav.y < -0.5f ? -1 : 0;

            // Cleared every frame, so a step is reported for exactly one frame.
            navX = navY = 0;
            // Unscaled time keeps menu repeat working while timeScale is 0.
            float now = Time.unscaledTime;
            // Any change counts as fresh, including letting go. Holding right from time 0 steps at
            // about 0, 0.4, 0.52, 0.64 and so on.
            if (nx != lx || ny != ly)
            {
                // A fresh push always counts, then there is a longer delay before that
                // held direction starts to repeat.
                navX = nx;
                navY = ny;
                navRepeatAt = now + 0.4f;
            }
            else if ((nx != 0 || ny != 0) && now >= navRepeatAt)
            {
                navX = nx;
                navY = ny;
                navRepeatAt = now + 0.12f;
            }
            lastNav = rawNav;
        }

        static Vector2 lastNav;
        static float navRepeatAt;
        static int navX, navY;

        static bool Pressed(UnityEngine.InputSystem.Controls.ButtonControl b) => b != null && b.wasPressedThisFrame;
        static bool Held(UnityEngine.InputSystem.Controls.ButtonControl b) => b != null && b.isPressed;

        // Movement: WASD or left stick, clamped to unit length.
        public static Vector2 Move
        {
            get
            {
                Update();
                var v = Vector2.zero;
                if (Kb != null)
                {
                    if (Kb.wKey.isPressed) v.y += 1f;
                    if (Kb.sKey.isPressed) v.y -= 1f;
                    if (Kb.dKey.isPressed) v.x += 1f;
                    if (Kb.aKey.isPressed) v.x -= 1f;
                }
                if (Gp != null)
                {
                    var s = Gp.leftStick.ReadValue();
                    // The 0.04 sqrMagnitude deadzone is a stick length of 0.2. Keys and stick add
                    // together.
                    if (s.sqrMagnitude > 0.04f) v += s;
                }
                // W+D gives (1,1), which is clamped to about (0.707, 0.707).
                return Vector2.ClampMagnitude(v, 1f);
            }
        }

        // Mouse delta is already per-frame; the stick is a rate, so it is scaled by time.
        // Signed-square response: a gentle push turns slowly, a full push turns fast, so the
        // stick can be aimed accurately.
        public static Vector2 Look
        {
            get
            {
                Update();
                var v = Vector2.zero;
                if (Ms != null) v += Ms.delta.ReadValue() * 0.08f * GameSettings.MouseSensitivity;
                if (Gp != null)
                {
                    var s = Gp.rightStick.ReadValue();
                    // A deadzone of about 0.14 stick length. Half a push gives 0.25 × 150 = 37.5
                    // per second, and a full push gives 150 per second, before sensitivity.
                    if (s.sqrMagnitude > 0.02f)
                        v += new Vector2(s.x * Mathf.Abs(s.x), s.y * Mathf.Abs(s.y)) * 150f * Time.unscaledDeltaTime * GameSettings.GamepadSensitivity;
                }
                // Applies to mouse and pad alike.
                if (GameSettings.InvertY) v.y = -v.y;
                return v;
            }
        }

        public static bool UseHeld
        {
            get { Update(); return Held(Kb?.eKey) || Held(Gp?.buttonSouth); }
        }
        public static bool UsePressed
        {
            get { Update(); return Pressed(Kb?.eKey) || Pressed(Gp?.buttonSouth); }
        }
        public static bool BackPressed
        {
            // Escape satisfies both BackPressed and PausePressed in the same frame.
            get { Update(); return Pressed(Kb?.escapeKey) || Pressed(Gp?.buttonEast); }
        }
        public static bool PausePressed
        {
            get { Update(); return Pressed(Kb?.escapeKey) || Pressed(Gp?.startButton); }
        }
        public static bool NotebookPressed
        {
            get { Update(); return Pressed(Kb?.tabKey) || Pressed(Gp?.buttonNorth); }
        }
        public static bool PageNext
        {
            // D and the arrows are also movement and nav keys, so they page while moving. Left
            // shoulder is shared with CallPressed.
            get { Update(); return Pressed(Kb?.dKey) || Pressed(Kb?.rightArrowKey) || Pressed(Gp?.rightShoulder) || navX > 0; }
        }
        public static bool PagePrev
        {
            get { Update(); return Pressed(Kb?.aKey) || Pressed(Kb?.leftArrowKey) || Pressed(Gp?.leftShoulder) || navX < 0; }
        }
        public static bool CrouchPressed
        {
            get { Update(); return Pressed(Kb?.cKey) || Pressed(Kb?.leftCtrlKey) || Pressed(Gp?.rightStickButton); }
        }
        // F, or the pad's west button.
        public static bool LampPressed
        {
            // West button is shared with CardConfirm.
            get { Update(); return Pressed(Kb?.fKey) || Pressed(Gp?.buttonWest); }
        }
        public static bool CallPressed
        {
            get { Update(); return Pressed(Kb?.qKey) || Pressed(Gp?.leftShoulder); }
        }

        // 1-9 on the top row or the numpad; returns the zero-based index, or -1 when none
        // was pressed this frame.
        public static int CardNumberPressed()
        {
            Update();
            if (Kb == null) return -1;
            for (int n = 0; n < 9; n++)
            {
                // Relies on Digit1–Digit9 and Numpad1–Numpad9 being consecutive in the Key enum.
                // The lowest number pressed wins.
                var key = Kb[Key.Digit1 + n];
                var pad = Kb[Key.Numpad1 + n];
                if ((key != null && key.wasPressedThisFrame) || (pad != null && pad.wasPressedThisFrame))
                    return n;
            }
            return -1;
        }

        // Pad-only confirm for card choices.
        public static bool CardConfirm
        {
            get { Update(); return Pressed(Gp?.buttonWest); }
        }

        // Held-stick menu navigation so a pad can step through the title and pause menus.
        public static int NavY
        {
            get { Update(); return navY; }
        }
        public static int NavX
        {
            get { Update(); return navX; }
        }

        public static bool MenuConfirm
        {
            get { Update(); return Pressed(Kb?.enterKey) || Pressed(Kb?.numpadEnterKey) || Pressed(Kb?.spaceKey) || Pressed(Gp?.buttonSouth); }
        }
        public static bool MenuBack
        {
            get { Update(); return Pressed(Kb?.escapeKey) || Pressed(Kb?.backspaceKey) || Pressed(Gp?.buttonEast); }
        }

        // A menu confirm or a left click moves text on.
        public static bool AdvancePressed
        {
            get { Update(); return MenuConfirm || Pressed(Ms?.leftButton); }
        }
        public static bool PointerMoved
        {
            // A lower threshold than device detection: any move over 1 pixel counts.
            get { Update(); return Ms != null && Ms.delta.ReadValue().sqrMagnitude > 1f; }
        }

        // Name of the use button for prompts.
        public static string UseName
        {
            // Follows the last device touched, so prompts switch as soon as the player changes
            // device.
            get { Update(); return UsingGamepad ? "A" : "E"; }
        }
    }
}
