// Stand-in for HarmonyX's UnpatchSelf, which no registry here serves: Lib.Harmony does the work.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
