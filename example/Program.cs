using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using N = System.Numerics;

namespace DalmeVel
{
    /// <summary>
    /// Does the loader's and the game's part around the plugin, on the engine stand-in.
    /// </summary>
    public static class Host
    {
        public static void Main()
        {
            GameObject loader = new GameObject("BepInEx_Manager");
            // The loader object is live and active, so AddComponent runs Launch's Awake at once;
            // this must come before WakeScene, since the tests show the plugin patching
            // ZNetScene.Awake.
            loader.AddComponent<Launch>();

            List<GameObject> prefabs = Prefabs();
            WakeScene(prefabs);
            System.Console.WriteLine("The hammer's piece table:");
            foreach (GameObject item in prefabs[0].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces)
            {
                Piece piece = item.GetComponent<Piece>();
                // The workbench has no Piece, so only its name is printed; a piece with no
                // crafting station prints none.
                System.Console.WriteLine("  " + item.name + (piece == null ? "" : ": " + string.Join(", ", Costs(item)) + "; station " + (piece.m_craftingStation?.name ?? "none")));
            }

            GameObject jar = Object.Instantiate(Launch.jar);
            GameObject zone = jar.transform.Find("zone").gameObject;
            Vector3 spot = new Vector3(2, 0, 3);
            System.Console.WriteLine("Placed " + jar.name + " at " + jar.transform.position + "; a character will stand at " + spot);
            Watch(2, "nobody near", jar, spot);
            Collider visitor = Character(spot);
            // SendMessage calls OnTriggerEnter with this collider on every component of the zone
            // that has such a method.
            zone.SendMessage("OnTriggerEnter", visitor);
            Watch(1, "character in the zone", jar, spot);
            zone.SendMessage("OnTriggerExit", visitor);
            Watch(2, "character gone", jar, spot);

            // Destroying the loader calls OnDestroy on its woken components, after which waking a
            // scene adds nothing, as the tests check.
            Object.Destroy(loader);
        }

        /// <summary>
        /// The game's prefabs that the plugin looks up: the hammer, whose piece table holds the
        /// workbench, then the six resource items.
        /// </summary>
        public static List<GameObject> Prefabs()
        {
            GameObject workbench = new GameObject("piece_workbench");
            workbench.AddComponent<CraftingStation>();
            GameObject hammer = new GameObject("Hammer");
            PieceTable table = hammer.AddComponent<PieceTable>();
            table.m_pieces.Add(workbench);
            hammer.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;

            List<GameObject> prefabs = new List<GameObject> { hammer };
            foreach (string name in new[] { "BlackSoup", "Copper", "GreydwarfEye", "Crystal", "TrophyDraugr", "TrophySurtling" })
            {
                GameObject item = new GameObject(name);
                item.AddComponent<ItemDrop>();
                prefabs.Add(item);
            }
            return prefabs;
        }

        /// <summary>
        /// Fills a scene before its Awake, as the game does, then wakes it.
        /// </summary>
        public static ZNetScene WakeScene(List<GameObject> prefabs)
        {
            GameObject host = new GameObject("_NetScene");
            // Kept inactive until m_prefabs is set, because AddComponent on an active object would
            // run Awake at once, on an empty list.
            host.SetActive(false);
            ZNetScene scene = host.AddComponent<ZNetScene>();
            scene.m_prefabs = prefabs;
            host.SetActive(true);
            return scene;
        }

        public static string[] Costs(GameObject piece)
        {
            // Each requirement becomes name and amount, with (kept) added when m_recover is false;
            // Copper with amount 3 and m_recover true gives "Copper 3".
            return piece.GetComponent<Piece>().m_resources.Select(x => x.m_resItem.name + " " + x.m_amount + (x.m_recover ? "" : " (kept)")).ToArray();
        }

        public static Collider Character(Vector3 position)
        {
            GameObject character = new GameObject("character");
            character.transform.position = position;
            character.AddComponent<Character>();
            return character.AddComponent<Collider>();
        }

        public static Transform[] Eyes(GameObject jar)
        {
            return jar.GetComponentsInChildren<Transform>().Where(x => x.name == "eye").ToArray();
        }

        /// <summary>
        /// Runs frames at 60 per second.
        /// </summary>
        public static void Run(float seconds)
        {
            // The frame count is seconds times 60, rounded: 0.2 s gives 12 frames and 0.9 s gives
            // 54.
            for (int i = 0; i < System.Math.Round(seconds * 60); i++)
            {
                Time.RunFrame(1 / 60f);
            }
        }

        /// <summary>
        /// The angle between two directions, in degrees.
        /// </summary>
        public static double Angle(Vector3 a, Vector3 b)
        {
            double cos = N.Vector3.Dot(N.Vector3.Normalize(a), N.Vector3.Normalize(b));
            // Clamped because the dot product of two float unit vectors can land just past 1 or
            // -1, where Acos returns NaN; equal directions give 0 and opposite ones 180.
            return System.Math.Acos(System.Math.Min(1, System.Math.Max(-1, cos))) * 180 / System.Math.PI;
        }

        static void Watch(int seconds, string label, GameObject jar, Vector3 spot)
        {
            for (int i = 0; i < seconds; i++)
            {
                Run(1);
                // Time.time is static and never reset, so t counts from the first frame of the
                // process, not from this call.
                System.Console.WriteLine($"t={Time.time:F1}s, {label}:");
                foreach (Transform eye in Eyes(jar))
                {
                    // The target is the character's spot raised by 1 in y, its head, seen from the
                    // eye's world position.
                    System.Console.WriteLine($"  eye forward {eye.forward}, {Angle(eye.forward, spot + new Vector3(0, 1, 0) - eye.position):F1} degrees off the character's head");
                }
            }
        }
    }
}
