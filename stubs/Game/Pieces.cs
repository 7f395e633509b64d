// Stand-in for the game's building pieces and stations (Piece, WearNTear, IPlaced,
// CraftingStation, StationExtension, Container, Bed, Fireplace, EffectArea, PrivateArea) and the
// terrain and nature parts the plug-in touches (TerrainModifier, ClutterSystem, TreeBase,
// MineRock). Plain stand-ins: they keep the values set on them; a station counts the extensions
// near it, a chest holds an inventory, a bed sets the spawn point, a fire keeps its fuel in its
// ZDO. No terrain or grass exists, so levelling and grass resets do nothing.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public interface IPlaced
{
    void OnPlaced();
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "";
    public bool m_canBeRemoved = true;
    public Requirement[] m_resources = new Requirement[0];
    private long _creator;

    public void SetCreator(long uid, string platformUserId) => _creator = uid;
    public long GetCreator() => _creator;
}

public class WearNTear : MonoBehaviour
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient }

    public bool m_noSupportWear = true;
    public bool m_noRoofWear = true;
    public bool m_supports = true;
    public float m_health = 100f;
    public MaterialType m_materialType;
    public bool m_placed;

    public void OnPlaced() => m_placed = true;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";

    /// <summary>1, plus one for each extension of this station within its reach.</summary>
    public int GetLevel(bool checkExtensions = true)
    {
        int level = 1;
        if (!checkExtensions) return level;
        foreach (StationExtension e in Object.FindObjectsOfType<StationExtension>())
            if (e.m_craftingStation != null && e.m_craftingStation.m_name == m_name
                && Vector3.Distance(e.transform.position, transform.position) <= e.m_maxStationDistance)
                level++;
        return level;
    }
}

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
}

public class Container : MonoBehaviour, Interactable, Hoverable
{
    public string m_name = "$piece_chest";
    public int m_width = 5, m_height = 2;
    private Inventory _inventory;

    public Inventory GetInventory() => _inventory ?? (_inventory = new Inventory(m_name, m_width, m_height));

    /// <summary>Opens the chest for the user: the inventory screen shows it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        if (InventoryGui.instance != null) InventoryGui.instance.m_currentContainer = this;
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => m_name;
    public string GetHoverName() => m_name;
}

public class Bed : MonoBehaviour, Interactable, Hoverable
{
    public Vector3 GetSpawnPoint() => transform.position + Vector3.up * 0.5f;

    /// <summary>The local player claims the bed as spawn point and lies down.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool repeat, bool alt)
    {
        if (repeat || !(human is Player p)) return false;
        if (p == Player.m_localPlayer && Game.instance != null) Game.instance.GetPlayerProfile().SetCustomSpawnPoint(GetSpawnPoint());
        p.m_sleeping = true;
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => "$piece_bed";
    public string GetHoverName() => "$piece_bed";
}

public class Fireplace : MonoBehaviour
{
    public float m_maxFuel = 10f;
    public bool m_infiniteFuel;
    public bool m_wet;
    public float m_igniteChance = 0.5f;
    public GameObject m_enabledObjectHigh;
    public GameObject m_enabledObjectLow;

    private ZDO Zdo => GetComponent<ZNetView>()?.GetZDO();

    public void AddFuel(float fuel)
    {
        ZDO z = Zdo;
        if (z != null) z.Set(ZDOVars.s_fuel, Mathf.Min(m_maxFuel, z.GetFloat(ZDOVars.s_fuel, 0f) + fuel));
    }

    public bool IsBurning() => !m_wet && (m_infiniteFuel || (Zdo != null && Zdo.GetFloat(ZDOVars.s_fuel, 0f) > 0f));
}

public class EffectArea : MonoBehaviour
{
    [Flags] public enum Type { None = 0, Heat = 1, Fire = 2, PlayerBase = 4, Burning = 8, Teleport = 16, NoMonsters = 32, WarmCozyArea = 64 }
    public Type m_type;
}

/// <summary>The ward of a guard stone; the totem strips it.</summary>
public class PrivateArea : MonoBehaviour, Interactable, Hoverable
{
    public bool Interact(Humanoid user, bool hold, bool alt) => false;
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => "$piece_guardstone";
    public string GetHoverName() => "$piece_guardstone";
}

public class TerrainModifier : MonoBehaviour
{
    public enum PaintType { Dirt, Cultivate, Paved, Reset }

    private static bool s_triggerOnPlaced;
    public bool m_level, m_smooth, m_square, m_playerModifiction, m_paintCleared;
    public float m_levelRadius, m_levelOffset, m_smoothRadius, m_smoothPower, m_paintRadius;
    public PaintType m_paintType;

    public static void SetTriggerOnPlaced(bool trigger) => s_triggerOnPlaced = trigger;
    public void PokeHeightmaps(bool forcedDelete = false) { }
}

public class ClutterSystem : MonoBehaviour
{
    public static ClutterSystem instance { get; private set; }
    private void Awake() { instance = this; }
    public void ResetGrass(Vector3 center, float radius) { }
}

public class TreeBase : MonoBehaviour { }
public class MineRock : MonoBehaviour { }
