using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cottage.Core;

namespace Cottage
{
    /// <summary>
    /// Vítr během noci. Každou chvíli vybere jedno okno nebo dveře (GustTarget ve scéně)
    /// a povolí kličku; když ji nikdo neutáhne, rozrazí je. Občas místo toho zaklepe na sklo.
    /// Otevřené okno/dveře studí dům.
    /// </summary>
    public sealed class GustManager : MonoBehaviour
    {
        public static GustManager Instance { get; private set; }
        /// <summary>
        /// At most one target is loose at a time, and no new event starts until it clears.
        /// </summary>
        public GustTarget LooseTarget => loose;
        public int Bursts { get; private set; }
        public int Knocks { get; private set; }

        /// <summary>
        /// Za kolik sekund od začátku noci přijde první událost.
        /// </summary>
        public float FirstEventAfter = 50;
        public Vector2 IntervalEarly = new Vector2(80, 120), IntervalLate = new Vector2(45, 75);
        public Vector2 LooseSeconds = new Vector2(28, 40);
        /// <summary>Násobí tempo větru z plánu noci.</summary>
        public float PaceScale = 0.65f;
        [Range(0, 1)] public float KnockChance = 0.35f;
        /// <summary>Další místa na sklech, kde může vítr zaklepat. Vítr vybírá podle vzdálenosti.</summary>
        public Transform[] KnockPanes;

        private readonly List<GustTarget> targets = new List<GustTarget>();
        private GustTarget loose;
        private float looseUntil;
        /// <summary>
        /// A negative value means nothing is scheduled yet. The first running frame schedules
        /// FirstEventAfter seconds ahead.
        /// </summary>
        private float nextEvent = -1;

        private void Awake() => Instance = this;
        private void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>
        /// Only targets active at Start are collected.
        /// </summary>
        private void Start()
            => targets.AddRange(FindObjectsByType<GustTarget>(FindObjectsInactive.Exclude, FindObjectsSortMode.None));

        /// <summary>Okno/dveře zavřeny ⇒ už nejsou povolené.</summary>
        public static void Closed(GustTarget t)
        {
            // Only the tracked target is cleared, and PhantomLight is told even without a manager.
            if (Instance != null && Instance.loose == t) Instance.loose = null;
            PhantomLight.AfterClosing(t.transform.position);
        }

        private void Update()
        {
            var nr = NightRunner.Instance;
            if (nr == null || !nr.Running || nr.State == null || nr.State.Over) return;
            float now = Time.time;
            if (nextEvent < 0) nextEvent = now + FirstEventAfter;

            if (loose != null)
            {
                // Use set it back to Fine, which means the player tightened it in time.
                if (loose.State == GustTarget.Status.Fine) loose = null;
                else if (loose.State == GustTarget.Status.Loose && now > looseUntil)
                {
                    // Nikdo kličku neutáhl – okno je dokořán.
                    loose.Burst();
                    Bursts++;
                    BedInteractable.Startle();
                    loose = null;
                }
            }
            if (now < nextEvent || loose != null) return;
            // Když tempo nedovolí, chvilku klid.
            if (!Tempo.CanDemand(nr.State))
            {
                // This short retry does not call Tempo.Demand.
                nextEvent = now + Random.Range(6f, 12f);
                return;
            }
            float p = Mathf.Clamp01(nr.State.Clock.Progress);
            float pace = nr.State.Config.GustPace * PaceScale;
            if (pace <= 0) { nextEvent = now + 30; return; }      // bez větru nic
            // For example, at p=0.5 and GustPace 1: the lerp gives (62.5, 97.5), and ÷0.65 gives
            // about 96–150 s.
            var iv = Vector2.Lerp(IntervalEarly, IntervalLate, p) / pace;
            // In the last 15% of the night, events come half as often.
            if (p > 0.85f) iv *= 2;
            // Demand and the next time are taken before choosing, so a round that finds nothing
            // still counts.
            Tempo.Demand();
            nextEvent = now + Random.Range(iv.x, iv.y);

            if (nr.State.Config.KnocksOnGlass && Random.value < KnockChance)
            {
                // If no pane is found, the round falls through to loosening a latch.
                if (KnockOnGlass()) return;
            }
            var t = PickTarget(now);
            if (t == null) { if (nr.State.Config.KnocksOnGlass) KnockOnGlass(); return; }
            t.Loosen();
            loose = t;
            // The loose window shrinks to 75% by the end of the night: 28–40 s at the start, 21–30
            // s at p=1.
            looseUntil = now + Random.Range(LooseSeconds.x, LooseSeconds.y) * Mathf.Lerp(1f, 0.75f, p);
        }

        /// <summary>Nejdřív co jsi nezkontroloval, a pokud můžeš, ne to před očima.</summary>
        private GustTarget PickTarget(float now)
        {
            // The score is distance capped at 9 m plus 0–6 random, so far targets are favoured but
            // not certain. Targets that are not Fine or were recently checked are skipped.
            var player = NightRunner.Instance.Player;
            GustTarget best = null; float bestScore = float.MinValue;
            foreach (var t in targets)
            {
                if (t == null || t.State != GustTarget.Status.Fine || now < t.CheckedUntil) continue;
                // Without a player every target scores 5 plus noise, which makes the pick random.
                float d = player != null ? Vector3.Distance(player.position, t.transform.position) : 5f;
                float score = Mathf.Min(d, 9f) + Random.Range(0f, 6f);
                if (score > bestScore) { bestScore = score; best = t; }
            }
            return best;
        }

        private bool KnockOnGlass()
        {
            var player = NightRunner.Instance.Player;
            // Kandidáti: okna v pořádku (ne dveře) a navíc KnockPanes.
            var cand = new List<Vector3>();
            foreach (var t in targets)
                if (t != null && t.State == GustTarget.Status.Fine && !t.IsDoor)
                    cand.Add(t.transform.position);
            if (KnockPanes != null) foreach (var p in KnockPanes) if (p != null) cand.Add(p.position);
            if (cand.Count == 0) return false;
            // Ne těsně u hráče (< 2.5 m), jinak spíš dál, do 8 m.
            var at = cand[0];
            float bestScore = float.MinValue;
            foreach (var w in cand)
            {
                float d = player != null ? Vector3.Distance(player.position, w) : 5f;
                // A pane under 2.5 m scores at most −5, so it wins only when every candidate is
                // that close.
                float score = (d < 2.5f ? -10f : Mathf.Min(d, 8f)) + Random.Range(0f, 5f);
                if (score > bestScore) { bestScore = score; at = w; }
            }
            StartCoroutine(Taps(at));
            Knocks++;
            return true;
        }

        private IEnumerator Taps(Vector3 at)
        {
            // There are three taps 0.42–0.55 s apart. The reaction follows after all three, about
            // 1.3–1.65 s in.
            for (int i = 0; i < 3; i++)
            {
                Sfx.PlayAt(Sfx.Variant("knock_medium_", 5), at, 0.4f, Random.Range(1.55f, 1.75f),
                           16, 3800);
                yield return new WaitForSeconds(Random.Range(0.42f, 0.55f));
            }
            Subtitles.Sound("Tapping on glass", 3);
            // The State is read after the taps because the night may have ended meanwhile.
            var ns = NightRunner.Instance != null ? NightRunner.Instance.State : null;
            if (ns != null) ns.Sanity.Shock(0.04f, SanityCause.Gust);
            BodyEffects.Spike(0.45f);      // poplach v srdci, i z druhé místnosti
            BedInteractable.Startle();
            GameJournal.Note("Klepání na okno.");
        }
    }
}
