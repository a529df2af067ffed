using UnityEngine;

namespace Cottage.Example
{
    public static partial class Scene
    {
        /// <summary>
        /// Her things and the crate, a memory, her chest, the cellar with its hatch, crock and tea
        /// tin, the locked back door, and the places the house's own events happen.
        /// </summary>
        static void BuildHouse(GameObject game, Transform player)
        {
            // Her things, by the names NightGoal reads, where the goals and Jan's thoughts put them
            // (the slippers by the stove); each one's look is a sibling that the hand and the
            // crate take.
            Item(0, "CleanShawl", "Shawl", new Vector3(10.6f, 0.45f, 8.9f), 180f, 1, "Take her shawl", "Pack her shawl",
                "Her shawl still smells of woodsmoke and camphor. She wore it to church every Sunday.");
            Item(1, "CleanCups", "Cups", new Vector3(9.8f, 0.9f, 0.5f), 0f, 1, "Take her cups", "Pack her cups",
                "Two cups with a blue rim. She always set out the second one, as if somebody might come.");
            Item(2, "CleanSlippers", "Slippers", new Vector3(12.7f, Ground, 7.6f), -90f, 1, "Take her slippers", "Pack her slippers",
                "Her felt slippers, worn through at the heel. You can almost hear her shuffling to the stove at dawn.");
            Item(3, "CleanCoats", "Coats", new Vector3(6.2f, 1.2f, 7f), 90f, 2, "Take her coats off the hooks", "Go through her coats",
                "In the pocket of the grey coat: a box of matches and a chapel ticket, folded small.").FindMatches = 4;
            Item(4, "CleanPapers", "Papers", new Vector3(13f, Upper + 0.7f, 8.5f), 180f, 5, "Take her papers", "Pack her papers",
                "Bills, a ration card, a letter never sent. Her hand grows shakier year by year.");
            Item(5, "CleanPrayerBook", "PrayerBook", new Vector3(12.5f, Upper + 0.5f, 2f), 0f, 5, "Take her prayer book", "Pack her prayer book",
                "A prayer book with a pressed edelweiss. One page is worn soft: the prayer for the dead.");

            // The crate in the hall, the stack of packed boxes beside it (one box a thing put
            // away), and the places a rummaged crate throws her things to.
            Prop<PackingCrate>("Crate", new Vector3(7.3f, Ground, 3f), new Vector3(0.8f, 0.6f, 0.6f));
            var pile = Empty("BoxPile", new Vector3(8f, Ground, 3.6f));
            for (int i = 0; i < 6; i++) Empty("Box" + i, new Vector3(0f, 0.3f * i, 0f), pile.transform).SetActive(false);
            var spots = Empty("ScatterSpots", Vector3.zero).transform;
            foreach (var at in new[] { new Vector3(2f, Ground, 2f), new Vector3(12f, Ground, 8f), new Vector3(10f, Ground, 2.5f),
                         new Vector3(1.5f, Ground, 8f), new Vector3(14f, Ground, 2f), new Vector3(7f, Ground, 8f), new Vector3(8f, Upper, 5f) })
                Empty("ScatterSpot", at, spots);

            // A memory on the living-room wall, her chest in the attic, the barred back door.
            var photo = Prop<MemoryInteractable>("Photo", new Vector3(9.2f, 1.2f, 9.45f), new Vector3(0.4f, 0.3f, 0.05f), 180f);
            photo.Lines = new[]
            {
                "Her wedding photograph. She stands very straight; he is already looking away.",
                "On the back, in pencil: Zálesí, 1949.",
                "Tucked behind it, another: you, five years old, on her knee by the stove. Winter 1958.",
            };
            photo.LateLine = "In the second photograph your face is turned to the door. It wasn't, an hour ago.";
            Prop<DiaryChest>("Chest", new Vector3(10f, Attic, 4.2f), new Vector3(1f, 0.6f, 0.5f));
            Prop<LockedDoor>("BackDoor", new Vector3(7.2f, Ground, 9.5f), new Vector3(1f, 2f, 0.1f), 180f);

            // The cellar under the pantry: the hatch in the pantry floor, its leaf, the cellar
            // stairs, and below, the crock of salt with the mitten and the tea tin.
            var hatch = Prop<CellarHatch>("Hatch", new Vector3(4.5f, Ground, 6.8f), new Vector3(1f, 0.05f, 1f), 90f);
            hatch.GetComponent<Collider>().isTrigger = true;     // the opening stays usable while the leaf is up
            var leaf = Box("Leaf", new Vector3(0f, 0.02f, 0f), new Vector3(1f, 0.04f, 1f), 0f, hatch.transform);
            hatch.Leaf = leaf.transform;
            hatch.LeafCollider = leaf.GetComponent<Collider>();
            hatch.House = house;
            hatch.StairsTop = Empty("CellarStairsTop", new Vector3(4.5f, Ground, 7.6f)).transform;
            hatch.StairsBottom = Empty("CellarStairsBottom", new Vector3(4.5f, Cellar, 9.2f)).transform;
            var crock = Prop<CellarCrock>("Crock", new Vector3(1.2f, Cellar, 8.6f), new Vector3(0.5f, 0.6f, 0.5f), 90f);
            crock.Mitten = Empty("Mitten", new Vector3(0f, 0.5f, 0f), crock.transform);
            crock.Window = house.Find("Window_Pantry");
            Prop<SupplyFind>("TeaTin", new Vector3(0.6f, Cellar, 6.2f), new Vector3(0.15f, 0.2f, 0.15f), 90f);

            // Where the house's events happen: the radio and the rocking chair upstairs, each
            // stilled by hand, the head of the stairs the steps come from, and where they end,
            // each with its wet prints hidden until somebody comes to look.
            var events = game.GetComponent<HouseEvents>();
            events.Radio = Spot("Radio", new Vector3(9f, Upper + 0.8f, 9.3f), new Vector3(0.4f, 0.25f, 0.2f), 180f,
                HouseEvents.Kind.Radio, "Switch off the radio");
            events.Chair = Spot("RockingChair", new Vector3(13.5f, Upper, 5f), new Vector3(0.6f, 1f, 0.8f), -90f,
                HouseEvents.Kind.Chair, "Stop the rocking chair");
            events.StairTop = Empty("StairTop", new Vector3(2.4f, Upper, 4.8f)).transform;
            events.StepEnds = new[] { StepEnd("StepEnd_Middle", new Vector3(9f, Upper, 3f)), StepEnd("StepEnd_Summer", new Vector3(1.5f, Upper, 7.5f)) };
        }

        /// <summary>One of her things with its look beside it, which the hand and the crate take.</summary>
        static CleanupItem Item(int index, string name, string look, Vector3 at, float yaw, int night, string prompt, string task, string memory)
        {
            var size = new Vector3(0.4f, 0.25f, 0.4f);
            var item = Prop<CleanupItem>(name, at, size, yaw);
            item.Index = index;
            item.TaskNight = night;
            item.PromptText = prompt;
            item.TaskText = task;
            item.Memory = memory;
            item.Visual = Look(look, house, at + Vector3.up * (size.y / 2f), size).gameObject;
            return item;
        }

        /// <summary>A place where holding the use key stills the house event of its kind.</summary>
        static Transform Spot(string name, Vector3 at, Vector3 size, float yaw, HouseEvents.Kind kind, string prompt)
        {
            var spot = Prop<HouseEventSpot>(name, at, size, yaw);
            spot.Kind = kind;
            spot.PromptText = prompt;
            spot.Hold = 1f;
            return spot.transform;
        }

        static Transform StepEnd(string name, Vector3 at)
        {
            var end = Empty(name, at);
            Empty("Prints", Vector3.zero, end.transform).SetActive(false);
            return end.transform;
        }
    }
}
