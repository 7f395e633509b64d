// Stand-in for the game's characters (Character, Humanoid, Player, PlayerProfile) and the
// Hoverable/Interactable interfaces: a player has an id, an inventory, a network view whose ZDO
// its peer owns, and shows messages on the HUD when it is the local player. Consuming an item
// applies its status effect. Nothing moves on its own.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class Character : MonoBehaviour
{
    public virtual void Message(MessageHud.MessageType type, string msg) { }
}

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory("Inventory", 8, 4);
    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    public long m_playerID;
    public bool m_sleeping;
    /// <summary>How far away a crafting station can be used.</summary>
    public float m_stationRange = 20f;

    private void Awake() { s_players.Add(this); }
    private void OnDestroy() { s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }

    public static List<Player> GetAllPlayers() => new List<Player>(s_players);
    public long GetPlayerID() => m_playerID;
    public bool IsSleeping() => m_sleeping;

    public override void Message(MessageHud.MessageType type, string msg)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    /// <summary>Uses up one of the item and applies its consume effect.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item)
    {
        if (item == null || !inventory.GetAllItems().Contains(item)) return false;
        StatusEffect se = item.m_shared.m_consumeStatusEffect;
        inventory.RemoveItem(item, 1);
        if (se != null) Object.Instantiate(se).Setup(this);
        return true;
    }

    /// <summary>The nearest crafting station in range, or null.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CraftingStation GetCurrentCraftingStation()
    {
        CraftingStation best = null;
        float bestD = m_stationRange;
        foreach (CraftingStation s in Object.FindObjectsOfType<CraftingStation>())
        {
            float d = Vector3.Distance(s.transform.position, transform.position);
            if (d <= bestD) { best = s; bestD = d; }
        }
        return best;
    }
}

public class PlayerProfile
{
    private Vector3? _spawn;
    public bool HaveCustomSpawnPoint() => _spawn.HasValue;
    public Vector3 GetCustomSpawnPoint() => _spawn ?? Vector3.zero;
    public void SetCustomSpawnPoint(Vector3 point) => _spawn = point;
    public void ClearCustomSpawnPoint() => _spawn = null;
}
