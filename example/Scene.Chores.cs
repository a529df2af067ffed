using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>
        /// The wind's latches (the workshop door off the hall, the bedroom casement) and the
        /// curtains; her chores: the mirrors under their cloths, the clock, her bed upstairs,
        /// the chalk over the front door, the fumigation pan by the stove, the house spirit's
        /// saucer; and sleep: the player's bed in the bedroom, the kitchen knife, the keyhole.
        /// </summary>
        static void BuildChores(GameObject game, Transform player)
        {
            // Wind. The door from the hall to the workshop and the bedroom casement can work
            // loose (the back door is barred); the bedroom curtain in front of the casement
            // deals with its latch while it needs it.
            var workshopDoor = Prop<GustTarget>("WorkshopDoor", new Vector3(6.05f, Ground, 2f), new Vector3(0.9f, 2f, 0.08f), 90f);
            workshopDoor.IsDoor = true;
            workshopDoor.Swing = Empty("Leaf", new Vector3(0.45f, 0f, 0f), workshopDoor.transform).transform;
            // The casement's latch sits low on the sash, below the curtain's hem.
            var casement = Prop<GustTarget>("Casement", new Vector3(13.2f, 0.2f, 0.08f), new Vector3(1f, 0.8f, 0.06f));
            Prop<CurtainInteractable>("Curtain_Bedroom", new Vector3(13.2f, 1f, 0.16f), new Vector3(1.1f, 1.1f, 0.06f)).Latch = casement;
            // The living-room curtain hangs to the right of the table at that window.
            Prop<CurtainInteractable>("Curtain_Living", new Vector3(11f, 1f, 9.44f), new Vector3(1f, 1.1f, 0.06f), 180f);
            game.GetComponent<GustManager>().KnockPanes = new[]
            {
                house.Find("Window_Workshop/Glass"), house.Find("Window_ByDoor/Glass"),
                house.Find("Window_Pantry/Glass"), house.Find("Window_Living/Glass"),
            };

            // The mirrors, each under the cloth that hangs over it and slips to the floor in
            // front of it: one in the hall, one in her room upstairs.
            var mirror = Mirror("Mirror", new Vector3(6.15f, 1.5f, 5.4f), 90f);
            Mirror("HerMirror", new Vector3(14.95f, Upper + 1.5f, 3f), -90f);

            // The bracket clock on the living-room wall past the stove; its ticking comes from there.
            var clock = Prop<ClockInteractable>("Clock", new Vector3(14.9f, 1.2f, 8.6f), new Vector3(0.35f, 0.45f, 0.2f), -90f);
            game.GetComponent<AudioDirector>().Clock = clock.transform;

            // Her bed in the winter room upstairs: nobody lies in it.
            var herBed = Prop<GrandmaBed>("GrandmaBed", new Vector3(14.2f, Upper, 6.5f), new Vector3(1.9f, 0.5f, 0.9f), -90f);
            herBed.Pillow = Empty("Pillow", new Vector3(-0.75f, 0.55f, 0f), herBed.transform).transform;
            herBed.Dent = Empty("Dent", new Vector3(0.1f, 0.5f, 0f), herBed.transform).transform;

            // K+M+B over the front door, inside. The rattle sounds at the bolt: a point on the
            // door, as the leaf is the door group's.
            var chalk = Prop<ChalkMark>("Chalk", new Vector3(6.9f, 2.1f, 0.06f), new Vector3(0.6f, 0.1f, 0.04f));
            chalk.Door = Empty("DoorBolt", new Vector3(7.6f, 1.05f, 0.05f)).transform;

            // Her pan by the stove, for smoking every room with juniper.
            Prop<FumigationPan>("Pan", new Vector3(12.9f, Ground, 5.5f), new Vector3(0.35f, 0.12f, 0.35f), -90f).House = house;

            // The house spirit's saucer in the kitchen corner; it scratches in the wall behind
            // it and clatters in the kitchen, and something may answer from outside.
            var spirit = Prop<HouseSpirit>("Saucer", new Vector3(11.1f, Ground, 0.3f), new Vector3(0.2f, 0.05f, 0.2f));
            spirit.WallPoint = Empty("SpiritWall", new Vector3(11.1f, 0.3f, -0.05f)).transform;
            spirit.KitchenPoint = Empty("SpiritKitchen", new Vector3(9.9f, 0.9f, 2f)).transform;
            spirit.OutsidePoint = Empty("SpiritOutside", new Vector3(11.1f, Ground, -1f), GameObject.Find("Outside").transform).transform;

            // Sleep: his bed in the bedroom next to the warm living room, the knife on the
            // kitchen table, the keyhole in the front door by its bolt.
            Prop<BedInteractable>("Bed", new Vector3(12.6f, Ground, 3f), new Vector3(1.9f, 0.55f, 0.9f), 180f);
            Prop<KnifeInteractable>("Knife", new Vector3(10.15f, 0.75f, 1.5f), new Vector3(0.25f, 0.03f, 0.06f));
            Prop<KeyholeInteractable>("Keyhole", new Vector3(7.55f, 0.94f, 0.06f), new Vector3(0.12f, 0.12f, 0.04f));

            // The icicles on the front eaves grow night by night; from the third night the
            // hall mirror hangs askew.
            Look("Icicles", house, new Vector3(10.5f, 2f, -0.25f), new Vector3(3f, 0.4f, 0.05f)).gameObject.AddComponent<GrowsByNight>();
            game.AddComponent<NightChanges>().Changes.Add(new NightChanges.Change
            {
                Target = mirror, FromNight = 3, Turn = new Vector3(7f, 0f, 0f), Note = "zrcadlo v síni visí nakřivo",
            });
        }

        /// <summary>A mirror on a wall, facing the room by yaw, with its cloth hung over it (NAME + "Cloth").</summary>
        static Transform Mirror(string name, Vector3 at, float yaw)
        {
            var frame = Empty(name, at);
            frame.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            var cloth = Empty(name + "Cloth", new Vector3(0f, 0f, 0.03f), frame.transform);
            cloth.transform.localScale = new Vector3(0.6f, 0.9f, 0.02f);
            cloth.AddComponent<BoxCollider>();
            // On the floor, 0.35 m out into the room.
            cloth.AddComponent<MirrorCloth>().FloorLocalPos = new Vector3(0f, -at.y + (at.y > Upper ? Upper : Ground) + 0.02f, 0.35f);
            return frame.transform;
        }
    }
}
