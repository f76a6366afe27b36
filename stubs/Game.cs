// Stand-in for the game's own classes (global namespace): items, the grid inventory, characters,
// tombstones, the inventory screen, the HUD, the windows that take focus, and save packages.
// Only what the mod calls, doing the plain work its calls need; no combat, world or rendering.
// Methods the mod patches with Harmony are marked NoInlining, so their patches always run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => (x, y).GetHashCode();
    public override string ToString() => $"({x}, {y})";
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public enum ItemType { None, Material, Consumable, Helmet, Chest, Legs, Shoulder, Utility, Ammo, Trinket }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public float m_food, m_foodStamina, m_foodEitr;
            public bool m_useDurability;
            public float m_maxDurability;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_variant < m_shared.m_icons.Length ? m_shared.m_icons[m_variant] : null;
        public float GetDurabilityPercentage() => m_shared.m_maxDurability > 0f ? m_durability / m_shared.m_maxDurability : 1f;
    }
}

public class Inventory
{
    private readonly string m_name;
    private readonly int m_width;
    private int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private Action m_onChanged;

    public Inventory(string name, int width, int height) { m_name = name; m_width = width; m_height = height; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHeight(int height)
    {
        m_height = height;
        Changed();
    }

    /// <summary>Puts the item in the first empty cell; false when the grid is full.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        // Only the first empty cell is tried here, so a stackable item never merges. The game's
        // AddItem first tops up a matching stack of the same item before it takes a free cell.
        Vector2i pos = FindEmptySlot(true);
        if (pos.x < 0) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    /// <summary>Adds a loaded item with its count at its stored cell, which must be a free cell
    /// of the grid unless the check is skipped.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(int stack, ItemDrop.ItemData itemData, bool skipValidPositionCheck)
    {
        Vector2i p = itemData.m_gridPos;
        if (!skipValidPositionCheck && (p.x < 0 || p.y < 0 || p.x >= m_width || p.y >= m_height || GetItemAt(p.x, p.y) != null)) return false;
        itemData.m_stack = stack;
        m_inventory.Add(itemData);
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    /// <summary>Takes the amount from the stack; the item goes when none is left.</summary>
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    /// <summary>Takes one from the stack; the item goes when none is left.</summary>
    public void RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int i = 0; i < m_height; i++)
        {
            int y = topFirst ? i : m_height - 1 - i;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveEmptySlot() => m_inventory.Count(i => i.m_gridPos.x < m_width && i.m_gridPos.y < m_height) < m_width * m_height;

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData i in m_inventory)
        {
            ItemDrop.ItemData.SharedData s = i.m_shared;
            pkg.Write(s.m_name); pkg.Write((int)s.m_itemType); pkg.Write(s.m_maxStackSize);
            pkg.Write(s.m_food); pkg.Write(s.m_foodStamina); pkg.Write(s.m_foodEitr);
            pkg.Write(s.m_useDurability); pkg.Write(s.m_maxDurability);
            pkg.Write(i.m_dropPrefab != null ? i.m_dropPrefab.name : "");
            pkg.Write(i.m_stack); pkg.Write(i.m_durability); pkg.Write(i.m_quality); pkg.Write(i.m_variant);
            pkg.Write(i.m_equipped); pkg.Write(i.m_gridPos.x); pkg.Write(i.m_gridPos.y);
            pkg.Write(i.m_customData.Count);
            foreach (KeyValuePair<string, string> kv in i.m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg) => Load(pkg, false);

    /// <summary>Replaces the items with the saved ones, each added at its saved cell.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg, bool skipValidPositionCheck)
    {
        // This stub reads back the shared data that Save wrote. The game's inventory load first
        // reads a version number and rebuilds each item from its prefab name through the object
        // database.
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int n = 0; n < count; n++)
        {
            ItemDrop.ItemData.SharedData s = new ItemDrop.ItemData.SharedData
            {
                m_name = pkg.ReadString(), m_itemType = (ItemDrop.ItemData.ItemType)pkg.ReadInt(), m_maxStackSize = pkg.ReadInt(),
                m_food = pkg.ReadSingle(), m_foodStamina = pkg.ReadSingle(), m_foodEitr = pkg.ReadSingle(),
                m_useDurability = pkg.ReadBool(), m_maxDurability = pkg.ReadSingle()
            };
            string prefab = pkg.ReadString();
            ItemDrop.ItemData item = new ItemDrop.ItemData { m_shared = s, m_dropPrefab = prefab.Length > 0 ? new GameObject(prefab) : null };
            int stack = pkg.ReadInt();
            item.m_durability = pkg.ReadSingle(); item.m_quality = pkg.ReadInt(); item.m_variant = pkg.ReadInt();
            item.m_equipped = pkg.ReadBool(); item.m_gridPos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            for (int c = pkg.ReadInt(); c > 0; c--) item.m_customData[pkg.ReadString()] = pkg.ReadString();
            AddItem(stack, item, skipValidPositionCheck);
        }
        Changed();
    }

    private void Changed() => m_onChanged?.Invoke();
}

public class Humanoid : MonoBehaviour
{
    protected Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        // This stub only sets the flag and accepts any non-null item. The game's EquipItem refuses
        // items that can't be worn, takes off the item in the same slot and updates the visible
        // gear.
        if (item == null) return false;
        item.m_equipped = true;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item != null) item.m_equipped = false;
    }

    /// <summary>
    /// This stub only appends the text to MessageHud.m_shown and ignores the type. In the game, the
    /// player shows it through the message HUD, and the type decides where it appears.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) => MessageHud.m_shown.Add(msg);
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    // The stand-in world has no health, cutscenes or teleports.
    public bool IsDead() => false;
    public bool InCutscene() => false;
    public bool IsTeleporting() => false;

    /// <summary>Eats or drinks a consumable: one from the stack.</summary>
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        // Any consumable loses one here with no checks. The game first refuses food the player is
        // already full of, or a potion still on cooldown, and applies the food or status effect.
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) inventory.RemoveOneItem(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg) => m_inventory.Save(pkg);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Load(ZPackage pkg) => m_inventory.Load(pkg);

    /// <summary>On death: every item leaves the player, unworn, for a new grave.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TombStone CreateTombStone()
    {
        TombStone grave = new GameObject(name + "_tombstone").AddComponent<TombStone>();
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems().ToList())
        {
            item.m_equipped = false;
            m_inventory.RemoveItem(item);
            grave.m_container.AddItem(item);
        }
        return grave;
    }
}

public class TombStone : MonoBehaviour
{
    internal readonly Inventory m_container = new Inventory("Grave", 8, 22);

    /// <summary>Looting: hands every item that fits back to the character.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        foreach (ItemDrop.ItemData item in m_container.GetAllItems().ToList())
            if (character.GetInventory().AddItem(item)) m_container.RemoveItem(item);
        return true;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public class Element
    {
        public Vector2i m_pos;
        public ItemDrop.ItemData m_item;
    }

    public GameObject m_elementPrefab;
    public readonly List<Element> m_elements = new List<Element>();

    /// <summary>Draws one element per cell of the inventory's width and height.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        // Only cell data is kept here. The game's grid also makes a UI element from
        // m_elementPrefab for each cell and sets its icon, stack count and durability bar.
        m_elements.Clear();
        for (int y = 0; y < inventory.GetHeight(); y++)
            for (int x = 0; x < inventory.GetWidth(); x++)
                m_elements.Add(new Element { m_pos = new Vector2i(x, y), m_item = inventory.GetItemAt(x, y) });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Element GetElement(int x, int y, int width) => m_elements[y * width + x];
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player;
    public InventoryGrid m_playerGrid;
    private ItemDrop.ItemData m_dragItem;
    private Inventory m_dragInventory;
    private int m_dragAmount;
    private bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>Opens the screen and draws the player's grid. The game's prefab holds the player
    /// panel, its background and the grid's cell prefab; here the first open makes them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        if (m_player == null)
        {
            m_player = (RectTransform)new GameObject("Player", typeof(RectTransform)).transform;
            m_player.SetParent(transform, false);
            m_player.sizeDelta = new Vector2(590f, 300f);
            GameObject bkg = new GameObject("Bkg", typeof(RectTransform), typeof(Image));
            bkg.transform.SetParent(m_player, false);
            bkg.GetComponent<Image>().sprite = new Sprite { name = "panel" };
            m_playerGrid = new GameObject("PlayerGrid", typeof(RectTransform)).AddComponent<InventoryGrid>();
            m_playerGrid.transform.SetParent(m_player, false);
            GameObject element = new GameObject("InventoryElement", typeof(RectTransform), typeof(Image));
            element.GetComponent<Image>().sprite = new Sprite { name = "slot" };
            GameObject amount = new GameObject("amount", typeof(RectTransform), typeof(Text));
            amount.transform.SetParent(element.transform, false);
            amount.GetComponent<Text>().font = new Font { name = "GameFont" };
            m_playerGrid.m_elementPrefab = element;
        }
        m_visible = true;
        Player p = Player.m_localPlayer;
        if (p != null) m_playerGrid.UpdateInventory(p.GetInventory(), p, m_dragItem);
    }

    public void Hide() => m_visible = false;

    private void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }
}

public class Hud : MonoBehaviour
{
    public GameObject m_rootObject;

    private void Awake()
    {
        m_rootObject = new GameObject("hudroot", typeof(RectTransform));
        m_rootObject.transform.SetParent(transform, false);
    }

    // The game's HUD work (health, food, hotbar) is not stood in for; the mod patches this frame call.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    /// <summary>Every message shown, in order.</summary>
    public static readonly List<string> m_shown = new List<string>();
}

// Windows and panels that take the keyboard; the host or a test opens one by its field.
public class Minimap : MonoBehaviour { public static bool m_open; public static bool IsOpen() => m_open; }
public class StoreGui : MonoBehaviour { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class TextInput : MonoBehaviour { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class Console : MonoBehaviour { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class Menu : MonoBehaviour { public static bool m_visible; public static bool IsVisible() => m_visible; }

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focused;
    private void Awake() => instance = this;
    public bool HasFocus() => m_focused;
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }

    public void Write(int data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public void SetPos(int pos) => m_stream.Position = pos;
}
