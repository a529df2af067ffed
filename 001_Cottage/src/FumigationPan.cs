/*
 * A carried ember pan drives a timed task of smoking every listed room of the house before a clock
 * deadline. Use starts carrying only when the night's config enables fumigation and the stove is
 * burning or has embers. It hides the pan's own renderers and shows a copy attached to the camera,
 * with a light and a smoke emitter. Each frame, Update checks the clock for a one-off reminder and
 * a missed flag. While the pan is carried, Update maps the camera position to a room and marks the
 * room smoked after enough time in it. Carrying ends through Finish when every room is done or the
 * embers cool.
 */
using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    public sealed class FumigationPan : Interactable
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened pan is the one exposed; OnDestroy clears it
        /// only if it still points here.
        /// </summary>
        public static FumigationPan Instance { get; private set; }

        /// <summary>
        /// Completion compares Smoked.Count with Rooms.Length, which holds because Smoked gets
        /// entries only from this array and the HashSet drops duplicates.
        /// </summary>
        public static readonly string[] Rooms = { "Síň", "Dílna", "Komora", "Kuchyň", "Obývák", "Ložnice" };

        /// <summary>
        /// Total seconds per pickup, counted across all rooms; when it runs out, Done stays false,
        /// so Use can start a fresh attempt.
        /// </summary>
        public float CoolSeconds = 120f;
        /// <summary>
        /// This time must be spent in one room without a break, because any room change resets it:
        /// 0.8 s in a room, out and back, needs a full 1.2 s again.
        /// </summary>
        public float SecondsPerRoom = 1.2f;
        /// <summary>
        /// With 23, the reminder fires once the clock reaches hour 22 and Missed is set at 23.
        /// </summary>
        public float DeadlineHour = 23f;
        public Transform House;
        public Material EmberMaterial;

        public bool Carrying { get; private set; }
        public bool Done { get; private set; }
        public bool Missed { get; private set; }
        public readonly HashSet<string> Smoked = new HashSet<string>();

        /// <summary>
        /// carriedFor is total time since pickup, inRoom is time in the current room, and nextPuff
        /// is the Time.time after which the next small puff may emit.
        /// </summary>
        float carriedFor, inRoom, nextPuff;
        bool reminded;
        string room;
        GameObject held;
        ParticleSystem smoke;
        Renderer[] ownRenderers;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            if (held != null)
            {
                Destroy(held);
            }
        }

        public override string Prompt
        {
            get
            {
                // No prompt while carrying or after completion, or before the night state exists.
                if (Night == null || Night.State == null || Done || Carrying)
                {
                    return null;
                }
                if (!Night.State.Config.Fumigation)
                {
                    return Loc.T("Look at the old pan");
                }
                HeatModel heat = Night.State.Heat;
                if (!heat.Burning && !heat.HasEmbers)
                {
                    return Loc.T("The stove is cold");
                }
                return Loc.T("Take embers and juniper – smoke every room before eleven");
            }
        }

        public override void Use()
        {
            HeatModel heat = Night.State.Heat;
            if (!Night.State.Config.Fumigation)
            {
                Sfx.PlayAt("metalLatch", transform.position, 0.2f, 0.7f, 5f);
                Subtitles.Show("Her pan for smoking the house, black with old embers, juniper in it. On a card tied to the handle: \"Before eleven, every room.\"", 6f);
                GameJournal.Note("Prohlédl pánev na vykuřování.");
                return;
            }
            // Done, an attempt already running, or a cold stove with no embers all make Use do
            // nothing, with no feedback.
            if (Done || Carrying || (!heat.Burning && !heat.HasEmbers))
            {
                return;
            }
            Carrying = true;
            carriedFor = 0f;
            inRoom = 0f;
            room = null;
            // A new attempt after the embers cooled starts from no rooms smoked.
            Smoked.Clear();
            Sfx.PlayAt("salt_pour", transform.position, 0.5f, 0.6f, 8f);
            ShowHeld(true);
            GameJournal.Note("Vzal pánev s uhlíky – vykuřování.");
        }

        void Update()
        {
            NightRunner run = NightRunner.Instance;
            if (run == null || run.State == null)
            {
                return;
            }

            // The reminder fires at most once per pan and only while the pan is not being carried.
            if (!Done && !Missed && !Carrying && !reminded && run.State.Config.Fumigation
                && run.State.Clock.Hour >= DeadlineHour - 1f)
            {
                reminded = true;
                Subtitles.Show("She smoked the whole house before eleven. The pan is by the stove.", 5f);
                GameJournal.Note("Připomínka: vykouřit do jedenácté.");
            }
            // Missed is set even mid-carry; finishing later still sets Done, and the journal notes
            // that it was late.
            if (!Done && !Missed && run.State.Config.Fumigation && run.State.Clock.Hour >= DeadlineHour)
            {
                Missed = true;
                GameJournal.Note("Jedenáctá – dům není vykouřený.");
            }

            if (!Carrying)
            {
                return;
            }
            Camera cam = Camera.main;
            // Without a main camera or House the frame is skipped, so neither the cooling timer
            // nor room time advances.
            if (cam == null || House == null)
            {
                return;
            }

            carriedFor += Time.deltaTime;
            if (Time.time > nextPuff && smoke != null)
            {
                nextPuff = Time.time + 0.6f;
                smoke.Emit(4);
            }
            // The sample point is 1.3 units below the camera, converted into House-local space
            // before GameJournal.RoomAt names the room.
            string here = GameJournal.RoomAt(House.InverseTransformPoint(cam.transform.position - Vector3.up * 1.3f));
            if (here != room)
            {
                room = here;
                inRoom = 0f;
            }
            // Only listed rooms not yet smoked gather time; any other result adds nothing.
            if (System.Array.IndexOf(Rooms, here) >= 0 && !Smoked.Contains(here))
            {
                inRoom += Time.deltaTime;
                if (inRoom >= SecondsPerRoom)
                {
                    Smoked.Add(here);
                    if (smoke != null)
                    {
                        smoke.Emit(25);
                    }
                    Sfx.PlayAt("salt_pour", cam.transform.position, 0.3f, 0.5f, 6f);
                    GameJournal.Note("Vykouřeno: " + here);
                    if (Smoked.Count == Rooms.Length)
                    {
                        Done = true;
                        Finish();
                        Subtitles.Show("Every room smells of juniper.", 4f);
                        GameJournal.Note(Missed ? "Vykouřeno po jedenácté." : "Vykouřeno celé přízemí včas.");
                        // Returning skips the cooling check, so finishing on the frame the timer
                        // expires shows only the completion message.
                        return;
                    }
                }
            }

            // Once Finish clears Carrying, later frames return early, so this message appears once
            // per attempt.
            if (carriedFor >= CoolSeconds)
            {
                Finish();
                Subtitles.Show("The embers have gone grey.", 3f);
                GameJournal.Note(string.Format("Uhlíky vychladly ({0}/{1}).", Smoked.Count, Rooms.Length));
            }
        }

        void Finish()
        {
            Carrying = false;
            ShowHeld(false);
        }

        void ShowHeld(bool on)
        {
            // The pan's renderers, children included, are looked up once and reused.
            if (ownRenderers == null)
            {
                ownRenderers = GetComponentsInChildren<Renderer>();
            }
            foreach (Renderer r in ownRenderers)
            {
                if (r != null)
                {
                    r.enabled = !on;
                }
            }

            Camera cam = Camera.main;
            // The held copy is built once, on the first pickup that has a main camera, and only
            // toggled active after that, so smoke is reused.
            if (on && held == null && cam != null)
            {
                held = new GameObject("CarriedPan");
                held.transform.SetParent(cam.transform, false);
                held.transform.localPosition = new Vector3(0.18f, -0.38f, 0.48f);

                GameObject dish = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                // Primitives come with a collider; removing it leaves the carried copy with none.
                Destroy(dish.GetComponent<Collider>());
                dish.transform.SetParent(held.transform, false);
                dish.transform.localScale = new Vector3(0.22f, 0.025f, 0.22f);
                // The dish borrows the first cached renderer's material, or gets none when there
                // is no renderer.
                dish.GetComponent<Renderer>().sharedMaterial = ownRenderers.Length > 0 && ownRenderers[0] != null
                    ? ownRenderers[0].sharedMaterial : null;

                GameObject embers = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                Destroy(embers.GetComponent<Collider>());
                embers.transform.SetParent(held.transform, false);
                embers.transform.localPosition = new Vector3(0f, 0.02f, 0f);
                embers.transform.localScale = new Vector3(0.17f, 0.01f, 0.17f);
                if (EmberMaterial != null)
                {
                    embers.GetComponent<Renderer>().sharedMaterial = EmberMaterial;
                }

                GameObject glow = new GameObject("EmberGlow");
                glow.transform.SetParent(held.transform, false);
                glow.transform.localPosition = new Vector3(0f, 0.12f, 0f);
                Light light = glow.AddComponent<Light>();
                light.type = LightType.Point;
                light.color = new Color(1f, 0.45f, 0.2f);
                light.range = 2.2f;
                light.intensity = 0.8f;
                light.shadows = LightShadows.None;

                smoke = BodyEffects.CreateVapour(held.transform, new Vector3(0f, 0.05f, 0f));
            }
            if (held != null)
            {
                // If the camera was missing on the first pickup, held stays null and no carried
                // copy appears, though the resting pan is still hidden.
                held.SetActive(on);
            }
        }
    }
}
