/*
 * Plays the body of the visitor in the current door encounter. Update picks a figure by the
 * visitor's look id and walks it along the approach path used for footstep audio, then keeps it
 * swaying and puffing breath until the encounter resolves. When a resolved human encounter ends in
 * one of three outcomes, the body moves to leaving and walks away along another path before it is
 * hidden and returned to its rest position. The fields active, leaving and last carry this state
 * between frames, and all of it is hidden and cleared whenever the game flow leaves the night.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cottage
{
    public sealed class VisitorPresence : MonoBehaviour
    {
        public Transform Figure;
        /// <summary>
        /// Figures, FigureIds and BreathOffsets are matched by index; a missing offset falls back
        /// to BreathOffset.
        /// </summary>
        public Transform[] Figures;
        public string[] FigureIds;
        public Vector3 BreathOffset = new Vector3(0f, 0.75f, 0.3f);
        public Vector3[] BreathOffsets;
        public ParticleSystem Breath;
        private Transform active;
        private ParticleSystem activeBreath;
        /// <summary>
        /// Holds one vapour system for each entry of Figures, at the same index, built in Start.
        /// </summary>
        private ParticleSystem[] breaths;
        /// <summary>
        /// Rest local position of each body, recorded before it is first hidden; it is used as the
        /// standing spot and restored after a walk away.
        /// </summary>
        private readonly Dictionary<Transform, Vector3> bases = new Dictionary<Transform, Vector3>();
        private Vector3 basePos;
        private float nextBreath;
        /// <summary>
        /// Keeps the last encounter seen, so its outcome can still be read after State.Current
        /// changes or is cleared.
        /// </summary>
        private Cottage.Core.DoorEncounter last;
        // Odmítnutý host odchází pryč – tělo nesmí zmizet okamžitě.
        private Transform leaving;
        private List<Vector3> leavePath;
        private float leaveT, leaveDelay, leaveSeconds;
        public Transform Active => active;

        private void Start()
        {
            if (Figure != null)
            {
                bases[Figure] = Figure.localPosition;
                if (Breath == null) Breath = BodyEffects.CreateVapour(Figure, BreathOffset);
                Figure.gameObject.SetActive(false);
            }
            if (Figures != null)
            {
                breaths = new ParticleSystem[Figures.Length];
                for (int i = 0; i < Figures.Length; i++)
                {
                    if (Figures[i] == null) continue;
                    bases[Figures[i]] = Figures[i].localPosition;
                    var off = BreathOffsets != null && i < BreathOffsets.Length
                        ? BreathOffsets[i] : BreathOffset;
                    breaths[i] = BodyEffects.CreateVapour(Figures[i], off);
                    Figures[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Kterým tělem se setkání hraje. "none" žádné, jinak podle id;
        /// nenajde-li se, výchozí postava na verandě.
        /// </summary>
        public Transform Pick(string id, out ParticleSystem breath)
        {
            breath = Breath;
            if (id == "none") { breath = null; return null; }
            // The first index whose id matches and whose figure exists wins; only indexes present
            // in both arrays are searched.
            if (Figures != null && FigureIds != null)
                for (int i = 0; i < Figures.Length && i < FigureIds.Length; i++)
                    if (FigureIds[i] == id && Figures[i] != null)
                    {
                        breath = breaths[i];
                        return Figures[i];
                    }
            // Unknown ids fall back to the default Figure, with the default Breath already set
            // above.
            return Figure;
        }

        private void Update()
        {
            var run = NightRunner.Instance;
            var flow = GameFlow.Instance;
            if (flow != null && flow.State != FlowState.Night)
            {
                if (active != null) { active.gameObject.SetActive(false); active = null; }
                if (leaving != null) { leaving.gameObject.SetActive(false); leaving = null; }
                last = null;
                return;
            }
            var enc = run != null && run.State != null ? run.State.Current : null;
            // last is kept when Current is null, which the departure branch below depends on.
            if (enc != null) last = enc;
            bool encounter = enc != null && !enc.Resolved;

            // Odmítnutý člověk odchází pryč, nezmizí.
            if (!encounter && last != null && last.Resolved && leaving == null && active != null)
            {
                var aud = AudioDirector.Instance;
                // Only humans who went home, brought wood or froze walk away, and
                // only if a path is available. One who brought wood lingers 2.6 s, the others 0.4 s,
                // and the walk takes 11 s.
                if (last.Visitor.IsHuman && (last.Outcome == Cottage.Core.Outcome.WentHome
                        || last.Outcome == Cottage.Core.Outcome.BroughtWood
                        || last.Outcome == Cottage.Core.Outcome.Froze)
                    && aud != null)
                {
                    // The departing body is handed from active to leaving and active is cleared
                    // below, so the next encounter can pick a body while this one walks.
                    leaving = active;
                    leavePath = aud.LeavePath();
                    leaveT = 0f;
                    leaveDelay = last.Outcome == Cottage.Core.Outcome.BroughtWood ? 2.6f : 0.4f;
                    leaveSeconds = AudioDirector.LeaveSeconds;
                }
                else active.gameObject.SetActive(false);
                active = null;
                last = null;
            }
            if (leaving != null)
            {
                Leave();
                // With no new encounter nothing else runs; a new encounter goes ahead while the
                // old body keeps walking.
                if (!encounter) return;     // novou postavu až tahle odejde
            }

            ParticleSystem npcBreath = null;
            var target = encounter ? Pick(enc.Visitor.LookId, out npcBreath) : null;
            if (target != active)
            {
                // The leaving body stays visible so Leave can finish its walk, unless the new
                // encounter is played by that same body: then its walk away ends here.
                if (active != null && active != leaving) active.gameObject.SetActive(false);
                active = target;
                if (active == leaving) leaving = null;
                if (active != null)
                {
                    active.gameObject.SetActive(true);
                    // A body not seen in Start gets its current local position as its rest
                    // position.
                    if (!bases.TryGetValue(active, out basePos))
                    {
                        basePos = active.localPosition;
                        bases[active] = basePos;
                    }
                    activeBreath = npcBreath;
                }
            }
            if (active == null || !encounter) return;

            if (enc.Phase == Cottage.Core.EncounterPhase.Approaching
                && AudioDirector.CurrentApproach != null)
            {
                // Jde po stejné cestě jako zvuk kroků.
                float k = Mathf.Clamp01(enc.PhaseTime / enc.ApproachSeconds);
                // k goes from 0 to 1 over ApproachSeconds of the phase, so the body settles at the
                // door as the approach phase ends.
                Walk(active, AudioDirector.CurrentApproach, k, basePos);
                return;
            }

            if (!enc.Visitor.ShadowStill)
            {
                float t = Time.time;
                // The sideways sway is a sine of up to 0.06 plus noise of up to 0.075, so about
                // 0.135 local units at most; yaw reaches 6 degrees and roll 1.5 degrees.
                active.localPosition = basePos + new Vector3(
                    Mathf.Sin(t * 0.9f) * 0.06f + (Mathf.PerlinNoise(t * 0.3f, 2f) - 0.5f) * 0.15f,
                    0f, 0f);
                active.localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 0.5f) * 6f, Mathf.Sin(t * 0.9f) * 1.5f);
            }
            else { active.localPosition = basePos; active.localRotation = Quaternion.identity; }

            if (activeBreath != null && enc.Visitor.BreathOnGlass && Time.time > nextBreath)
            {
                // Puffs 14 particles every 2.8 to 4.2 seconds, only for visitors whose breath fogs
                // the glass.
                nextBreath = Time.time + Random.Range(2.8f, 4.2f);
                activeBreath.Emit(14);
            }
        }

        /// <summary>Jde k verandě po stejné cestě jako zvuk; ke konci se usadí
        /// na místo u dveří a natočí se jako rodič.</summary>
        private void Walk(Transform f, List<Vector3> path, float k, Vector3 standLocal)
        {
            float total = 0f;
            // Path length is summed on every call, so k is a fraction of distance, not of points.
            for (int i = 0; i < path.Count - 1; i++) total += Vector3.Distance(path[i], path[i + 1]);
            Vector3 here = AudioDirector.PointOnPath(path, total * k);
            // A sample 0.3 units further along, clamped at the end, gives the walking direction.
            Vector3 ahead = AudioDirector.PointOnPath(path, Mathf.Min(total, total * k + 0.3f));

            // Ke konci přejde na stanoviště u dveří.
            Vector3 stand = f.parent != null ? f.parent.TransformPoint(standLocal) : standLocal;
            // settle is 0 until k reaches 0.85 and 1 at the end; at k 0.925 the body is halfway
            // between the path and the spot by the door.
            float settle = Mathf.InverseLerp(0.85f, 1f, k);
            here = Vector3.Lerp(here, stand, settle);
            // Height follows the stand point plus a 0.03 bob, one bump for each 0.75 units walked.
            here.y = stand.y + Mathf.Abs(Mathf.Sin(k * total * Mathf.PI / 0.75f)) * 0.03f;
            f.position = here;

            Vector3 fwd = ahead - here; fwd.y = 0f;
            Quaternion natural = f.parent != null ? f.parent.rotation : Quaternion.identity;
            // The body faces the walk while the horizontal step exceeds 0.02 units and settle is
            // below 0.95; after that it turns toward the parent's rotation.
            f.rotation = fwd.sqrMagnitude > 0.0004f && settle < 0.95f
                ? Quaternion.LookRotation(fwd)
                : Quaternion.Slerp(f.rotation, natural, Time.deltaTime * 3f);
        }

        /// <summary>Odchod odmítnutého po cestě pryč.</summary>
        private void Leave()
        {
            leaveT += Time.deltaTime;
            // k stays negative during leaveDelay, so the body waits at the door; after that it
            // covers the whole path in leaveSeconds.
            float k = (leaveT - leaveDelay) / leaveSeconds;
            if (k < 0f) return;
            if (k >= 1f)
            {
                leaving.gameObject.SetActive(false);
                // Restores the rest position, so the same body starts at the door the next time it
                // is picked.
                leaving.localPosition = bases.TryGetValue(leaving, out var b) ? b : leaving.localPosition;
                leaving = null;
                return;
            }
            float total = 0f;
            for (int i = 0; i < leavePath.Count - 1; i++) total += Vector3.Distance(leavePath[i], leavePath[i + 1]);
            Vector3 here = AudioDirector.PointOnPath(leavePath, total * k);
            Vector3 ahead = AudioDirector.PointOnPath(leavePath, Mathf.Min(total, total * k + 0.3f));
            // Keeps the body's current height rather than the path's.
            here.y = leaving.position.y;
            leaving.position = here;
            Vector3 fwd = ahead - here; fwd.y = 0f;
            if (fwd.sqrMagnitude > 0.0004f)
                leaving.rotation = Quaternion.Slerp(leaving.rotation,
                    Quaternion.LookRotation(fwd), Time.deltaTime * 5f);
        }
    }
}
