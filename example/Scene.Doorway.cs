using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>
        /// The front door with its bar and the gap under it, the salt on the threshold, the
        /// doorstep outside, the window by the door, the visitors' figures on the step, the
        /// guest, and going out into the yard at night.
        /// </summary>
        static void BuildDoorway(GameObject game, Transform player)
        {
            // The door: the leaf hangs on the hinge at x 6 and fills the doorway to 7.8, so it
            // swings away from the opening; the bar lies across it on the inside.
            var door = Empty("Door", new Vector3(6.9f, Ground + 1.05f, 0f)).AddComponent<DoorInteractable>();
            var hinge = Empty("Hinge", new Vector3(-0.9f, 0f, 0f), door.transform).transform;
            Box("DoorLeaf", new Vector3(0.9f, 0f, 0f), new Vector3(1.8f, 2.1f, 0.06f), 0f, hinge);
            door.Hinge = hinge;
            door.Bar = Empty("Bar", new Vector3(0f, 0f, 0.08f), door.transform).transform;

            var gap = Empty("DoorGapShadow", new Vector3(6.9f, Ground + 0.01f, 0.05f)).AddComponent<DoorGapShadow>();
            Prop<SaltInteractable>("Salt", new Vector3(6.9f, Ground, 0.18f), new Vector3(1.6f, 0.04f, 0.3f)).Threshold = gap.transform;
            // Outside on the step; its forward faces the doorway, so the player reaches it from inside.
            Prop<DoorstepItem>("DoorstepItem", new Vector3(6.9f, Ground, -0.45f), new Vector3(0.8f, 0.3f, 0.4f));
            // A trigger across the doorway whose forward faces the room: pushing out through an
            // open door the player may not leave by draws a warning. Like every trigger that is
            // no prop, it is on the Ignore Raycast layer, out of the player's aim.
            var talk = Empty("DoorwayTalk", new Vector3(6.9f, Ground, 0.6f));
            talk.layer = LayerMask.NameToLayer("Ignore Raycast");
            var trigger = talk.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = new Vector3(1.8f, 2.1f, 1.2f);
            trigger.center = new Vector3(0f, 1.05f, 0f);
            talk.AddComponent<DoorwayTalk>();
            // Just inside the glass of the window by the door.
            Prop<WindowInteractable>("WindowByDoor", new Vector3(8.9f, Ground, 0.08f), new Vector3(1f, 2.2f, 0.06f));

            // Going out at night: a wall in the doorway until the door is opened by hand. It is on
            // the Ignore Raycast layer, so it stops the player's body but not his eyes.
            var blocker = Box("DoorBlocker", new Vector3(6.9f, Ground + 1.05f, -0.1f), new Vector3(1.8f, 2.1f, 0.1f));
            blocker.layer = LayerMask.NameToLayer("Ignore Raycast");
            var outside = game.GetComponent<NightOutside>();
            outside.Blocker = blocker.GetComponent<Collider>();
            var outdoors = GameObject.Find("Outside").transform;
            outside.DangerFrom = Empty("BehindBarn", new Vector3(-6f, Ground, -12f), outdoors).transform;
            // Where a visitor's arrival puts the player back in, facing the door.
            var inside = Empty("InsideSpot", new Vector3(6.9f, Ground, 1.4f));
            inside.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            outside.InsideSpot = inside.transform;

            // The visitors stand on the step facing the door; each look has its figure, and the
            // plain Figure stands in for any other.
            var presence = game.GetComponent<VisitorPresence>();
            var step = new Vector3(6.9f, Ground, -0.55f);
            presence.Figure = Empty("Figure", step).transform;
            string[] ids = { "vasek", "false_vasek", "tourist", "kral" };
            string[] names = { "Figure_Vasek", "Figure_FalseVasek", "Figure_Tourist", "Figure_Kral" };
            presence.FigureIds = ids;
            presence.Figures = new Transform[ids.Length];
            for (int i = 0; i < ids.Length; i++) presence.Figures[i] = Empty(names[i], step).transform;

            // The guest walks his own path in from the door and stands by the stove.
            var guest = Empty("Guest", new Vector3(11.85f, Ground, 6.05f)).AddComponent<GuestNpc>();
            guest.House = house;
            guest.Presence = presence;
        }
    }
}
