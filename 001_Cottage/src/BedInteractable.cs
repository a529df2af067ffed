using System.Collections;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    // The bed. Lying down makes the night pass faster. When strain is high you don't sleep at all,
    // and when you do, a nightmare, steps round the house or a knock may wake you.
    public sealed class BedInteractable : Interactable
    {
        public float TimeScaleAsleep = 8f;
        public float SecondsUntilSteps = 9f; // real seconds of sleep before waking

        // The knife under the pillow – the old remedy against bad dreams – and a plugged keyhole
        // make the nightmare rarer.
        public static bool Asleep { get; private set; }
        public static bool KnifeUnderPillow { get; private set; }
        /// <summary>
        /// Base 0.6, minus 0.3 for the knife and 0.25 for the plugged keyhole, never below 0.05.
        /// Knife alone gives 0.3, keyhole alone 0.35, both 0.05.
        /// </summary>
        public static float NightmareChance =>
            Mathf.Max(0.05f, 0.6f - (KnifeUnderPillow ? 0.3f : 0f) - (KeyholeInteractable.Plugged ? 0.25f : 0f));

        // Something in the house startled the sleeper. He wakes at once.
        public static void Startle()
        {
            // A startle while awake is dropped. The flag is cleared again just before each sleep's
            // wait begins, so one raised during the fade-in does not count.
            if (Asleep)
            {
                startled = true;
            }
        }
        static bool startled;

        float fade;
        string dream;
        Texture2D black;
        GUIStyle style;

        static readonly string[] Dreams =
        {
            "Snow up to the waist. Somebody is calling a child's name.",
            "Grandmother's hand, cold as a stone. \"Don't be afraid, Jeníček.\"",
            "A lantern in the forest that does not sway in the wind.",
            "You are five. The door is open and the snow comes into the room.",
        };
        static int sleeps;

        public override string Prompt
        {
            get
            {
                // No prompt while asleep or before a night state exists.
                if (Night == null || Night.State == null || Asleep)
                {
                    return null;
                }

                if (KnifeInteractable.Held && !KnifeUnderPillow)
                {
                    return Loc.T("Put the knife under the pillow");
                }

                return Loc.T("Lie down for a while");
            }
        }

        public override void Use()
        {
            // Keeps a second Sleep coroutine from running alongside the first, also in the
            // seconds of control before a false awakening.
            if (Asleep || sleeping != null || FirstPersonController.InputBlocked)
            {
                return;
            }

            // Hold the knife and point it at the pillow: it stays there, under Grandma's head.
            if (KnifeInteractable.Held && !KnifeUnderPillow)
            {
                // The knife is placed instead of sleeping; a second use is needed to lie down.
                KnifeUnderPillow = true;
                KnifeInteractable.PutAway();
                Sfx.PlayAt("cloth1", transform.position, 0.4f, 0.9f, 6f);
                GameJournal.Note("Nůž pod polštářem.");
                return;
            }

            // Refusals are checked in this order: a visitor, an open window, then nerves. Each one
            // leaves the player awake with a subtitle.
            var s = Night.State;
            if (s.Current != null)
            {
                Subtitles.Show("Somebody is at the door. You can't lie down now.", 3f);
                return;
            }
            // A window is open: a February night is not for lying down. Shut everything first.
            if (s.Heat.OpenWindows > 0)
            {
                Subtitles.Show("Somewhere the wind is getting in. You can't lie down like this.", 4f);
                GameJournal.Note("Nelehl si – někde je otevřeno.");
                return;
            }
            if (!s.Sanity.CanSleep)
            {
                Subtitles.Show("You lie down. Your heart is pounding in your ears. You get up again.", 4f);
                GameJournal.Note("Nemohl usnout (nervy).");
                return;
            }

            sleeping = StartCoroutine(Sleep());
        }

        /// <summary>The running sleep, from lying down to the last waking.</summary>
        Coroutine sleeping;
        /// <summary>The night's speed while the sleeping one runs, to hand back however the sleep ends.</summary>
        float? wakeScale;

        IEnumerator Sleep()
        {
            Asleep = true;
            FirstPersonController.InputBlocked = true;
            // Dreams come in a fixed cycle shared by every bed. The first sleep shows the first
            // line and the fifth shows it again.
            dream = Dreams[sleeps++ % Dreams.Length];
            GameJournal.Note("Lehl si do postele.");
            Subtitles.Show("You lie down in your clothes. The stove crackles.", 3f);

            float t = 0f;
            // Fades to black over 1.5 s. The yield comes before the increment, so the first frame
            // draws fade 0.
            while (t < 1.5f)
            {
                fade = t / 1.5f;
                yield return null;
                t += Time.deltaTime;
            }
            fade = 1f;

            // Restored below however the wait ends, or in OnDisable if the bed is switched off during
            // it, so the night runs at its old speed once he is awake.
            wakeScale = Night.TimeScale;
            Night.TimeScale = TimeScaleAsleep;
            bool knocked = false, dawn = false, bang = false;
            startled = false;
            t = 0f;
            // The wait counts frame time, not night time: for SecondsUntilSteps the night runs at
            // TimeScaleAsleep, 9 s at ×8 by default.
            while (t < SecondsUntilSteps)
            {
                // A visitor wins over a startle, and both win over dawn, when they happen in the
                // same frame.
                if (Night.State.Current != null)
                {
                    knocked = true;
                    break;
                }
                if (startled)
                {
                    bang = true;
                    break;
                }

                if (Night.State.Over)
                {
                    dawn = true;
                    break;
                }

                yield return null;
                t += Time.deltaTime;
            }

            Night.TimeScale = wakeScale.Value;
            wakeScale = null;

            // What happens while he sleeps: a nightmare (less likely with the knife under the pillow
            // and the keyhole plugged), or steps going round the house.
            bool mura = false;
            // Only a sleep that ran its full length ends in a nightmare or in steps round the
            // house.
            if (!knocked && !dawn && !bang)
            {
                if (Night.State.Config.Nightmare && Random.value < NightmareChance)
                {
                    // "Můra" – the nightmare sits on the sleeper's chest: the heartbeat and the breathing.
                    mura = true;
                    dream = "Something sits on your chest. You can't lift a finger. In the corner, somebody whispers your name.";
                    Sfx.Play2D(Sfx.Pick("heartbeat_fast_rec", "heartbeat_fast"), 0.8f, 0.9f);
                    Sfx.Play2D(Sfx.Pick("breath_rec", "breath_cold"), 0.6f, 0.7f);
                    Night.State.Sanity.Shock(0.1f, SanityCause.Sleep);
                    yield return new WaitForSeconds(4.5f);
                }
                else
                {
                    AudioDirector.CircleTheHouse();
                    Night.State.Sanity.Shock(0.03f, SanityCause.Sleep);
                    yield return new WaitForSeconds(3f);
                }
            }

            // Cleared before the fade-out, so the dream text is gone as the screen lightens.
            dream = null;
            t = 0f;
            while (t < 1.2f)
            {
                fade = 1f - t / 1.2f;
                yield return null;
                t += Time.deltaTime;
            }
            fade = 0f;
            // Control returns before the waking subtitle is shown.
            Asleep = false;
            FirstPersonController.InputBlocked = false;

            var state = Night.State;
            if (dawn)
            {
                Subtitles.Show("Grey light in the window. You must have slept after all.", 4f);
            }
            else if (knocked)
            {
                Subtitles.Show("A knock tears you out of sleep.", 3f);
            }
            else if (bang)
            {
                Subtitles.Show("You sit up. Something in the house.", 3f);
            }
            else if (mura)
            {
                Subtitles.Show("You can breathe again. Your chest hurts.", 4f);
            }
            else if (!state.Heat.Burning && !state.Heat.HasEmbers)
            {
                Subtitles.Show("You wake up shivering. The stove has gone out.", 4f);
            }
            else
            {
                Subtitles.Show("Again. Every time you close your eyes, somebody walks round the house.", 5f);
            }

            // Every waking except dawn leaves a fear spike of 0.5.
            if (!dawn)
            {
                BodyEffects.Spike(0.5f);
            }

            GameJournal.Note(dawn ? "Prospal se do svítání." :
                knocked ? "Probudilo ho klepání." :
                bang ? "Probudila ho rána v domě." :
                mura ? "Můra." : "Probudily ho kroky kolem domu.");

            // False awakening: you wake up – and the real waking turns out to be yet another
            // dream: the bed is rumpled, the cloths are off the mirrors, the clock has stopped.
            if (!dawn && !knocked && state.Config.FalseAwakening && !falseWakeDone)
            {
                falseWakeDone = true;
                // The player has control for 2.5 s, so the first waking passes for a real one.
                yield return new WaitForSeconds(2.5f);
                Asleep = true;
                FirstPersonController.InputBlocked = true;
                t = 0f;
                while (t < 0.25f)
                {
                    fade = t / 0.25f;
                    yield return null;
                    t += Time.deltaTime;
                }
                fade = 1f;
                dream = "You wake up.";
                yield return new WaitForSeconds(2.2f);
                dream = null;
                // The room is changed while the screen is black, so it is already altered when the
                // fade lifts.
                foreach (var cloth in FindObjectsByType<MirrorCloth>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    cloth.Slip();
                }
                if (state.Clock.PendulumRunning)
                {
                    state.Clock.Halt();
                }
                var bed = FindFirstObjectByType<GrandmaBed>();
                if (bed != null)
                {
                    bed.Rumple();
                }
                state.Sanity.Shock(0.06f, SanityCause.Sleep);
                t = 0f;
                while (t < 1.2f)
                {
                    fade = 1f - t / 1.2f;
                    yield return null;
                    t += Time.deltaTime;
                }
                fade = 0f;
                Asleep = false;
                FirstPersonController.InputBlocked = false;
                Subtitles.Show("Was that waking up? The mirrors are bare. The clock is silent.", 5f);
                GameJournal.Note("Falešné probuzení.");
            }
            sleeping = null;
        }
        bool falseWakeDone;

        void OnDestroy()
        {
            // The static flag outlives the bed; cleared so a reloaded scene starts without the
            // knife.
            KnifeUnderPillow = false;
        }

        void OnDisable()
        {
            // Disabling stops the coroutine, which would leave the static sleep flag, the input
            // block and the sleeping night's speed set. Clearing them hands control back.
            sleeping = null;
            if (wakeScale != null && Night != null) Night.TimeScale = wakeScale.Value;
            wakeScale = null;
            if (Asleep)
            {
                Asleep = false;
                FirstPersonController.InputBlocked = false;
            }
        }

        void OnGUI()
        {
            if (fade <= 0f)
            {
                return;
            }

            if (black == null)
            {
                // Built once and kept for later fades.
                black = new Texture2D(1, 1);
                black.SetPixel(0, 0, Color.black);
                black.Apply();
            }
            // The alpha of GUI.color fades the black texture. It is reset at the end so later GUI
            // drawing is not tinted.
            GUI.color = new Color(1, 1, 1, fade);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), black);

            // Text appears only once the screen is almost fully black.
            if (dream != null && fade > 0.9f)
            {
                if (style == null)
                {
                    style = new GUIStyle(GUI.skin.label)
                    {
                        alignment = TextAnchor.MiddleCenter,
                        fontSize = 26,
                        fontStyle = FontStyle.Italic,
                        wordWrap = true
                    };
                }
                style.normal.textColor = new Color(0.75f, 0.78f, 0.85f, 0.85f);
                GUI.Label(new Rect(Screen.width * 0.2f, Screen.height * 0.4f, Screen.width * 0.6f, Screen.height * 0.2f), Loc.T(dream), style);
            }

            GUI.color = Color.white;
        }
    }
}
