/*
 * Lets the player carry wood from the woodpile to the stove. Use takes up to Armful logs from
 * Supplies.Woodpile into the static Carrying count and shows logs parented to the main camera.
 * Update delivers them into Supplies.Logs once the camera is near DropPoint, and also hides stack
 * logs beyond the remaining stock. Carrying state is static, so other code can start, add to or
 * drop an armful through StartCarry, AddToCarry and DropCarried.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>Polena vzadu v kolně. Vezmeš si náruč, chodíš s ní a ukládáš ke kamnům.</summary>
    public sealed class WoodStoreInteractable : Interactable
    {
        /// <summary>
        /// With no drop point, logs are never delivered automatically.
        /// </summary>
        public Transform DropPoint;
        public Material LogMaterial;
        /// <summary>Na zemi ležící polena, která ubývají se zásobou (viz Stock).</summary>
        public Transform[] StackLogs;
        /// <summary>Šablona polena v náruči; bez ní se použijí válce.</summary>
        public GameObject LogTemplate;

        /// <summary>
        /// Set by the most recent Awake and cleared only by that same instance.
        /// </summary>
        public static WoodStoreInteractable Instance { get; private set; }
        /// <summary>
        /// Static, so it outlives the scene unless OnDestroy resets it.
        /// </summary>
        public static int Carrying { get; private set; }
        public int Armful = 3;
        public float DropDistance = 2.4f;

        /// <summary>
        /// One shared armful visual, a child of the main camera.
        /// </summary>
        static GameObject carried;

        /// <summary>
        /// Zero whenever no night state exists.
        /// </summary>
        int Stock => Night != null && Night.State != null ? Night.State.Supplies.Woodpile : 0;

        void Awake()
        {
            Instance = this;
        }

        public override string Prompt
        {
            get
            {
                // No prompt without a night; full arms are reported before an empty pile.
                if (Night == null || Night.State == null) return null;
                if (Carrying > 0) return Loc.T("Your arms are full");
                if (Stock <= 0) return Loc.T("The woodpile is empty");
                return Loc.F("Take an armful of wood ({0} left)", Stock);
            }
        }

        public override void Use()
        {
            if (Carrying > 0 || Stock <= 0) return;
            // E.g. Woodpile 2 with Armful 3 takes n = 2 and leaves the pile at 0.
            var n = Mathf.Min(Armful, Stock);
            Night.State.Supplies.Woodpile -= n;
            Sfx.PlayAt(Sfx.Variant("log_thud_", 5), transform.position, 0.5f, 1.1f, 15f);
            Subtitles.Show("You gather an armful of cold logs.", 3f);
            StartCarry(n);
        }

        /// <summary>Vezme do prázdné náruče n polen.</summary>
        public static bool StartCarry(int n)
        {
            // Only empty arms can start a carry; false tells the caller nothing was taken.
            if (Carrying > 0 || n <= 0) return false;
            Carrying = n;
            ShowCarried(true, Instance != null ? Instance.LogMaterial : null);
            return true;
        }

        /// <summary>Přidá polena do náruče, nejvýš do max.</summary>
        public static bool AddToCarry(int n, int max = 3)
        {
            // E.g. Carrying 2 plus 3 with max 3 gives 3; the extra is not kept here.
            if (n <= 0 || Carrying >= max) return false;
            Carrying = Mathf.Min(max, Carrying + n);
            ShowCarried(true, Instance != null ? Instance.LogMaterial : null);
            return true;
        }

        /// <summary>Vyprázdní náruč a vrátí, kolik polen v ní bylo.</summary>
        public static int DropCarried()
        {
            // Does not add to any supply; the caller decides where the logs go.
            var n = Carrying;
            Carrying = 0;
            ShowCarried(false, null);
            return n;
        }

        /// <summary>Sloupek ukazuje zbylá polena; náruč se složí, když dojdeš ke kamnům.</summary>
        void Update()
        {
            if (StackLogs != null && Night != null && Night.State != null)
            {
                // Stack log i shows while i < Stock, e.g. stock 4 shows the first four.
                int left = Stock;
                for (int i = 0; i < StackLogs.Length; i++)
                    if (StackLogs[i] != null) StackLogs[i].gameObject.SetActive(i < left);
            }
            if (Carrying <= 0 || DropPoint == null || Night == null || Night.State == null) return;
            var cam = Camera.main;
            if (cam == null) return;
            var d = cam.transform.position - DropPoint.position;
            d.y = 0f;
            // Horizontal distance is compared squared against DropDistance.
            if (d.sqrMagnitude > DropDistance * DropDistance) return;
            // jen když stojím fakt u kamen, ne o schod nahoře nebo dole
            if (Mathf.Abs(cam.transform.position.y - DropPoint.position.y) > 2.2f) return;
            // Delivery adds the whole armful to the stove's logs.
            Night.State.Supplies.Logs += Carrying;
            GameJournal.Note($"Donesl {Carrying} polena ke kamnům.");
            Carrying = 0;
            Sfx.PlayAt(Sfx.Variant("log_thud_", 5), DropPoint.position, 0.7f, 1f, 40f);
            Subtitles.Show("You drop the logs by the stove.", 2.5f);
            ShowCarried(false, null);
        }

        void OnDestroy()
        {
            // Resets the static armful so a new scene does not start with full arms.
            Carrying = 0;
            if (carried != null) Destroy(carried);
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Builds the visual once, lazily; later calls only toggle it, and the material applies
        /// only to that first build.
        /// </summary>
        static void ShowCarried(bool on, Material mat)
        {
            if (on && carried == null && Camera.main != null)
            {
                carried = new GameObject("CarriedLogs");
                carried.transform.SetParent(Camera.main.transform, false);
                carried.transform.localPosition = new Vector3(0.05f, -0.42f, 0.5f);
                var tlog = Instance != null ? Instance.LogTemplate : null;
                // Always three logs are shown, whatever the carried count.
                for (int i = 0; i < 3; i++)
                {
                    if (tlog != null)
                    {
                        var p = Object.Instantiate(tlog, carried.transform, false);
                        p.SetActive(true);
                        // Logs are spaced 0.11 apart, with the middle one raised 0.08.
                        p.transform.localPosition = new Vector3((i - 1) * 0.11f, i == 1 ? 0.08f : 0f, 0f);
                        p.transform.localRotation = Quaternion.Euler(0f, (i - 1) * 6f, i * 60f);
                        // Polena v ruce nevrhají stín.
                        foreach (var rr in p.GetComponentsInChildren<Renderer>())
                            rr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    }
                    else
                    {
                        var log = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                        Object.Destroy(log.GetComponent<Collider>());
                        log.transform.SetParent(carried.transform, false);
                        log.transform.localPosition = new Vector3((i - 1) * 0.11f, i == 1 ? 0.08f : 0f, 0f);
                        // Rotated 90 degrees on X so the cylinder's long axis points forward.
                        log.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                        log.transform.localScale = new Vector3(0.1f, 0.2f, 0.1f);
                        if (mat != null) log.GetComponent<Renderer>().sharedMaterial = mat;
                    }
                }
            }
            // Hides the armful on drop; nothing shows if no camera existed at the first build.
            if (carried != null) carried.SetActive(on);
        }
    }
}
