// Start program: does the part of BepInEx and the game, and no more. It loads the mod, gives the
// local player a saved inventory, runs a few frames with one potion hotkey, and prints what happened.
using System.Linq;
using Dorvovik_Core;
using UnityEngine;
using UnityEngine.UI;
using ZaldeLio;
using Out = System.Console;

// BepInEx: the plug-in's Awake binds its settings, registers them and applies its patches.
EquipmentSlotsPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<EquipmentSlotsPlugin>();
Out.WriteLine("Settings registered with the core plug-in:");
foreach (CorePlugin.Ayar a in CorePlugin.Ayarlar)
    Out.WriteLine($"  {a.Grup} / {a.Ad} = {a.Giris.BoxedValue}" + (a.Min.HasValue ? $" [{a.Min}..{a.Max}]" : ""));

// The game: the local player loads a save holding a helmet, potions kept in potion slot 1 and a food.
Player player = new GameObject("Player").AddComponent<Player>();
Player.m_localPlayer = player;
Inventory save = new Inventory("Inventory", 8, 22);
save.AddItem(Item("$item_helmet_bronze", ItemDrop.ItemData.ItemType.Helmet, 1));
ItemDrop.ItemData potion = Item("$item_mead_hp_minor", ItemDrop.ItemData.ItemType.Consumable, 10);
potion.m_gridPos = EquipmentSlotsPlugin.SlotKoordinati(5);
potion.m_customData["Dorvovik_KayitliSlot"] = "5";
save.AddItem(10, potion, true);
ItemDrop.ItemData food = Item("$item_cookedmeat", ItemDrop.ItemData.ItemType.Consumable, 5);
food.m_shared.m_food = 30f;
save.AddItem(food);
ZPackage pkg = new ZPackage();
save.Save(pkg);
pkg.SetPos(0);
player.Load(pkg);
Inventory inv = player.GetInventory();
player.EquipItem(inv.GetAllItems().First(i => i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Helmet), true);

Out.WriteLine("Items:");
foreach (ItemDrop.ItemData i in inv.GetAllItems())
{
    int slot = EquipmentSlotsPlugin.KoordinattanSlotIndeksi(i.m_gridPos);
    Out.WriteLine($"  {i.m_shared.m_name} x{i.m_stack} at {i.m_gridPos}: " + (slot >= 0 ? "slot " + EquipmentSlotsPlugin.SlotAdlari[slot] : "grid"));
}

InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
Hud hud = new GameObject("Hud").AddComponent<Hud>();
gui.Show();
Frame();
Out.WriteLine("Side panel boxes:");
foreach (RectTransform box in gui.m_player.parent.GetComponentsInChildren<RectTransform>(true).Where(t => t.gameObject.name.StartsWith("OzelSlot_")))
    Out.WriteLine("  " + box.gameObject.name + ": " + string.Join(" | ", box.GetComponentsInChildren<Text>(true).Select(t => t.gameObject.name + "=" + t.text)));
gui.Hide();

Out.WriteLine($"Potions before the {EquipmentSlotsPlugin.Iksir1Tus.Value} key: {potion.m_stack}");
Input.Press(EquipmentSlotsPlugin.Iksir1Tus.Value);
Frame();
Out.WriteLine($"Potions after the {EquipmentSlotsPlugin.Iksir1Tus.Value} key: {EquipmentSlotsPlugin.SlotEsyasiGetir(inv, 5)?.m_stack ?? 0}");

// One game frame: the HUD and the plug-in get their Update, then the pressed keys go up.
void Frame()
{
    hud.gameObject.SendMessage("Update");
    plugin.gameObject.SendMessage("Update");
    Input.EndFrame();
}

static ItemDrop.ItemData Item(string name, ItemDrop.ItemData.ItemType type, int stack) => new ItemDrop.ItemData
{
    m_stack = stack,
    m_shared = new ItemDrop.ItemData.SharedData { m_name = name, m_itemType = type, m_maxStackSize = stack > 1 ? 20 : 1 }
};
