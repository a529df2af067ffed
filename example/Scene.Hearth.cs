using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>
        /// The stove with its log pile, kettle and chimney; the wood store in the pantry, the
        /// attic chair and the chopping block outside; the lamp on the living-room table; the
        /// cigarette and the water bucket in the kitchen.
        /// </summary>
        static void BuildHearth(GameObject game, Transform player)
        {
            // The stove in the living room, facing the room (-x).
            var stove = Prop<StoveInteractable>("Stove", new Vector3(12.9f, Ground, 6.6f), new Vector3(0.9f, 0.9f, 0.8f), -90f);
            stove.FireLight = Lamp("FireLight", stove.transform, new Vector3(0f, 0.4f, 0.45f), 0f, 6f);
            game.GetComponent<NightRunner>().Stove = stove.transform;
            game.GetComponent<AudioDirector>().Stove = stove.transform;
            // The kettle stands on the hob, to one side of the fire door.
            Prop<KettleInteractable>("Kettle", new Vector3(12.9f, 0.9f, 6.9f), new Vector3(0.25f, 0.25f, 0.25f), -90f);
            Empty("Chimney", new Vector3(12.9f, 7f, 6.6f)).AddComponent<ChimneySmoke>();

            // The logs beside the stove, one child for each log in Supplies.Logs; the carried
            // armful is dropped here.
            var pile = Empty("LogPile", new Vector3(12.4f, Ground, 7.6f));
            pile.AddComponent<LogPileView>();
            for (int i = 0; i < 6; i++)
                Look("Log" + i, pile.transform, new Vector3(0f, 0.06f + 0.12f * (i / 3), -0.15f + 0.12f * (i % 3)), new Vector3(0.4f, 0.11f, 0.11f));

            // The wood store in the pantry, its stack one log for each in the woodpile.
            var store = Prop<WoodStoreInteractable>("WoodStore", new Vector3(0.7f, Ground, 8.2f), new Vector3(1.4f, 1f, 0.8f), 90f);
            store.DropPoint = pile.transform;
            store.StackLogs = new Transform[6];
            for (int i = 0; i < 6; i++)
                store.StackLogs[i] = Look("Stack" + i, store.transform, new Vector3(-0.5f + 0.2f * i, 0.1f, 0f), new Vector3(0.11f, 0.11f, 0.5f)).transform;

            // An old chair in the attic, to break up for firewood.
            var chair = Prop<AtticFirewood>("AtticChair", new Vector3(3f, Attic, 6f), new Vector3(0.5f, 0.9f, 0.5f), 90f);
            chair.Visual = Look("Seat", chair.transform, new Vector3(0f, 0.45f, 0f), new Vector3(0.45f, 0.9f, 0.45f)).gameObject;
            chair.Cost = 0.02f;

            // The chopping block outside, right of the door, facing the morning spot.
            var block = Prop<ChoppingBlock>("ChoppingBlock", new Vector3(3f, Ground, -4.5f), new Vector3(0.5f, 0.5f, 0.5f), 160f, GameObject.Find("Outside").transform);
            block.SplitLogs = new GameObject[3];
            for (int i = 0; i < 3; i++)
                block.SplitLogs[i] = Look("Split" + i, block.transform, new Vector3(0.5f, 0.05f, -0.2f + 0.2f * i), new Vector3(0.1f, 0.1f, 0.35f)).gameObject;

            // The living-room table, where the lamp stands; its top is where it can be put back.
            Box("Table", new Vector3(10.2f, 0.375f, 8.2f), new Vector3(1.2f, 0.75f, 0.8f), 180f);
            // The lamp's origin is its middle: PutDown stands it HalfHeight above the surface.
            var lampGo = Empty("Lamp", new Vector3(10.2f, 0.75f + 0.16f, 8.2f));
            lampGo.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            lampGo.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.32f, 0.2f);
            Look("Body", lampGo.transform, Vector3.zero, new Vector3(0.16f, 0.32f, 0.16f));
            var lamp = lampGo.AddComponent<LampInteractable>();
            lamp.LampLight = Lamp("LampLight", lampGo.transform, new Vector3(0f, 0.06f, 0f), 0f, 7f);
            lamp.LampLight.enabled = false;
            var halo = Look("Halo", lampGo.transform, new Vector3(0f, -0.04f, 0f), new Vector3(0.45f, 0.45f, 0f));
            halo.gameObject.AddComponent<LampHalo>().Source = lamp.LampLight;
            var bounce = Lamp("LampBounce", lampGo.transform, new Vector3(0f, 0.3f, 0f), 0f, 3f);
            bounce.gameObject.AddComponent<LightFollow>().Source = lamp.LampLight;

            // The kitchen: the cigarette on the table, the water bucket by the wall.
            Box("KitchenTable", new Vector3(9.8f, 0.375f, 1.5f), new Vector3(1f, 0.75f, 0.7f));
            Prop<CigaretteInteractable>("Cigarette", new Vector3(9.8f, 0.75f, 1.5f), new Vector3(0.15f, 0.05f, 0.15f));
            Prop<WaterBucket>("Bucket", new Vector3(10.8f, Ground, 3.2f), new Vector3(0.35f, 0.4f, 0.35f), 180f);
        }
    }
}
