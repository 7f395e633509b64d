// Stand-in for the game itself (Game): what the game does for the plug-in when a world starts.
// StartWorld makes the network, the scene, the object database, the HUD, the console, the chat
// and the inventory screen, and fills the scene and the database with blank vanilla prefabs
// (pieces, stations, chests, beds, rugs, the fire pit, the guard stone and the resource items)
// carrying the components the plug-in reads. SpawnPlayer puts a player in the world. Not the game:
// no meshes, terrain, creatures or saving.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static Game instance { get; private set; }
    private readonly PlayerProfile _profile = new PlayerProfile();

    private void Awake() { instance = this; }
    public PlayerProfile GetPlayerProfile() => _profile;

    private static readonly string[] Items =
    {
        "Wood", "FineWood", "RoundWood", "Stone", "Flint", "Coal", "Resin", "LeatherScraps", "DeerHide",
        "BronzeNails", "IronNails", "Bronze", "Iron", "Tin", "BlackMarble", "YggdrasilWood", "BlackCore",
    };

    private static readonly string[] PlainPieces =
    {
        "wood_pole2", "wood_pole_log_4", "wood_roof_45", "wood_roof_top_45", "piece_chair02", "piece_table",
        "rug_deer", "rug_wolf", "rug_Bjorn", "rug_fur", "rug_hare", "rug_straw", "rug_moose", "rug_seal",
        "rug_asksvin", "rug_bogwitch_fur", "rug_bogwitch_deer", "rug_bogwitch_wolf", "piece_cookingstation",
    };

    private static readonly Dictionary<string, string[]> Stations = new Dictionary<string, string[]>
    {
        { "piece_workbench", new[] { "piece_workbench_ext1", "piece_workbench_ext2", "piece_workbench_ext3", "piece_workbench_ext4" } },
        { "forge", new[] { "forge_ext1", "forge_ext2", "forge_ext3", "forge_ext4", "forge_ext5", "forge_ext6" } },
        { "blackforge", new[] { "blackforge_ext1", "blackforge_ext2_vise", "blackforge_ext3_metalcutter", "blackforge_ext4_gemcutter", "blackforge_ext5_apron" } },
        { "piece_cauldron", new[] { "cauldron_ext1_spice", "cauldron_ext3_butchertable", "cauldron_ext4_pots", "cauldron_ext5_mortarandpestle", "cauldron_ext6_rollingpins", "cauldron_ext7_smoker" } },
    };

    private static readonly Dictionary<string, Vector2i> Chests = new Dictionary<string, Vector2i>
    {
        { "piece_chest_wood", new Vector2i(5, 2) }, { "piece_chest_barrel", new Vector2i(6, 2) },
        { "piece_chest", new Vector2i(6, 4) }, { "piece_chest_blackmetal", new Vector2i(8, 4) },
        { "piece_chest_grausten", new Vector2i(7, 3) }, { "piece_chest_warderobe", new Vector2i(8, 3) },
    };

    /// <summary>Host side: starts a world on this machine, as its server or as a client of it.</summary>
    public static void StartWorld(bool server, long peerId = 1L, long serverPeerId = 1L)
    {
        ZRoutedRpc.instance = new ZRoutedRpc(server ? serverPeerId : peerId, serverPeerId);
        var main = new GameObject("_GameMain");
        main.AddComponent<ZNet>().m_isServer = server;
        ZNetScene scene = main.AddComponent<ZNetScene>();
        ObjectDB db = main.AddComponent<ObjectDB>();
        main.AddComponent<Game>();
        main.AddComponent<MessageHud>();
        main.AddComponent<Console>();
        main.AddComponent<Chat>();
        main.AddComponent<ClutterSystem>();

        var gui = new GameObject("InventoryGui");
        var crafting = new GameObject("Crafting");
        crafting.transform.SetParent(gui.transform, false);
        crafting.AddComponent<Image>();
        crafting.AddComponent<Text>();
        crafting.AddComponent<Button>();
        gui.AddComponent<InventoryGui>();

        var holder = new GameObject("_VanillaPrefabs");
        holder.SetActive(false);
        GameObject Make(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            return go;
        }
        GameObject MakePiece(string name)
        {
            GameObject go = Make(name);
            go.AddComponent<ZNetView>().m_persistent = true;
            go.AddComponent<Piece>().m_name = "$piece_" + name.ToLowerInvariant();
            go.AddComponent<WearNTear>();
            go.AddComponent<BoxCollider>();
            scene.m_prefabs.Add(go);
            return go;
        }

        foreach (string name in Items)
        {
            GameObject go = Make(name);
            go.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.SharedData { m_name = "$item_" + name.ToLowerInvariant(), m_maxStackSize = 50 };
            db.m_items.Add(go);
        }
        GameObject mead = Make("MeadTasty");
        mead.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.SharedData { m_name = "$item_mead_tasty", m_maxStackSize = 10 };
        db.m_items.Add(mead);

        foreach (string name in PlainPieces) MakePiece(name);
        MakePiece("wood_floor").AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "woodwall", shader = Shader.Find("Custom/Piece") };
        foreach (var s in Stations)
        {
            CraftingStation station = MakePiece(s.Key).AddComponent<CraftingStation>();
            station.m_name = "$piece_" + s.Key;
            foreach (string ext in s.Value) MakePiece(ext).AddComponent<StationExtension>().m_craftingStation = station;
        }
        foreach (var c in Chests)
        {
            Container chest = MakePiece(c.Key).AddComponent<Container>();
            chest.m_width = c.Value.x; chest.m_height = c.Value.y;
        }
        foreach (string name in new[] { "bed", "piece_bed02", "ashwood_bed" }) MakePiece(name).AddComponent<Bed>();
        MakePiece("dverger_guardstone").AddComponent<PrivateArea>();

        GameObject pit = MakePiece("fire_pit");
        Fireplace fire = pit.AddComponent<Fireplace>();
        foreach (string child in new[] { "_enabled_high", "_enabled_low", "SmokeSpawner", "FireWarmth" })
            new GameObject(child).transform.SetParent(pit.transform, false);
        fire.m_enabledObjectHigh = pit.transform.Find("_enabled_high").gameObject;
        fire.m_enabledObjectLow = pit.transform.Find("_enabled_low").gameObject;
        GameObject warmth = pit.transform.Find("FireWarmth").gameObject;
        warmth.AddComponent<SphereCollider>().radius = 3f;
        warmth.AddComponent<EffectArea>().m_type = EffectArea.Type.Heat | EffectArea.Type.Fire;
    }

    /// <summary>Host side: a player with that id at that spot, owned by this peer; the local one
    /// is the one this machine plays.</summary>
    public static Player SpawnPlayer(long playerId, Vector3 position, bool local)
    {
        var go = new GameObject("Player");
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        Player player = go.AddComponent<Player>();
        player.m_playerID = playerId;
        if (local) Player.m_localPlayer = player;
        return player;
    }
}
