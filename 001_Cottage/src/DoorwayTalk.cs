using UnityEngine;

namespace Cottage
{
    /// <summary>Když se hráč v noci při otevřených dveřích vytrvale tlačí přes práh ven,
    /// ozve se varování (nejvýš jednou za <see cref="Every"/> sekund).</summary>
    public sealed class DoorwayTalk : MonoBehaviour
    {
        public float Every = 12f;

        /// <summary>
        /// Starting far in the past lets the first warning come without waiting Every seconds.
        /// </summary>
        float last = -999f, pushing;

        /// <summary>
        /// Any collider leaving resets the count, not only the player's.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            // Odešel jsi od prahu – tlačení se počítá znovu.
            pushing = 0f;
        }

        void OnTriggerStay(Collider other)
        {
            if (other.GetComponent<CharacterController>() == null) return;
            var run = NightRunner.Instance;
            if (run == null || run.State == null || !run.Running || !run.State.Heat.DoorOpen) return;
            if (Time.time - last < Every || FirstPersonController.InputBlocked) return;

            // když smíš ven nebo už venku jsi, varování nepatří
            var outside = NightOutside.Instance;
            if (outside != null && (outside.MayGoOut || outside.Out)) return;

            // pohyb musí mířit ven ze dveří
            var move = Controls.Move;
            // A squared magnitude of 0.2 needs a stick deflection of about 0.45.
            if (move.sqrMagnitude < 0.2f) return;
            var player = other.transform;
            var heading = player.forward * move.y + player.right * move.x;
            var outward = -transform.forward;
            // A dot product of 0.6 or more means heading within about 53° of straight out through
            // the door.
            if (Vector3.Dot(heading.normalized, outward) < 0.6f) return;

            // Jen trvalý pohyb k prahu je snaha jít ven.
            pushing += Time.deltaTime;
            if (pushing < 0.35f) return;
            pushing = 0f;

            last = Time.time;
            Subtitles.Show("Out there? Not a good idea.", 3f);
            GameJournal.Note("Chtěl ven dveřmi.");
        }
    }
}
