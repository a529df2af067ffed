using System.Collections.Generic;
using UnityEngine;
using Cottage.Core;


namespace Cottage
{
    /// <summary>
    /// Pozvaný host. Když návštěvníka pustíš dovnitř, dostane postavu z Presence
    /// a projde cestou po plánu do domu. Pak se s ním dá mluvit.
    /// Jeden agent, aby host nebyl dvakrát na scéně.
    /// </summary>
    public sealed class GuestNpc : Interactable
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only while it still points here, so a newer guest
        /// agent is never cleared by an older one.
        /// </summary>
        public static GuestNpc Instance { get; private set; }
        public Transform House;
        public VisitorPresence Presence;
        /// <summary>
        /// These points are in the house's local space. Arrive converts them to world space once,
        /// and the first point is where the guest appears. The array must not be empty.
        /// </summary>
        public Vector3[] Path = {new Vector3(6.9f,0,-0.45f), new Vector3(6.9f,0,1.3f), new Vector3(7.25f,0,4.6f),
                                 new Vector3(7.3f,0,6.7f), new Vector3(9.1f,0,6.7f), new Vector3(10.8f,0,6.3f), new Vector3(11.85f,0,6.05f)};
        public Vector3 WrongSpot = new Vector3(6.95f, 0, 1.5f);

        /// <summary>Postava usazená uvnitř domu; zvlášť varianta pro Vaška.</summary>
        public GameObject InsideLook, InsideLookVasek;
        private bool vasekLook;

        public Color[] ShirtTints = { new Color(.85f,.82f,.78f), new Color(.62f,.68f,.78f), new Color(.78f,.66f,.58f), new Color(.7f,.74f,.62f) };
        public float WalkSpeed = 0.9f;

        /// <summary>Host, kterého jsi v noci pustil dovnitř.</summary>
        public VisitorDef Visitor { get; private set; }
        public bool Wrong { get; private set; }
        public bool Arrived { get; private set; }

        private Transform body;
        private NightState hooked;
        private List<Vector3> path;
        private float walked, nextStep;
        private int line;
        private bool talkedOut, wrongWalk;
        private CapsuleCollider talk; // zapne se, až host stojí
        private float wrongAt = 2;    // mezi 70 a 82 % noci

        private void Awake()
        {
            Instance = this;
            // This trigger is the talk target. It stays off until the guest has finished walking,
            // and Prompt also requires Arrived.
            talk = gameObject.AddComponent<CapsuleCollider>();
            talk.isTrigger = true; talk.radius = .4f; talk.height = 1.8f; talk.center = new Vector3(0, .9f, 0);
            talk.enabled = false;
        }
        private void OnDestroy() { if (Instance == this) Instance = null; }

        public override string Prompt => Visitor != null && Arrived && Interactable.Night != null && Interactable.Night.State != null && !talkedOut
            ? Loc.T("Talk") : null;

        public override void Use()
        {
            if (Visitor == null || talkedOut) return;
            string t;
            if (Wrong)
            {
                // Špatný host neodpovídá jako člověk. Říká ti, že nemáš otevírat.
                t = line++ == 0 ? "Don't open. Whatever it says out there. It's been saying your name." : "…";
                if (line > 1) talkedOut = true;
            }
            else if (line < Visitor.GuestLines.Count) t = Visitor.GuestLines[line++];
            else { t = "He just nods and looks into the fire."; talkedOut = true; }
            // The check runs on the untranslated text. Narration starting with "He " and the
            // ellipsis appear without quotes, and spoken lines get „“.
            Subtitles.ShowRaw((t.StartsWith("He ") || t == "…") ? Loc.T(t) : "„" + Loc.T(t) + "“", 6);
            GameJournal.Note("Host: " + t);
        }

        /// <summary>Pozvaný návštěvník vchází do domu.</summary>
        public void Arrive(VisitorDef v)
        {
            // Without Presence or House no state changes, and the invited visitor never appears.
            if (Presence == null || House == null) return;
            Visitor = v; line = 0; talkedOut = false; Arrived = false;
            // Pick may return null. The guest then walks with no body.
            var look = Presence.Pick(v.LookId, out _);
            vasekLook = look != null && look.name == "Figure_Vasek";
            // Only one guest body exists at a time, so a new arrival replaces the old one.
            if (body != null) Destroy(body.gameObject);
            if (look != null)
            {
                body = Instantiate(look.gameObject, transform).transform;
                body.gameObject.SetActive(true);
                body.localPosition = Vector3.zero; body.localRotation = Quaternion.identity;
            }
            // Cesta je v lokálu domu – do světa přes House (dům může mít otočku).
            path = new List<Vector3>();
            // The conversion happens only at arrival, so the path does not follow the house if it
            // moves later.
            foreach (var p in Path) path.Add(House.TransformPoint(p));
            walked = 0;
            transform.position = path[0];

            // Od šesté noci je host v polovině případů špatný.
            var nr = NightRunner.Instance;
            Wrong = nr != null && nr.State != null && nr.State.Config.Night >= 6 && Random.value < 0.5f;
            wrongAt = Random.Range(0.7f, 0.82f);
            wrongWalk = false;
            GameJournal.Note("Host vchází: " + v.Id + (Wrong ? " (bude špatně)" : ""));
        }

        private void Update()
        {
            var nr = NightRunner.Instance;
            if (nr == null || nr.State == null) return;
            // NightRunner can create a new State. hooked records which State already has the
            // VisitResolved handler.
            if (hooked != nr.State)
            {
                hooked = nr.State;
                hooked.VisitResolved += e => { if (e.Outcome == Outcome.Helped) Arrive(e.Visitor); };
            }
            // Za dnem ho nechceme vidět ani slyšet – zůstane jeho poslední pozice.
            var gf = GameFlow.Instance;
            // Outside the night the body and talk trigger are hidden, and walking pauses because
            // of the return; back in the night both show again.
            if (Visitor != null && gf != null && gf.State != FlowState.Night)
            {
                if (body != null) body.gameObject.SetActive(false);
                talk.enabled = false;
                return;
            }
            if (body != null && !body.gameObject.activeSelf) body.gameObject.SetActive(true);
            if (Arrived && !talk.enabled) talk.enabled = true;
            if (Visitor == null || path == null) return;
            // Špatný host se v pozdní části noci vrátí do síně ke dveřím.
            if (Wrong && Arrived && !wrongWalk && nr.State.Clock.Progress >= wrongAt)
            {
                wrongWalk = true; Arrived = false;
                // The return walk starts from where the guest stands. It backtracks through two
                // hallway points of Path and ends at WrongSpot beside the door.
                path = new List<Vector3> { transform.position,
                    House.TransformPoint(new Vector3(9.1f, 0, 6.7f)),
                    House.TransformPoint(new Vector3(7.3f, 0, 6.7f)),
                    House.TransformPoint(WrongSpot) };
                // Resetting line makes the first talk at the door give the warning, unless the
                // guest is already talked out.
                walked = 0; line = 0;
                GameJournal.Note("Host je špatně – stojí v síni u dveří.");
            }
            float total = 0;
            // The path length in metres is recomputed every frame because the path can be replaced
            // above.
            for (int i = 0; i < path.Count - 1; i++) total += Vector3.Distance(path[i], path[i + 1]);

            if (!Arrived)
            {
                // walked is the distance along the path in metres, and WalkSpeed is in metres per
                // second.
                walked += Time.deltaTime * WalkSpeed;
                float t = Mathf.Min(walked, total);
                Vector3 pos = AudioDirector.PointOnPath(path, t);
                // A point 0.3 m ahead gives the facing. At the end it equals pos, so dir is zero
                // and the rotation is kept.
                Vector3 ahead = AudioDirector.PointOnPath(path, Mathf.Min(total, t + 0.3f));
                transform.position = pos;
                Vector3 dir = ahead - pos; dir.y = 0;
                if (dir.sqrMagnitude > 1e-4f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), Time.deltaTime * 6f);
                if (Time.time > nextStep)
                {
                    // At WalkSpeed 0.9 there is one step about every 0.67 s.
                    nextStep = Time.time + 0.6f / WalkSpeed;
                    // Steps sound like snow only on the first 1.5 m of the way in and at ground
                    // height; the walk back to the door is indoors all the way.
                    bool onFloor = wrongWalk || pos.y > 0.05f || t > 1.5f;  // na podlaze dřevo, venku sníh
                    Sfx.PlayAt(Sfx.Variant(onFloor ? "step_wood_" : "step_snow_", 5), pos, 0.55f, Random.Range(0.9f, 1.05f), 14, 0);
                }
                // A path with a single point gives total 0, so the guest arrives on the first
                // frame.
                if (walked >= total)
                {
                    Arrived = true;
                    talk.enabled = true;
                    // Natočí se dozadu vůči domu.
                    Vector3 faceWorld = House.TransformDirection(Vector3.back);
                    transform.rotation = Quaternion.LookRotation(faceWorld);
                    // Vstoupil ⇒ tělo se vymění za postavu uvnitř a košile dostane barvu podle hosta.
                    if (!wrongWalk)
                    {
                        var inside = vasekLook && InsideLookVasek != null ? InsideLookVasek : InsideLook;
                        if (inside != null)
                        {
                            if (body != null) Destroy(body.gameObject);
                            body = Instantiate(inside, transform).transform;
                            body.gameObject.SetActive(true);
                            body.localPosition = Vector3.zero; body.localRotation = Quaternion.identity;
                            // The tint depends only on Visitor.Id, so one id gives one shirt
                            // colour. ShirtTints must not be empty.
                            var tint = ShirtTints[Mathf.Abs(Visitor.Id.GetHashCode()) % ShirtTints.Length];
                            // Renderer.materials returns per-renderer instances, so the tint does
                            // not change the shared material.
                            foreach (var r in body.GetComponentsInChildren<Renderer>())
                                foreach (var m in r.materials)
                                    if (m.name.Contains("Clothes")) m.SetColor("_BaseColor", tint);
                        }
                        Subtitles.Show("He hangs his coat by the stove and holds his hands to the fire.", 4);
                    }
                }
                // On the arrival frame the idle pose is skipped.
                return;
            }
            // Stojí u tebe. Špatný host stojí nakloněný.
            if (wrongWalk)
            {
                if (body != null) body.localRotation = Quaternion.Euler(0, 0, 7f);
                // Zblízka ubírá příčetnost.
                var cam = Camera.main;
                // Within 3 m of the main camera, each second costs 0.008 sanity.
                if (cam != null && Vector3.Distance(cam.transform.position, transform.position) < 3)
                    nr.State.Sanity.Shock(0.008f * Time.deltaTime, SanityCause.WrongGuest);
            }
            else if (body != null)
            {
                float t = Time.time;
                // The idle sway has a yaw of ±8° (period about 15.7 s) and a roll of ±1.2° (period
                // about 7 s).
                body.localRotation = Quaternion.Euler(0, Mathf.Sin(t * 0.4f) * 8f, Mathf.Sin(t * 0.9f) * 1.2f);
            }
        }
    }
}
