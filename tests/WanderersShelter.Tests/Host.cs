// The game's part for the tests: one world and one plug-in start for the whole run (Harmony
// patches and the RPC can be registered once), reset between tests.
using UnityEngine;
using WanderersShelter.Systems;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WanderersShelter.Tests
{
    internal static class Host
    {
        public static readonly List<string> Log = new List<string>();
        public static Player Me;

        static Host()
        {
            Debug.Logged += Log.Add;
            Game.StartWorld(server: true);
            Me = Game.SpawnPlayer(1001L, Vector3.zero, local: true);
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            Jotunn.Managers.PrefabManager.RaiseVanillaPrefabsAvailable();
            Engine.RunFrame();
        }

        /// <summary>A fresh start for each test: no camp, empty inventory, server mode, English.</summary>
        public static void Reset()
        {
            Player.m_localPlayer = Me;
            ZNet.instance.m_isServer = true;
            ZRoutedRpc.instance = new ZRoutedRpc(1L, 1L);
            if (TentMenu.IsOpen) TentMenu.Close();
            Me.transform.position = Vector3.zero;
            Localization.instance.SetLanguage("English");
            foreach (Player p in Player.GetAllPlayers()) if (p != Me) Object.Destroy(p.gameObject);
            Run("ws_tent clear");
            TentRegistry.Rebuild();
            TentRegistry.Clear(Me.GetPlayerID());
            Me.GetInventory().GetAllItems().Clear();
            Log.Clear();
        }

        /// <summary>Types a line into the game's console and runs a frame; returns the HUD messages.</summary>
        public static List<string> Run(string line)
        {
            global::Console.instance.TryRunCommand(line);
            return Frame();
        }

        public static List<string> Frame()
        {
            Engine.RunFrame();
            return MessageHud.instance.TakeMessages();
        }

        public static void Add(string item, int n) => Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), n);

        public static int Count(string item) => ModuleSystem.CountAny(Me.GetInventory(), item);

        public static TentRecord Camp()
        {
            TentRegistry.Rebuild();
            return TentRegistry.TryGet(Me.GetPlayerID(), out TentRecord rec) ? rec : null;
        }

        public static bool Logged(string part) => Log.Any(l => l.Contains(part));
    }
}
