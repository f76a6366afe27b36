using System;
using System.Linq;
using Dorvovik_Core;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

// Harmony patches are global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EquipmentSlots.Tests
{
    /// <summary>Loads the mod as the start program does, with a local player, the inventory screen
    /// and the HUD; everything is destroyed again after each test, which removes the patches.</summary>
    public abstract class ModTest : IDisposable
    {
        protected readonly EquipmentSlotsPlugin Plugin = new GameObject("BepInEx_Manager").AddComponent<EquipmentSlotsPlugin>();
        protected readonly Player Oyuncu = new GameObject("Player").AddComponent<Player>();
        protected readonly InventoryGui Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        protected readonly Hud Hud = new GameObject("Hud").AddComponent<Hud>();
        protected Inventory Inv => Oyuncu.GetInventory();

        protected ModTest() { Player.m_localPlayer = Oyuncu; }

        public void Dispose()
        {
            foreach (Component c in new Component[] { Plugin, Oyuncu, Gui, Hud }) UnityEngine.Object.Destroy(c.gameObject);
            Player.m_localPlayer = null;
            CorePlugin.PencereAcik = Minimap.m_open = StoreGui.m_visible = TextInput.m_visible = Console.m_visible = Menu.m_visible = false;
            Input.EndFrame();
            Time.deltaTime = 0.02f;
        }

        protected static ItemDrop.ItemData Esya(string ad, Type tip, int miktar = 1, int enFazla = 1, string prefab = null) => new ItemDrop.ItemData
        {
            m_stack = miktar,
            m_shared = new ItemDrop.ItemData.SharedData { m_name = ad, m_itemType = tip, m_maxStackSize = enFazla },
            m_dropPrefab = prefab == null ? null : new GameObject(prefab)
        };

        protected static ItemDrop.ItemData Iksir(int miktar = 1) => Esya("$item_mead_hp", Type.Consumable, miktar, 10);

        protected static ItemDrop.ItemData Yemek(int miktar = 1)
        {
            ItemDrop.ItemData y = Esya("$item_cookedmeat", Type.Consumable, miktar, 20);
            y.m_shared.m_food = 30f;
            return y;
        }

        /// <summary>Adds the item to the player's grid, then to the slot's cell when one is given.</summary>
        protected ItemDrop.ItemData Ekle(ItemDrop.ItemData item, int slot = -1)
        {
            Assert.True(Inv.AddItem(item));
            if (slot >= 0) item.m_gridPos = EquipmentSlotsPlugin.SlotKoordinati(slot);
            return item;
        }

        protected static Vector2i Slot(int slot) => EquipmentSlotsPlugin.SlotKoordinati(slot);

        /// <summary>One game frame: the HUD and the plug-in get their Update, then pressed keys go up.</summary>
        protected void Kare(float saniye = 0.02f, KeyCode tus = KeyCode.None)
        {
            Time.deltaTime = saniye;
            if (tus != KeyCode.None) Input.Press(tus);
            Hud.gameObject.SendMessage("Update");
            Plugin.gameObject.SendMessage("Update");
            Input.EndFrame();
        }

        protected T Bul<T>(Component kok, string ad) where T : Component =>
            kok.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.gameObject.name == ad);

        protected Text Yazi(GameObject kutu, string ad) => Bul<Text>(kutu.transform, ad);

        protected GameObject Kutu(int slot) => Bul<RectTransform>(Gui.transform, "OzelSlot_" + slot).gameObject;

        protected void Tikla(GameObject kutu, PointerEventData.InputButton tus) =>
            kutu.GetComponent<IPointerDownHandler>().OnPointerDown(new PointerEventData { button = tus });

        protected ItemDrop.ItemData Eldeki
        {
            get => (ItemDrop.ItemData)AccessTools.Field(typeof(InventoryGui), "m_dragItem").GetValue(Gui);
            set => Tut(value, Inv, value?.m_stack ?? 0);
        }

        /// <summary>Holds the amount of the item on the cursor, taken from the given inventory.</summary>
        protected void Tut(ItemDrop.ItemData item, Inventory kaynak, int miktar) =>
            AccessTools.Method(typeof(InventoryGui), "SetupDragItem").Invoke(Gui, new object[] { item, kaynak, miktar });
    }
}
