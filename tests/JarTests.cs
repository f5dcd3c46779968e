using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace DalmeVel
{
    /// <summary>
    /// Each test loads the plugin on a live object, as the loader does, and destroys it after.
    /// </summary>
    public class JarTests : System.IDisposable
    {
        /// <summary>
        /// The direction a placed jar's eyes face before any target or random point, +z.
        /// </summary>
        static readonly Vector3 s_prefabForward = new Vector3(0, 0, 1);
        readonly GameObject m_loader = new GameObject("BepInEx_Manager");

        public JarTests()
        {
            m_loader.AddComponent<Launch>();
        }

        public void Dispose()
        {
            Object.Destroy(m_loader);
        }

        static void AssertFacing(Vector3 direction, Transform eye)
        {
            Assert.True(Host.Angle(eye.forward, direction) < 0.5, eye.forward + " does not face " + direction);
        }

        [Fact]
        public void LoadingEquipsTheJarsAndPatchesTheGame()
        {
            foreach (GameObject jar in new[] { Launch.jar, Launch.jar2, Launch.jar3 })
            {
                EyeController eyes = jar.GetComponent<EyeController>();
                Assert.Same(jar.transform.Find("beta").gameObject, eyes.stack);
                Assert.Same(jar.transform.Find("zone").gameObject, eyes.zone);
                Assert.NotNull(eyes.zone.GetComponent<EyeColliderControler>());
            }
            // Owners lists Harmony ids, so this checks that the patch was made under the plugin's
            // GUID.
            Assert.Contains(Launch.PluginGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(ZNetScene), "Awake")).Owners);
        }

        [Fact]
        public void WakingTheSceneListsTheJarsWithTheirCosts()
        {
            List<GameObject> prefabs = Host.Prefabs();
            PieceTable table = prefabs[0].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            GameObject[] jars = { Launch.jar, Launch.jar2, Launch.jar3 };

            // The first seven prefabs are the hammer and the six items from Host.Prefabs, and the
            // three jars follow them; in the table the jars follow the workbench.
            Assert.Equal(jars, Host.WakeScene(prefabs).m_prefabs.Skip(7));
            Assert.Equal(jars, table.m_pieces.Skip(1));
            Assert.Same(table.m_pieces[0].GetComponent<CraftingStation>(), Launch.jar.GetComponent<Piece>().m_craftingStation);
            Assert.Equal(new[] { "BlackSoup 1", "Copper 3", "GreydwarfEye 10", "Crystal 1" }, Host.Costs(Launch.jar));
            Assert.Equal(new[] { "BlackSoup 1", "Copper 3", "Crystal 1", "TrophyDraugr 1" }, Host.Costs(Launch.jar2));
            Assert.Equal(new[] { "BlackSoup 1", "Copper 3", "Crystal 1", "TrophySurtling 1" }, Host.Costs(Launch.jar3));

            // A second wake must not add the jars to the table again.
            Host.WakeScene(prefabs);
            Assert.Equal(jars, table.m_pieces.Skip(1));
        }

        [Fact]
        public void PlacedJarEyesStareAtTheCharacterInItsZone()
        {
            GameObject jar = Object.Instantiate(Launch.jar);
            GameObject zone = jar.transform.Find("zone").gameObject;
            Transform[] eyes = Host.Eyes(jar);
            Collider target = Host.Character(new Vector3(3, 0, 4));

            // A collider with no Character component is ignored, and the eyes still face +z.
            zone.SendMessage("OnTriggerEnter", new GameObject("rock").AddComponent<Collider>());
            Host.Run(0.2f);
            Assert.All(eyes, x => AssertFacing(s_prefabForward, x));

            zone.SendMessage("OnTriggerEnter", target);
            // A different character leaving does not clear the one that entered.
            zone.SendMessage("OnTriggerExit", Host.Character(new Vector3(-3, 0, 4)));
            Host.Run(0.2f);
            Assert.All(eyes, x => AssertFacing(new Vector3(3, 1, 4) - x.position, x));

            // The random points come 1 s after placing; until then the eyes keep the stare.
            zone.SendMessage("OnTriggerExit", target);
            Host.Run(0.4f);
            Assert.All(eyes, x => AssertFacing(new Vector3(3, 1, 4) - x.position, x));
            Host.Run(1f);
            Assert.All(eyes, x => Assert.True(Host.Angle(x.forward, new Vector3(3, 1, 4) - x.position) > 1));
        }

        [Fact]
        public void IdleEyesDriftTowardRandomPointsThatChangeEvery5Seconds()
        {
            GameObject jar = Object.Instantiate(Launch.jar);
            Transform[] eyes = Host.Eyes(jar);
            // generatedPoints is private, so it is read by reflection; the later checks rely on
            // the controller filling this same list object.
            List<Vector3> points = (List<Vector3>)typeof(EyeController).GetField("generatedPoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(jar.GetComponent<EyeController>());

            // After 54 frames there are no points yet, and the eyes are still at rest.
            Host.Run(0.9f);
            Assert.Empty(points);
            Assert.All(eyes, x => AssertFacing(s_prefabForward, x));

            // By 5.7 s after placing there is one point per eye, matched by index with the order
            // of Host.Eyes.
            Host.Run(4.8f);
            for (int i = 0; i < eyes.Length; i++)
            {
                AssertFacing(points[i] - eyes[i].position, eyes[i]);
            }

            Vector3[] first = points.ToArray();
            Host.Run(0.5f);
            Assert.NotEqual(first, points);
        }

        [Fact]
        public void EyesFindACharacterStandingInTheJarsBox()
        {
            GameObject jar = Object.Instantiate(Launch.jar);
            // Characters from other tests stay in the static scene near the origin; this one
            // stands 0.2 and 0.3 off the moved jar and is never sent to the zone, so only the box
            // check can find it.
            jar.transform.position = new Vector3(50, 0, 0);
            Host.Character(new Vector3(50.2f, 0, 0.3f));

            Host.Run(0.1f);
            Assert.All(Host.Eyes(jar), x => AssertFacing(new Vector3(50.2f, 1, 0.3f) - x.position, x));
        }

        [Fact]
        public void DestroyingThePluginRemovesItsPatches()
        {
            // Destroyed here and again in Dispose; the second call finds nothing in the scene and
            // calls no OnDestroy.
            Object.Destroy(m_loader);
            List<GameObject> prefabs = Host.Prefabs();

            // Seven is the hammer and the six items alone, and the table holds only the workbench.
            Assert.Equal(7, Host.WakeScene(prefabs).m_prefabs.Count);
            Assert.Single(prefabs[0].GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces);
        }
    }
}
