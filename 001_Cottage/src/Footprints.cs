using System.Collections.Generic;
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// The tracks in the snow at dawn, laid as the morning text tells them: each visitor's path
    /// by its tracks and outcome, the hejkal's circle and the marks under the windows.
    /// </summary>
    public static class Footprints
    {
        /// <summary>One print every this many metres along a path.</summary>
        const float Stride = 0.7f;
        /// <summary>Prints sit this far left and right of the path.</summary>
        const float Gait = 0.12f;

        /// <summary>Lays the night's tracks under the parent; with no AudioDirector there is nowhere to lay them.</summary>
        public static void Spawn(MorningReport report, AudioDirector audio, Transform parent)
        {
            if (report == null || audio == null) return;
            var root = new GameObject("Footprints").transform;
            root.SetParent(parent, false);
            var door = audio.DoorOutside.position;
            foreach (var e in report.Entries)
            {
                // The path in is the one the visitor's steps were heard on.
                var path = audio.ApproachPath(new VisitorDef { Id = e.VisitorId, IsHuman = e.WasHuman, Tracks = e.Tracks });
                string way;
                // As in the morning's lines, small bare feet go nowhere else unless they did harm.
                if (e.Tracks == Tracks.Barefoot && !e.WasHuman && e.Outcome != Outcome.Harmed) way = "to the door";
                else switch (e.Outcome)
                {
                    case Outcome.Circled:
                        path = audio.CirclePath();
                        way = "around the house";
                        break;
                    case Outcome.Repelled:
                    case Outcome.Appeased:
                        path.Add(audio.YardPoint.position);
                        path.Add(audio.FieldPoint.position);
                        way = "into the field";
                        break;
                    case Outcome.Harmed:
                    case Outcome.Left:
                        way = "to the door";
                        break;
                    default:
                        path.AddRange(audio.LeavePath());
                        way = "to the road";
                        break;
                }
                Trail(root, "Tracks " + e.VisitorId + " " + way, path);
            }
            if (report.HejkalCircles) Trail(root, "Tracks hejkal around the house", audio.CirclePath());
            if (report.WindowWatched && audio.WindowPoint != null) Mark(root, "Window watched", audio.WindowPoint.position, door);
            if (report.KlekaniceAtWindow && audio.KlekanicePoint != null) Mark(root, "Klekanice at the window", audio.KlekanicePoint.position, door);
        }

        /// <summary>A line of prints along the path, left and right by turns, facing the way walked.</summary>
        static void Trail(Transform root, string name, List<Vector3> path)
        {
            var trail = new GameObject(name).transform;
            trail.SetParent(root, false);
            float total = 0f;
            for (int i = 0; i < path.Count - 1; i++) total += Vector3.Distance(path[i], path[i + 1]);
            for (int n = 0; n * Stride <= total; n++)
            {
                Vector3 at = AudioDirector.PointOnPath(path, n * Stride);
                Vector3 ahead = AudioDirector.PointOnPath(path, Mathf.Min(total, n * Stride + 0.1f)) - at;
                ahead.y = 0f;
                var facing = ahead.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(ahead) : Quaternion.identity;
                Print(trail, at + facing * Vector3.right * (n % 2 == 0 ? -Gait : Gait), facing);
            }
        }

        /// <summary>A few prints standing in one place, turned towards the house.</summary>
        static void Mark(Transform root, string name, Vector3 at, Vector3 towards)
        {
            var mark = new GameObject(name).transform;
            mark.SetParent(root, false);
            var look = towards - at;
            look.y = 0f;
            var facing = look.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(look) : Quaternion.identity;
            for (int i = 0; i < 4; i++)
                Print(mark, at + facing * new Vector3(i % 2 == 0 ? -Gait : Gait, 0f, (i / 2) * 0.3f), facing);
        }

        static void Print(Transform parent, Vector3 at, Quaternion facing)
        {
            var print = new GameObject("Print").transform;
            print.SetParent(parent, false);
            print.SetPositionAndRotation(at, facing);
        }
    }
}
