using System.Linq;
using UnityEngine;

namespace Cottage.Example
{
    /// <summary>
    /// Builds in code what the Unity scene would hold: the Game object with the game's
    /// directors, the Player, the Cottage with its props in their rooms, and the points outside.
    /// Looks are plain primitives or empty objects. Coordinates inside the cottage are the
    /// house's own, as GameJournal.RoomAt names them: x 0–15, z 0–9.6, the threshold at z 0 and
    /// outside below it; the cellar below 0, the upper floor above 2.2, the attic above 4.5.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>Where the ground floor, the upper floor and the attic floor stand, and the cellar's floor.</summary>
        public const float Ground = 0f, Upper = 2.45f, Attic = 4.7f, Cellar = -2.4f;

        static Transform house;

        /// <summary>The whole scene; the engine wakes its scripts once it stands.</summary>
        public static void Build(int index)
        {
            house = new GameObject("Cottage").transform;
            BuildFrame();
            var player = BuildPlayer();
            var outside = BuildOutside();
            var game = BuildGame(player, outside);
            BuildProps(game, player);
        }

        /// <summary>An empty object at a point of the house.</summary>
        public static GameObject Empty(string name, Vector3 at, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent ?? house, false);
            go.transform.localPosition = at;
            return go;
        }

        /// <summary>A box with its collider, by its centre and size in the house, turned by yaw degrees.</summary>
        public static GameObject Box(string name, Vector3 centre, Vector3 size, float yaw = 0f, Transform parent = null)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent ?? house, false);
            go.transform.localPosition = centre;
            go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            go.transform.localScale = size;
            return go;
        }

        /// <summary>
        /// A prop standing on a floor: an object whose forward faces the room, where the player
        /// stands to use it, holding a box collider of the given size on the floor, and the
        /// component.
        /// </summary>
        public static T Prop<T>(string name, Vector3 at, Vector3 size, float yaw = 0f, Transform parent = null) where T : Component
        {
            var go = Empty(name, at, parent);
            go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.center = new Vector3(0f, size.y / 2f, 0f);
            return go.AddComponent<T>();
        }

        /// <summary>A light, plain, as a child.</summary>
        public static Light Lamp(string name, Transform parent, Vector3 at, float intensity, float range)
        {
            var l = Empty(name, at, parent).AddComponent<Light>();
            l.intensity = intensity;
            l.range = range;
            return l;
        }

        /// <summary>A visible part with a renderer and no collider.</summary>
        public static Renderer Look(string name, Transform parent, Vector3 at, Vector3 size)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            go.transform.localScale = size;
            var r = go.GetComponent<Renderer>();
            r.sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
            return r;
        }

        /// <summary>The floors, the outer walls with the doorway, the windows' glass, and the snow around.</summary>
        static void BuildFrame()
        {
            Box("Floor", new Vector3(7.5f, Ground - 0.1f, 4.8f), new Vector3(15f, 0.2f, 9.6f));
            Box("UpperFloor", new Vector3(7.5f, Upper - 0.1f, 4.8f), new Vector3(15f, 0.2f, 9.6f));
            Box("AtticFloor", new Vector3(7.5f, Attic - 0.1f, 4.8f), new Vector3(15f, 0.2f, 9.6f));
            Box("CellarFloor", new Vector3(3f, Cellar - 0.1f, 7.5f), new Vector3(6f, 0.2f, 4f));
            // The outer walls leave the doorway open from x 6 to 7.8, where the door leaf
            // stands, and a metre for each window, where its glass stands.
            Wall(0f, new[] { (6f, 7.8f), (2.5f, 3.5f), (8.4f, 9.4f), (12.7f, 13.7f) });
            Wall(9.6f, new[] { (2.5f, 3.5f), (10f, 11f) });
            Box("WallWest", new Vector3(-0.1f, 1.1f, 4.8f), new Vector3(0.2f, 2.2f, 9.6f));
            Box("WallEast", new Vector3(15.1f, 1.1f, 4.8f), new Vector3(0.2f, 2.2f, 9.6f));
            Window("Window_Workshop", new Vector3(3f, 1.1f, 0f));
            Window("Window_ByDoor", new Vector3(8.9f, 1.1f, 0f));
            Window("Window_Bedroom", new Vector3(13.2f, 1.1f, 0f));
            Window("Window_Pantry", new Vector3(3f, 1.1f, 9.6f));
            Window("Window_Living", new Vector3(10.5f, 1.1f, 9.6f));
            // Snow on four sides of the house, level with the floor.
            var world = new GameObject("Snow").transform;
            Box("SnowFront", new Vector3(7.5f, -0.5f, -50f), new Vector3(200f, 1f, 100f), 0f, world);
            Box("SnowBack", new Vector3(7.5f, -0.5f, 59.6f), new Vector3(200f, 1f, 100f), 0f, world);
            Box("SnowWest", new Vector3(-50f, -0.5f, 4.8f), new Vector3(100f, 1f, 9.6f), 0f, world);
            Box("SnowEast", new Vector3(65f, -0.5f, 4.8f), new Vector3(100f, 1f, 9.6f), 0f, world);
        }

        /// <summary>A wall along x at the given z, 2.2 m high, with openings between the given x's.</summary>
        static void Wall(float z, (float from, float to)[] openings)
        {
            var cuts = openings.OrderBy(o => o.from).ToList();
            float x = 0f;
            foreach (var (from, to) in cuts.Append((15f, 15f)))
            {
                if (from > x) Box("Wall_" + z + "_" + x, new Vector3((x + from) / 2f, 1.1f, z + (z > 0f ? 0.1f : -0.1f)), new Vector3(from - x, 2.2f, 0.2f));
                x = to;
            }
        }

        /// <summary>A window in an outer wall: the named frame and its pane of glass, which rays look through by name.</summary>
        static Transform Window(string name, Vector3 at)
        {
            var frame = Empty(name, at);
            Box("Glass", Vector3.zero, new Vector3(1f, 2.2f, 0.06f), 0f, frame.transform);
            return frame.transform;
        }

        /// <summary>The player: a character controller, the controller, and the head with the camera.</summary>
        static Transform BuildPlayer()
        {
            var player = new GameObject("Player");
            player.transform.position = house.TransformPoint(new Vector3(9.6f, Ground, 5.4f));
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            var body = player.AddComponent<CharacterController>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.height = 1.8f;
            body.radius = 0.3f;
            var head = new GameObject("Head");
            head.transform.SetParent(player.transform, false);
            head.transform.localPosition = new Vector3(0f, FirstPersonController.EyeHeight, 0f);
            head.tag = "MainCamera";
            var cam = head.AddComponent<Camera>();
            head.AddComponent<AudioListener>();
            player.AddComponent<FirstPersonController>().Head = head.transform;
            head.AddComponent<PlayerInteractor>().Cam = cam;
            head.AddComponent<PlayerHands>().Head = head.transform;
            head.AddComponent<BodyEffects>().Head = head.transform;
            return player.transform;
        }

        /// <summary>The yard, the road, the field, the forest and the chapel, where sounds and tracks come from.</summary>
        static Transform BuildOutside()
        {
            var outside = new GameObject("Outside").transform;
            Empty("DoorOutside", new Vector3(6.9f, Ground, -1.2f), outside);
            Empty("YardPoint", new Vector3(6.9f, Ground, -8f), outside);
            Empty("RoadPoint", new Vector3(4f, Ground, -40f), outside);
            Empty("FieldPoint", new Vector3(-18f, Ground, -22f), outside);
            Empty("ForestPoint", new Vector3(32f, Ground, 40f), outside);
            Empty("ChapelPoint", new Vector3(-60f, 8f, -90f), outside);
            Empty("WindowPoint", new Vector3(10f, Ground, -0.9f), outside);
            Empty("KlekanicePoint", new Vector3(12.6f, Ground, -1.1f), outside);
            var spot = Empty("MorningSpot", new Vector3(3.4f, Ground, -5.6f), outside);
            spot.transform.localRotation = Quaternion.Euler(0f, -20f, 0f);
            return outside;
        }

        static Transform Point(Transform outside, string name) => outside.Find(name);

        /// <summary>The Game object: the flow, the menus, the night and its directors.</summary>
        static GameObject BuildGame(Transform player, Transform outside)
        {
            var game = new GameObject("Game");
            var flow = game.AddComponent<GameFlow>();
            game.AddComponent<Menus>();
            var day = game.AddComponent<DayScene>();
            day.House = house;
            day.Player = player;
            var runner = game.AddComponent<NightRunner>();
            runner.Player = player;
            game.AddComponent<Notebook>();
            var audio = game.AddComponent<AudioDirector>();
            audio.Player = player;
            audio.DoorOutside = Point(outside, "DoorOutside");
            audio.YardPoint = Point(outside, "YardPoint");
            audio.RoadPoint = Point(outside, "RoadPoint");
            audio.FieldPoint = Point(outside, "FieldPoint");
            audio.ForestPoint = Point(outside, "ForestPoint");
            audio.ChapelPoint = Point(outside, "ChapelPoint");
            audio.WindowPoint = Point(outside, "WindowPoint");
            audio.KlekanicePoint = Point(outside, "KlekanicePoint");
            audio.HouseCenter = house.TransformPoint(new Vector3(7.5f, Ground, 4.8f));
            game.AddComponent<AmbientDirector>().House = house;
            game.AddComponent<ChoreDirector>();
            game.AddComponent<GustManager>();
            game.AddComponent<HouseEvents>();
            game.AddComponent<NightRules>();
            game.AddComponent<NightGoal>();
            game.AddComponent<JanThoughts>();
            game.AddComponent<JanRemarks>();
            game.AddComponent<NightOutside>().House = house;
            game.AddComponent<GameJournal>();
            game.AddComponent<PlaytestLog>();
            game.AddComponent<PhantomLight>().House = house;
            game.AddComponent<StillLight>().House = house;
            game.AddComponent<KlekaniceApparition>();
            game.AddComponent<WindowStareJumpscare>();
            game.AddComponent<VisitorPresence>();
            game.AddComponent<InteriorDarkness>().House = house;

            flow.Night = runner;
            flow.Player = player;
            flow.MorningSpot = Point(outside, "MorningSpot");
            flow.Audio = audio;
            var moon = Empty("Moon", new Vector3(0f, 30f, 0f), game.transform).AddComponent<Light>();
            moon.type = LightType.Directional;
            flow.Moon = moon;
            return game;
        }

        /// <summary>
        /// Stands the player 1 m in front of the named object, on the floor below, facing it: the
        /// stand-in for walking there. False when there is no such object.
        /// </summary>
        public static bool StandBefore(string name)
        {
            var target = GameObject.Find(name);
            var player = Object.FindFirstObjectByType<FirstPersonController>();
            if (target == null || player == null) return false;
            var t = target.transform;
            Vector3 ahead = t.forward;
            ahead.y = 0f;
            if (ahead.sqrMagnitude < 1e-4f) ahead = Vector3.forward;
            Vector3 spot = t.position + ahead.normalized;
            // The floor under the spot: the highest top below the object's own height.
            float floor = Physics.RaycastAll(spot + Vector3.up * 1.2f, Vector3.down, 6f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)
                .Where(h => !h.transform.IsChildOf(player.transform) && h.point.y <= t.position.y + 0.05f).Select(h => h.point.y).DefaultIfEmpty(t.position.y).Max();
            var body = player.GetComponent<CharacterController>();
            if (body != null) body.enabled = false;
            player.transform.SetPositionAndRotation(new Vector3(spot.x, floor, spot.z), Quaternion.LookRotation(-ahead));
            if (body != null) body.enabled = true;
            // The head looks at the object's middle.
            var head = player.Head;
            var centre = target.GetComponent<Collider>() is Collider c ? c.bounds.center : t.position;
            Vector3 eye = new Vector3(spot.x, floor + FirstPersonController.EyeHeight, spot.z);
            float pitch = -System.MathF.Atan2(centre.y - eye.y, Vector3.Distance(new Vector3(centre.x, 0f, centre.z), new Vector3(eye.x, 0f, eye.z))) * Mathf.Rad2Deg;
            head.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            return true;
        }
    }
}
