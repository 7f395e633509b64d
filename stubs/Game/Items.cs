// Stand-in for the game's items (ItemDrop and its item data, Inventory, ObjectDB, Recipe,
// StatusEffect, Vector2i): plain stand-ins that hold real state. An inventory is a grid that
// stacks items up to their stack size and refuses what does not fit.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => "(" + x + ", " + y + ")";
}

public class ItemDrop : MonoBehaviour
{
    [Serializable]
    public class SharedData
    {
        public string m_name = "";
        public string m_description = "";
        public int m_maxStackSize = 1;
        public StatusEffect m_consumeStatusEffect;
        public Sprite[] m_icons = new Sprite[0];
    }

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }
    }

    public ItemData m_itemData = new ItemData();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();
    public string m_name;
    public int m_width, m_height;

    public Inventory(string name, int width, int height) { m_name = name; m_width = width; m_height = height; }

    public List<ItemDrop.ItemData> GetAllItems() => _items;
    public int NrOfItems() => _items.Count;
    public bool HaveEmptySlot() => FindFree(out _);

    private bool Free(int x, int y) => !_items.Any(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    private bool FindFree(out Vector2i pos)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (Free(x, y)) { pos = new Vector2i(x, y); return true; }
        pos = new Vector2i(-1, -1);
        return false;
    }

    /// <summary>Stacks onto items of the same prefab first, then takes free cells; all or nothing.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        int left = item.m_stack;
        var stacks = _items.Where(i => Same(i, item) && i.m_stack < i.m_shared.m_maxStackSize).ToList();
        int room = stacks.Sum(i => i.m_shared.m_maxStackSize - i.m_stack);
        int freeCells = m_width * m_height - _items.Count;
        if (left > room + freeCells * Math.Max(1, item.m_shared.m_maxStackSize)) return false;
        foreach (var s in stacks)
        {
            int n = Math.Min(left, s.m_shared.m_maxStackSize - s.m_stack);
            s.m_stack += n; left -= n;
        }
        bool first = true;
        while (left > 0 && FindFree(out Vector2i pos))
        {
            var part = first && left <= Math.Max(1, item.m_shared.m_maxStackSize) ? item : item.Clone();
            part.m_stack = Math.Min(left, Math.Max(1, item.m_shared.m_maxStackSize));
            part.m_gridPos = pos;
            _items.Add(part);
            left -= part.m_stack;
            first = false;
        }
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (item == null || pos.x >= m_width || pos.y >= m_height || !Free(pos.x, pos.y)) return false;
        item.m_gridPos = pos;
        _items.Add(item);
        return true;
    }

    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return false;
        var data = drop.m_itemData.Clone();
        data.m_dropPrefab = prefab;
        data.m_stack = amount;
        return AddItem(data);
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || !FindFree(out _)) return null;
        var data = drop.m_itemData.Clone();
        data.m_dropPrefab = prefab; data.m_stack = stack; data.m_quality = quality; data.m_variant = variant;
        return AddItem(data) ? data : null;
    }

    public void RemoveItem(ItemDrop.ItemData item, int amount)
    {
        item.m_stack -= amount;
        if (item.m_stack <= 0) _items.Remove(item);
    }

    public void RemoveItem(ItemDrop.ItemData item) => _items.Remove(item);

    private static bool Same(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_customData.Count == 0 && b.m_customData.Count == 0;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    /// <summary>
    /// This stub names the station with a string, while the game's Recipe refers to it through a
    /// CraftingStation field, m_craftingStation.
    /// </summary>
    public string m_craftingStationName;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public float m_ttl;
    public Sprite m_icon;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_startMessage = "";
    protected Character m_character;

    public virtual void Setup(Character character)
    {
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage)) character.Message(m_startMessageType, m_startMessage);
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i != null && i.name == name);
    public Recipe GetRecipe(ItemDrop.ItemData item) => m_recipes.Find(r => r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);

    internal void Register(GameObject item, Recipe recipe)
    {
        if (!m_items.Contains(item)) m_items.Add(item);
        if (recipe != null) m_recipes.Add(recipe);
    }
}
