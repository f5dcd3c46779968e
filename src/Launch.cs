/*
 * Adds three jar build pieces to the game through a BepInEx plugin. Awake loads an asset bundle
 * embedded in the assembly and takes the three jar prefabs from it. It gives each prefab an
 * EyeController and its zone child an EyeColliderControler, then applies the Harmony patches. The
 * patch runs before ZNetScene.Awake, sets each jar's build requirements and adds the jars to the
 * scene's prefab list and the hammer's piece table. The bundle has to be loaded before ZNetScene
 * wakes, since the patch reads the static jar fields.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

namespace DalmeVel
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Launch : BaseUnityPlugin
    {
        public const string PluginGUID = "brivovel.beldevio.DalmeVel";
        public const string PluginName = "DalmeVel";
        public const string PluginVersion = "1.0.2";

        /// <summary>
        /// Keyed by the plugin GUID, so UnpatchSelf removes only the patches made through this
        /// instance.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGUID);

        private static AssetBundle assetBundle;

        /// <summary>
        /// Set by LoadPrefabs and read by the ZNetScene patch; they are null until the bundle has
        /// loaded.
        /// </summary>
        public static GameObject jar;
        public static GameObject jar2;
        public static GameObject jar3;

        private void Awake()
        {
            init();
        }

        private void init()
        {
            // Loading comes first, since the patch expects the jar fields to be set.
            LoadAllAssetBundles();

            harmony.PatchAll();
        }

        private void OnDestroy()
        {
            harmony.UnpatchSelf();
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// As a Harmony prefix this runs before the original ZNetScene.Awake on each call.
            /// </summary>
            public static void Prefix(ZNetScene __instance)
            {
                if (__instance == null)
                {

                }
                else
                {
                    // The hammer's piece table is reached through the Hammer prefab's shared item
                    // data, so a Hammer prefab must exist in m_prefabs.
                    GameObject hammerPrefab = __instance.m_prefabs.Find(x => x.name == "Hammer");
                    ItemDrop hammer = hammerPrefab.GetComponent<ItemDrop>();
                    PieceTable hammerPieceTable = hammer.m_itemData.m_shared.m_buildPieces;

                    Piece jarPiece1 = jar.GetComponent<Piece>();
                    Piece jarPiece2 = jar2.GetComponent<Piece>();
                    Piece jarPiece3 = jar3.GetComponent<Piece>();



                    // Only the first jar is given a crafting station, taken from the workbench
                    // piece in the hammer table.
                    jarPiece1.m_craftingStation = hammerPieceTable.m_pieces.Find(x => x.name == "piece_workbench").GetComponent<CraftingStation>();

                    List<Piece.Requirement> list = new List<Piece.Requirement>();
                    List<Piece.Requirement> list2 = new List<Piece.Requirement>();
                    List<Piece.Requirement> list3 = new List<Piece.Requirement>();

                    Piece.Requirement req = new Piece.Requirement();
                    req.m_amount = 1;
                    req.m_recover = true;
                    req.m_resItem = __instance.m_prefabs.Find(x => x.name == "BlackSoup").GetComponent<ItemDrop>();

                    Piece.Requirement req2 = new Piece.Requirement();//Copper
                    req2.m_amount = 3;
                    req2.m_recover = true;
                    req2.m_resItem = __instance.m_prefabs.Find(x => x.name == "Copper").GetComponent<ItemDrop>();

                    Piece.Requirement req3 = new Piece.Requirement();//GreydwarfEye
                    req3.m_amount = 10;
                    req3.m_recover = true;
                    req3.m_resItem = __instance.m_prefabs.Find(x => x.name == "GreydwarfEye").GetComponent<ItemDrop>();

                    Piece.Requirement req4 = new Piece.Requirement();//Crystal
                    req4.m_amount = 1;
                    req4.m_recover = true;
                    req4.m_resItem = __instance.m_prefabs.Find(x => x.name == "Crystal").GetComponent<ItemDrop>();

                    Piece.Requirement req5 = new Piece.Requirement();//TrophyDraugr
                    req5.m_amount = 1;
                    req5.m_recover = true;
                    req5.m_resItem = __instance.m_prefabs.Find(x => x.name == "TrophyDraugr").GetComponent<ItemDrop>();

                    Piece.Requirement req6 = new Piece.Requirement();//TrophySurtling
                    req6.m_amount = 1;
                    req6.m_recover = true;
                    req6.m_resItem = __instance.m_prefabs.Find(x => x.name == "TrophySurtling").GetComponent<ItemDrop>();

                    // Every jar needs 1 BlackSoup, 3 Copper and 1 Crystal; the first adds 10
                    // GreydwarfEye, the second 1 TrophyDraugr, the third 1 TrophySurtling.
                    list.Add(req);
                    list.Add(req2);
                    list.Add(req3);
                    list.Add(req4);
                    list2.Add(req);
                    list2.Add(req2);
                    list2.Add(req4);
                    list2.Add(req5);
                    list3.Add(req);
                    list3.Add(req2);
                    list3.Add(req4);
                    list3.Add(req6);

                    jarPiece1.m_resources = list.ToArray();
                    jarPiece2.m_resources = list2.ToArray();
                    jarPiece3.m_resources = list3.ToArray();

                    // The jar always goes into m_prefabs, but joins the hammer table only when no
                    // piece there has its name, so repeated Awake calls add no second build entry.
                    __instance.m_prefabs.Add(jar);
                    if (hammerPieceTable.m_pieces.Find(x => x.name == jar.name) == null)
                    {
                        hammerPieceTable.m_pieces.Add(jar);
                    }

                    __instance.m_prefabs.Add(jar2);
                    if (hammerPieceTable.m_pieces.Find(x => x.name == jar2.name) == null)
                    {
                        hammerPieceTable.m_pieces.Add(jar2);
                    }


                    __instance.m_prefabs.Add(jar3);
                    if (hammerPieceTable.m_pieces.Find(x => x.name == jar3.name) == null)
                    {
                        hammerPieceTable.m_pieces.Add(jar3);
                    }
                }
            }
        }

        public static void LoadAllAssetBundles()
        {
            // The name is matched as the ending of an embedded resource name.
            assetBundle = GetAssetBundleFromResources("thejar");
            LoadPrefabs(assetBundle);
        }


        private static void LoadPrefabs(AssetBundle assetBundle)
        {
            jar = assetBundle.LoadAsset<GameObject>("Assets/Custom/Jar/piece_creepyjar_bal.prefab");
            jar2 = assetBundle.LoadAsset<GameObject>("Assets/Custom/Jar/piece_creepyjar_draugr_bal.prefab");
            jar3 = assetBundle.LoadAsset<GameObject>("Assets/Custom/Jar/piece_creepyjar_surtling_bal.prefab");
            
            setupJar(jar);
            setupJar(jar2);
            setupJar(jar3);
        }

        private static void setupJar(GameObject jar)
        {
            EyeController controller = jar.AddComponent<EyeController>();
            // Each prefab needs children named beta and zone; beta becomes the stack searched for
            // transforms named eye.
            controller.stack = jar.transform.Find("beta").gameObject;

            GameObject zone = jar.transform.Find("zone").gameObject;
            // EyeColliderControler's Awake finds the EyeController on zone's parent, the jar root
            // that received it just above.
            zone.AddComponent(typeof(EyeColliderControler));
            controller.zone = zone;
        }

        public static AssetBundle GetAssetBundleFromResources(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with the filename.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            // The stream stays open, since the bundle reads its assets from it.
            var stream = execAssembly.GetManifestResourceStream(resourceName);
            return AssetBundle.LoadFromStream(stream);
        }
    }
}
