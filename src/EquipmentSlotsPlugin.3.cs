/*
 * Adds a side panel of thirteen extra inventory cells for the local player, stored as grid rows 20
 * and 21 beyond the normal rows, and keeps items placed there through equipping, saving, loading
 * and death. Awake binds the config entries, registers them with the core plugin and applies each
 * Harmony patch class separately, so one failed patch only skips that class. Coordinate helpers
 * and item classifiers decide which item may sit in which cell, and Update maps six hotkeys to the
 * potion and food cells. Several patches briefly lower the inventory height to the visible row
 * count while the grid is drawn or an empty slot is sought, then restore it, which keeps the panel
 * rows out of normal play. A static flag marks the span of Player.Load so that load code can
 * restore positions from a slot tag in each item's custom data; a second tag, written before a
 * tombstone is created, returns items to their cells after the grave is looted.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLio
{
    /// <summary>
    /// BepInEx plugin entry point; the hard dependency makes BepInEx load the core plugin first and
    /// skip this plugin if the core plugin is absent.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core", BepInDependency.DependencyFlags.HardDependency)]
    public class EquipmentSlotsPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.dorvovik.equipmentslots";
        public const string ModName = "ZaldeLio";
        public const string ModVersion = "3.1.0";
        /// <summary>
        /// Assigned in Awake to the loaded plugin object.
        /// </summary>
        public static ZaldeLio.EquipmentSlotsPlugin Instance;
        private Harmony _harmony;

        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<bool> MiniHudGoster;
        public static ConfigEntry<float> PanelYatayOfset;
        public static ConfigEntry<float> PanelDikeyOfset;
        /// <summary>
        /// Acts as a one-shot button: Update puts both offsets back to 12 and 0, then clears this
        /// entry.
        /// </summary>
        public static ConfigEntry<bool> KonumSifirla;

        // Hızlı kullanım tuşları (bkz. Update)
        public static ConfigEntry<KeyCode> Iksir1Tus, Iksir2Tus, Iksir3Tus;
        public static ConfigEntry<KeyCode> Yiyecek1Tus, Yiyecek2Tus, Yiyecek3Tus;

        /// <summary>
        /// Labels indexed by slot index 0 to 12; the order must match the cases in EsyaSlotaUygunMu
        /// and the indices 5 to 10 that Update uses for the hotkeys.
        /// </summary>
        public static readonly string[] SlotAdlari = {
            "Miğfer", "Göğüs", "Bacak", "Pelerin", "Kemer",
            "İksir 1", "İksir 2", "İksir 3",
            "Yiyecek 1", "Yiyecek 2", "Yiyecek 3",
            "Broş / Takı", "Ok"
        };

        /// <summary>
        /// Rows 12 to 19 lie between the normal grid and the panel and are not panel cells; loading
        /// moves stray items out of them.
        /// </summary>
        public const int OzelSatirY = 20;   // 1. özel satır (indeks 0–7)
        public const int OzelSatirY2 = 21;  // 2. özel satır (indeks 8–12)
        /// <summary>
        /// Valid slot indices are 0 to 12; saved tags outside this range are ignored when they are
        /// read back.
        /// </summary>
        public const int ToplamOzelSlot = 13;

        /// <summary>
        /// Splits the index into rows of eight: index 5 gives (5, 20) and index 11 gives (3, 21).
        /// There is no range check, so callers must pass 0 to 12.
        /// </summary>
        public static Vector2i SlotKoordinati(int slotIndeks)
        {
            return new Vector2i(slotIndeks % 8, OzelSatirY + (slotIndeks / 8));
        }

        /// <summary>
        /// Inverse of SlotKoordinati. (3, 21) gives 11, while (5, 21) gives -1 because the second
        /// panel row has only five cells; any other row also gives -1.
        /// </summary>
        public static int KoordinattanSlotIndeksi(Vector2i pos)
        {
            if (pos.y == OzelSatirY && pos.x >= 0 && pos.x < 8) return pos.x;
            if (pos.y == OzelSatirY2 && pos.x >= 0 && pos.x < 5) return 8 + pos.x;
            return -1;
        }

        /// <summary>
        /// Config entries must be bound before they go to the core plugin and before any patch
        /// reads them, and the Harmony instance must exist before GuvenliYamaUygula runs.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Ekipman, Broş, Ok, İksir ve Yiyecek yan envanter panelini etkinleştirir.");
            MiniHudGoster = Config.Bind("Genel", "MiniHudGoster", true, "Envanter kapalıyken sol üstte 1-8 barının yanında hızlı İksir & Yemek barını gösterir.");
            PanelYatayOfset = Config.Bind("Genel", "PanelYatayOfset", 12f, "Ek panelin ana envanter sağ kenarına olan yatay uzaklığı.");
            PanelDikeyOfset = Config.Bind("Genel", "PanelDikeyOfset", 0f, "Ek panelin dikey hizalama ince ayarı.");
            KonumSifirla = Config.Bind("Genel", "KonumSifirla", false, "Panel yatay ve dikey konum ayarlarını varsayılana döndürür.");
            Iksir1Tus = Config.Bind("Kisayollar", "Iksir1Tus", KeyCode.Z, "1. İksir slotu kullanım tuşu.");
            Iksir2Tus = Config.Bind("Kisayollar", "Iksir2Tus", KeyCode.X, "2. İksir slotu kullanım tuşu.");
            Iksir3Tus = Config.Bind("Kisayollar", "Iksir3Tus", KeyCode.C, "3. İksir slotu kullanım tuşu.");
            Yiyecek1Tus = Config.Bind("Kisayollar", "Yiyecek1Tus", KeyCode.V, "1. Yiyecek slotu kullanım tuşu.");
            Yiyecek2Tus = Config.Bind("Kisayollar", "Yiyecek2Tus", KeyCode.B, "2. Yiyecek slotu kullanım tuşu.");
            Yiyecek3Tus = Config.Bind("Kisayollar", "Yiyecek3Tus", KeyCode.N, "3. Yiyecek slotu kullanım tuşu.");

            // Each entry is also handed to the core plugin's AyarEkle under one category name; the
            // two offsets are passed with extra bounds of -50 to 150 and -150 to 150.
            string kategori = "Ekipman Slotlari";
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Ekipman Paneli Aktif", "Yan ekipman, iksir ve yiyecek panelini acar/kapatir.", ModAktif);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Hizli Iksir/Yemek Bari", "Sol ustteki 1-8 barinin saginda hizli iksir ve yemek kutularini gosterir.", MiniHudGoster);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Iksir 1 Tusu", "1. iksir kutusunu kullanma tusu.", Iksir1Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Iksir 2 Tusu", "2. iksir kutusunu kullanma tusu.", Iksir2Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Iksir 3 Tusu", "3. iksir kutusunu kullanma tusu.", Iksir3Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Yiyecek 1 Tusu", "1. yiyecek kutusunu kullanma tusu.", Yiyecek1Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Yiyecek 2 Tusu", "2. yiyecek kutusunu kullanma tusu.", Yiyecek2Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Yiyecek 3 Tusu", "3. yiyecek kutusunu kullanma tusu.", Yiyecek3Tus);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Panel Yatay Konum", "Yan panelin ana envantere yatay uzakligi.", PanelYatayOfset, -50f, 150f);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Panel Dikey Konum", "Yan panelin dikey ince ayari.", PanelDikeyOfset, -150f, 150f);
            Dorvovik_Core.CorePlugin.AyarEkle(kategori, "Konum Ayarlarini Sifirla", "Isaretlendiginde panel konumunu baslangic ayarina dondurur.", KonumSifirla);

            // The Harmony id equals ModGUID, so UnpatchSelf in OnDestroy removes only the patches
            // made under this id.
            _harmony = new Harmony(ModGUID);
            GuvenliYamaUygula(typeof(Patch_Humanoid_EquipItem));
            GuvenliYamaUygula(typeof(Patch_Humanoid_UnequipItem));
            GuvenliYamaUygula(typeof(Patch_InventoryGrid_UpdateInventory));
            GuvenliYamaUygula(typeof(Patch_Inventory_BosSlotKorumasi));
            GuvenliYamaUygula(typeof(Patch_Inventory_AddItem_Yukleme));
            GuvenliYamaUygula(typeof(Patch_Inventory_SetHeight_Korumasi));
            GuvenliYamaUygula(typeof(Patch_Player_Save));
            GuvenliYamaUygula(typeof(Patch_Inventory_Load_Bool));
            GuvenliYamaUygula(typeof(Patch_Inventory_Load_Single));
            GuvenliYamaUygula(typeof(Patch_Player_Load));
            GuvenliYamaUygula(typeof(Patch_Player_CreateTombStone));
            GuvenliYamaUygula(typeof(Patch_TombStone_Interact));
            // Nested types of EquipmentSlotsUI that carry a HarmonyPatch attribute declared
            // directly on them are patched the same way; types without one are skipped.
            foreach (var type in typeof(ZaldeLio.EquipmentSlotsUI).GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                GuvenliYamaUygula(type);
            }
        }

        /// <summary>
        /// Applies one patch class through its class processor. Any exception becomes a warning
        /// naming the type, so the classes after it are still patched.
        /// </summary>
        private void GuvenliYamaUygula(Type yamaTipi)
        {
            try
            {
                _harmony.CreateClassProcessor(yamaTipi).Patch();
            }
            catch (Exception ex)
            {
                // Yama uygulanamazsa bu tipi atla; uyari logla.
                Logger.LogWarning("Yama atlandi (" + yamaTipi.Name + "): " + ex.Message);
            }
        }

        /// <summary>
        /// Keeps the saved-slot tag matched to the current position: an item in a panel cell gets
        /// its index as a string, and an item elsewhere loses the key. Items outside the panel
        /// whose custom data is null are left as they are. Save calls this before writing, and load
        /// calls it after positions are final.
        /// </summary>
        public static void SlotEtiketleriniGuncelle(Inventory inv)
        {
            if (inv == null) return;
            var allItems = inv.GetAllItems();
            for (int j = 0; j < allItems.Count; j++)
            {
                var item = allItems[j];
                if (item == null) continue;
                int idx = KoordinattanSlotIndeksi(item.m_gridPos);
                if (idx >= 0)
                {
                    if (item.m_customData == null) item.m_customData = new System.Collections.Generic.Dictionary<string, string>();
                    item.m_customData["Dorvovik_KayitliSlot"] = idx.ToString();
                }
                else if (item.m_customData != null && item.m_customData.ContainsKey("Dorvovik_KayitliSlot"))
                {
                    item.m_customData.Remove("Dorvovik_KayitliSlot");
                }
            }
        }

        /// <summary>
        /// Re-tags the items, then reads the private m_onChanged delegate by reflection and invokes
        /// it so inventory listeners react. If the field is missing or the delegate is null,
        /// nothing fires. The panel is redrawn only while the inventory screen is open.
        /// </summary>
        public static void EnvanterYenile(Inventory inv)
        {
            if (inv == null) return;
            SlotEtiketleriniGuncelle(inv);

            var onChanged = AccessTools.Field(typeof(Inventory), "m_onChanged")?.GetValue(inv) as Action;
            onChanged?.Invoke();

            if (InventoryGui.IsVisible() && InventoryGui.instance != null)
            {
                ZaldeLio.EquipmentSlotsUI.SlotlariYenile(InventoryGui.instance);
            }
        }

        /// <summary>
        /// Removes this plugin's patches when the plugin object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        /// <summary>
        /// The position reset runs before the ModAktif check, so it works even while the panel is
        /// turned off. If the inventory is open, the UI is rebuilt at once with the new offsets.
        /// </summary>
        private void Update()
        {
            if (KonumSifirla.Value)
            {
                PanelYatayOfset.Value = 12f;
                PanelDikeyOfset.Value = 0f;
                KonumSifirla.Value = false;

                if (InventoryGui.IsVisible() && InventoryGui.instance != null)
                {
                    EquipmentSlotsUI.ArayuzuKurVeyaGuncelle(InventoryGui.instance);
                }
            }

            // Hotkeys are ignored while the mod is off or while any window tracked by the core
            // plugin is open.
            if (!ModAktif.Value || Dorvovik_Core.CorePlugin.HerhangiPencereAcikMi()) return;

            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || player.InCutscene() || player.IsTeleporting()) return;

            // Envanter, harita, magaza, metin girisi veya sohbet acikken tuslar yok sayilir.
            if (InventoryGui.IsVisible() || Minimap.IsOpen() || StoreGui.IsVisible() || TextInput.IsVisible()) return;
            if (Chat.instance != null && Chat.instance.HasFocus()) return;
            if (global::Console.IsVisible() || Menu.IsVisible()) return;

            // The else-if chain handles at most one hotkey per frame: if the Z and X defaults are
            // both pressed in the same frame, only potion cell 5 is used. Potion keys map to cells
            // 5 to 7 and food keys map to cells 8 to 10.
            if (TusBasildi(Iksir1Tus.Value))
                OzelSlotKullan(player, 5);
            else if (TusBasildi(Iksir2Tus.Value))
                OzelSlotKullan(player, 6);
            else if (TusBasildi(Iksir3Tus.Value))
                OzelSlotKullan(player, 7);
            else if (TusBasildi(Yiyecek1Tus.Value))
                OzelSlotKullan(player, 8);
            else if (TusBasildi(Yiyecek2Tus.Value))
                OzelSlotKullan(player, 9);
            else if (TusBasildi(Yiyecek3Tus.Value))
                OzelSlotKullan(player, 10);
        }

        /// <summary>
        /// KeyCode.None turns a binding off. GetKeyDown is true only on the frame the key goes
        /// down, so holding a key uses the item once.
        /// </summary>
        private static bool TusBasildi(KeyCode tus)
        {
            return tus != KeyCode.None && Input.GetKeyDown(tus);
        }

        /// <summary>
        /// Does nothing when the player is null or the cell is empty; otherwise the player's own
        /// UseItem is called with the item in that cell.
        /// </summary>
        public static void OzelSlotKullan(Player player, int slotIndeks)
        {
            if (player == null) return;
            var inv = player.GetInventory();
            ItemDrop.ItemData item = SlotEsyasiGetir(inv, slotIndeks);
            if (item == null) return;
            player.UseItem(inv, item, false);
        }

        /// <summary>
        /// True for any item whose grid position is one of the thirteen panel cells.
        /// </summary>
        public static bool OzelSlottaMi(ItemDrop.ItemData item)
        {
            return item != null && KoordinattanSlotIndeksi(item.m_gridPos) >= 0;
        }

        /// <summary>
        /// The equipment cells are 0 to 4 and 11. Items in these cells are equipped again after
        /// loading and after grave retrieval; potion, food and ammo cells are not.
        /// </summary>
        public static bool EkipmanSlotuMu(int slotIndeks)
        {
            return (slotIndeks >= 0 && slotIndeks <= 4) || slotIndeks == 11;
        }

        /// <summary>
        /// Scans linearly for an exact grid-position match and returns the first match. An index
        /// outside 0 to 12 or a null inventory gives null.
        /// </summary>
        public static ItemDrop.ItemData SlotEsyasiGetir(Inventory inv, int slotIndeks)
        {
            if (inv == null || slotIndeks < 0 || slotIndeks >= ToplamOzelSlot) return null;
            Vector2i target = SlotKoordinati(slotIndeks);
            var all = inv.GetAllItems();
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i] != null && all[i].m_gridPos == target) return all[i];
            }
            return null;
        }

        /// <summary>
        /// Uses a case-insensitive substring match on the shared name and the prefab name.
        /// Backpacks never enter the panel: this check comes first in every classifier and in the
        /// EquipItem patch.
        /// </summary>
        public static bool CantaMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            string name = (item.m_shared.m_name ?? "").ToLowerInvariant();
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name.ToLowerInvariant() : "";
            return name.Contains("backpack") || name.Contains("çanta") || name.Contains("canta") || name.Contains("heybe")
                || prefab.Contains("backpack") || prefab.Contains("dorvovik_backpack") || prefab.Contains("dorvovik_bp");
        }

        /// <summary>
        /// Tries three rules in order: the item-type enum name, then name and prefab substrings,
        /// then any Utility item. Because of the last rule, a belt-type item also fits cell 11, so
        /// EsyaSlotaUygunMu lets cell 11 accept it.
        /// </summary>
        public static bool BrosVeyaTakiMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || CantaMi(item)) return false;
            string typeName = item.m_shared.m_itemType.ToString().ToLowerInvariant();
            if (typeName.Contains("trinket") || typeName.Contains("ring") || typeName.Contains("amulet")) return true;
            string name = (item.m_shared.m_name ?? "").ToLowerInvariant();
            string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name.ToLowerInvariant() : "";
            return name.Contains("brooch") || name.Contains("broş") || name.Contains("bros") || name.Contains("necklace") || name.Contains("ring")
                || name.Contains("trinket") || name.Contains("charm") || name.Contains("talisman") 
                || prefab.Contains("brooch") || prefab.Contains("trinket") || prefab.Contains("ring")
                || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility;
        }

        /// <summary>
        /// Used by the tombstone restore to check an item against its tagged cell. Cell 4 accepts
        /// only Utility items, while cell 11 uses the broader brooch test. An unknown index gives
        /// false.
        /// </summary>
        public static bool EsyaSlotaUygunMu(ItemDrop.ItemData item, int slotIndeks)
        {
            if (item == null || item.m_shared == null || CantaMi(item)) return false;

            ItemDrop.ItemData.ItemType tip = item.m_shared.m_itemType;
            switch (slotIndeks)
            {
                case 0: return tip == ItemDrop.ItemData.ItemType.Helmet;
                case 1: return tip == ItemDrop.ItemData.ItemType.Chest;
                case 2: return tip == ItemDrop.ItemData.ItemType.Legs;
                case 3: return tip == ItemDrop.ItemData.ItemType.Shoulder; // Pelerin
                case 4: return tip == ItemDrop.ItemData.ItemType.Utility;
                case 5:
                case 6:
                case 7:
                    return IksirMi(item);
                case 8:
                case 9:
                case 10:
                    return YiyecekMi(item);
                case 11: return BrosVeyaTakiMi(item);
                case 12: return tip == ItemDrop.ItemData.ItemType.Ammo; // Ok
            }

            return false;
        }

        /// <summary>
        /// A consumable counts as a potion only if its food, stamina and eitr values are all zero
        /// or less; any positive value makes it food in YiyecekMi instead.
        /// </summary>
        public static bool IksirMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
            if (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f) return false;
            return true;
        }

        /// <summary>
        /// Any consumable with a positive food, stamina or eitr value counts as food and can go
        /// into cells 8 to 10.
        /// </summary>
        public static bool YiyecekMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
            return item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f;
        }

        /// <summary>
        /// Chooses the panel cell for an item being equipped, or -1 for items that stay in the
        /// grid. Backpacks are excluded first, then the type-name check runs, then the switch, and
        /// finally the brooch test. Consumables are not in the switch, so they return -1 unless the
        /// brooch test matches.
        /// </summary>
        public static int EkipmanIcinSlotBul(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || CantaMi(item)) return -1;

            string typeName = item.m_shared.m_itemType.ToString().ToLowerInvariant();
            if (typeName.Contains("trinket") || typeName.Contains("ring") || typeName.Contains("amulet")) return 11;

            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return 0;
                case ItemDrop.ItemData.ItemType.Chest: return 1;
                case ItemDrop.ItemData.ItemType.Legs: return 2;
                case ItemDrop.ItemData.ItemType.Shoulder: return 3;

                // Kemer slotu doluysa ve Broş/Takı slotu bossa Utility esyasi Broş/Takı slotuna gider.
                case ItemDrop.ItemData.ItemType.Utility:
                    // A Utility item goes to the brooch/trinket slot only when the belt slot holds
                    // another item and slot 11 is empty. The local player's inventory is checked
                    // even when the item belongs to someone else.
                    Player player = Player.m_localPlayer;
                    if (player != null && SlotEsyasiGetir(player.GetInventory(), 4) is ItemDrop.ItemData slot4Esya && slot4Esya != item && SlotEsyasiGetir(player.GetInventory(), 11) == null)
                        return 11;
                    // Returned when the belt cell is empty, already holds this same item, or when
                    // cell 11 is occupied; in the last case the item displaces whatever is in the
                    // belt cell.
                    return 4;

                case ItemDrop.ItemData.ItemType.Ammo: return 12;
            }

            // Catches types not handled in the switch whose names look like jewellery, for example
            // a consumable whose name contains "charm".
            if (BrosVeyaTakiMi(item)) return 11;
            return -1;
        }

        /// <summary>
        /// Visible rows: at least 4, extended by items in rows 4 to 11 (an item at y=6 gives 7).
        /// Panel rows 12 and above are never counted. An equipped backpack whose prefab is
        /// Dorvovik_Backpack_Lv3 gives at least 4+3=7.
        /// </summary>
        public static int GorunurSatirSayisiBul(Inventory inv)
        {
            int enAlt = 4;
            if (inv == null) return enAlt;
            var all = inv.GetAllItems();
            for (int j = 0; j < all.Count; j++)
            {
                var item = all[j];
                if (item == null) continue;
                // Because the check is y >= enAlt, each item can only push the count upward; for
                // example, items at rows 5 and then 4 give 6.
                if (item.m_gridPos.y >= enAlt && item.m_gridPos.y < 12) enAlt = item.m_gridPos.y + 1;

                if (item.m_equipped && CantaMi(item))
                {
                    string prefab = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
                    if (prefab.StartsWith("Dorvovik_Backpack_Lv"))
                    {
                        // The text after the prefix must parse as an integer: "Lv2" gives 2, so
                        // the count is at least 6. A non-numeric suffix adds nothing. StartsWith
                        // is case-sensitive here, unlike the lowercased test in CantaMi.
                        if (int.TryParse(prefab.Replace("Dorvovik_Backpack_Lv", ""), out int lvl))
                        {
                            enAlt = Mathf.Max(enAlt, 4 + lvl);
                        }
                    }
                }
            }
            return enAlt;
        }

        /// <summary>
        /// Scans row by row over a fixed width of eight columns and only the visible rows. For
        /// example, with row 0 full and (3, 1) empty, it returns (3, 1). If no cell is free, it
        /// returns false with (-1, -1).
        /// </summary>
        public static bool BosNormalSlotBul(Inventory inv, out Vector2i bosKonum)
        {
            bosKonum = new Vector2i(-1, -1);
            if (inv == null) return false;
            int genisMiktar = 8;
            int gorunurSatir = GorunurSatirSayisiBul(inv);
            for (int satir = 0; satir < gorunurSatir; satir++)
            {
                for (int sutun = 0; sutun < genisMiktar; sutun++)
                {
                    if (inv.GetItemAt(sutun, satir) == null)
                    {
                        bosKonum = new Vector2i(sutun, satir);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts items back where they were after the player's inventory load within Player.Load;
        /// chest and grave loads are left alone. A saved slot tag always wins; otherwise an item
        /// stranded in rows 12 to 19 goes to the first free normal cell, and stays put if there is
        /// none. Height is set last, after all positions are final, so every item is inside it.
        /// </summary>
        private static void YuklemeSonrasiGeriYukle(Inventory inv)
        {
            // Runs only while the Player.Load flag is set. maxRow starts at 3, so the final height
            // is never below 4.
            if (inv == null || !_playerYukleniyor) return;
            var allItems = inv.GetAllItems();
            int maxRow = 3;

            for (int i = 0; i < allItems.Count; i++)
            {
                var item = allItems[i];
                if (item == null) continue;

                int restored = -1;
                if (item.m_customData != null && item.m_customData.TryGetValue("Dorvovik_KayitliSlot", out string kayitliStr) && int.TryParse(kayitliStr, out int kayitliIdx))
                {
                    // A tag outside 0 to 12 is ignored, and the item falls through to the
                    // stray-row handling.
                    if (kayitliIdx >= 0 && kayitliIdx < ToplamOzelSlot) restored = kayitliIdx;
                }

                if (restored >= 0)
                {
                    item.m_gridPos = SlotKoordinati(restored);
                }
                else
                {
                    int mevcutSlot = KoordinattanSlotIndeksi(item.m_gridPos);
                    // Only items in rows 12 to 19 are moved; items in the normal rows or already
                    // in a panel cell keep their positions.
                    if (mevcutSlot < 0 && item.m_gridPos.y >= 12 && item.m_gridPos.y < OzelSatirY)
                    {
                        Vector2i bos;
                        if (BosNormalSlotBul(inv, out bos))
                        {
                            item.m_gridPos = bos;
                        }
                    }
                }

                // Tracks the highest occupied row up to 21; an item at (2, 21) raises maxRow to
                // 21, which gives a height of 22.
                if (item.m_gridPos.y > maxRow && item.m_gridPos.y <= OzelSatirY2)
                {
                    maxRow = item.m_gridPos.y;
                }
            }

            // With items only in rows 0 to 2, the result is Max(4, 4) = 4. SetHeight goes through
            // the SetHeight patch, which may raise the value further.
            int hedefYukseklik = Mathf.Max(4, maxRow + 1);
            inv.SetHeight(hedefYukseklik);
        }

        /// <summary>
        /// True only from the Player.Load prefix until the finally block in its postfix. While it
        /// is true, the load restore is allowed and the refreshes in the equip and unequip patches
        /// are suppressed.
        /// </summary>
        private static bool _playerYukleniyor = false;

        // ---------------- YAMALAR ----------------

        [HarmonyPatch(typeof(Humanoid), "EquipItem")]
        private static class Patch_Humanoid_EquipItem
        {
            /// <summary>
            /// Acts only after a successful equip. It moves the equipped item into its panel cell
            /// and pushes any other occupant of that cell out.
            /// </summary>
            static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                if (!__result || !EquipmentSlotsPlugin.ModAktif.Value) return;
                if (EquipmentSlotsPlugin.CantaMi(item)) return; // Sırt çantası özel slotlara GEÇİRİLMEZ!
                Player player = __instance as Player;
                if (player == null) return;

                // Yalnizca lokal oyuncuyu etkile.
                if (Player.m_localPlayer != null && player != Player.m_localPlayer) return;

                int slotIndeks = EquipmentSlotsPlugin.EkipmanIcinSlotBul(item);
                if (slotIndeks < 0) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;

                Vector2i hedefKonum = EquipmentSlotsPlugin.SlotKoordinati(slotIndeks);

                if (item.m_gridPos == hedefKonum)
                {
                    if (!_playerYukleniyor) EquipmentSlotsPlugin.EnvanterYenile(inv);
                }
                else
                {
                    // The item's old cell is saved before its position is overwritten, so the
                    // displaced item can take that cell.
                    Vector2i eskiKoordinat = item.m_gridPos;
                    ItemDrop.ItemData doluEsya = EquipmentSlotsPlugin.SlotEsyasiGetir(inv, slotIndeks);

                    item.m_gridPos = hedefKonum;

                    if (doluEsya != null && doluEsya != item)
                    {
                        // Slottaki eski esya, bos kaldiysa yeni esyanin eski hucresine, yoksa ilk bos hucreye tasinir.
                        if (eskiKoordinat.y >= 0 && eskiKoordinat.y < 12 && eskiKoordinat.x < 8 && inv.GetItemAt(eskiKoordinat.x, eskiKoordinat.y) == null)
                        {
                            doluEsya.m_gridPos = eskiKoordinat;
                        }
                        else if (EquipmentSlotsPlugin.BosNormalSlotBul(inv, out Vector2i bos))
                        {
                            doluEsya.m_gridPos = bos;
                        }
                    }
                    // The refresh is skipped during load; the Player.Load postfix re-tags once
                    // after every position is final.
                    if (!_playerYukleniyor) EquipmentSlotsPlugin.EnvanterYenile(inv);
                }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
        private static class Patch_Humanoid_UnequipItem
        {
            /// <summary>
            /// Moves an unequipped item out of its panel cell to the first free normal cell; if the
            /// grid is full, the item stays in the panel. It is skipped during load so that equip
            /// and unequip calls made while loading do not empty the panel.
            /// </summary>
            static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects)
            {
                if (!EquipmentSlotsPlugin.ModAktif.Value || item == null || _playerYukleniyor) return;
                Player player = __instance as Player;
                if (player == null) return;
                if (Player.m_localPlayer != null && player != Player.m_localPlayer) return;
                if (!EquipmentSlotsPlugin.OzelSlottaMi(item)) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;

                if (EquipmentSlotsPlugin.BosNormalSlotBul(inv, out Vector2i bos))
                {
                    item.m_gridPos = bos;
                    EquipmentSlotsPlugin.EnvanterYenile(inv);
                }
            }
        }

        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateInventory))]
        private static class Patch_InventoryGrid_UpdateInventory
        {
            // Izgara cizilirken envanter yuksekligini gecici olarak gorunur satir sayisina indirir.
            private static readonly System.Reflection.FieldInfo _fiHeight = AccessTools.Field(typeof(Inventory), "m_height");

            /// <summary>
            /// __state holds the real height, or -1 when nothing was changed, so the postfix knows
            /// whether to restore it. Only the local player's inventory taller than 12 rows is
            /// lowered: with a height of 22 and items in rows 0 to 5, six rows are drawn. The
            /// height is written to the field directly, which bypasses the SetHeight patch that
            /// would raise it again.
            /// </summary>
            static void Prefix(InventoryGrid __instance, Inventory inventory, out int __state)
            {
                __state = -1;
                if (inventory == null || _fiHeight == null) return;
                if (Player.m_localPlayer == null || inventory != Player.m_localPlayer.GetInventory()) return;

                int vanillaHeight = inventory.GetHeight();
                if (vanillaHeight > 12)
                {
                    __state = vanillaHeight;          // geri yuklemek icin asil degeri sakla
                    _fiHeight.SetValue(inventory, EquipmentSlotsPlugin.GorunurSatirSayisiBul(inventory));
                }
            }

            /// <summary>
            /// Restores the saved height once drawing is done, so the panel rows exist again for
            /// the rest of the game code.
            /// </summary>
            static void Postfix(Inventory inventory, int __state)
            {
                if (__state > 0 && inventory != null && _fiHeight != null)
                {
                    _fiHeight.SetValue(inventory, __state);
                }
            }
        }

        [HarmonyPatch]
        private static class Patch_Inventory_BosSlotKorumasi
        {
            // Bos slot aramalari ozel satirlari gormesin diye yukseklik gecici olarak gorunur satir sayisina indirilir.
            private static readonly System.Reflection.FieldInfo _fiHeight = AccessTools.Field(typeof(Inventory), "m_height");

            /// <summary>
            /// Patches every Inventory instance method named FindEmptySlot or HaveEmptySlot,
            /// including all of their overloads.
            /// </summary>
            static IEnumerable<MethodBase> TargetMethods()
            {
                MethodInfo[] metotlar = typeof(Inventory).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < metotlar.Length; i++)
                {
                    string ad = metotlar[i].Name;
                    if (ad == "FindEmptySlot" || ad == "HaveEmptySlot") yield return metotlar[i];
                }
            }

            /// <summary>
            /// Uses the same temporary lowering as the grid patch, so new pickups land only in the
            /// visible rows and never in rows 12 to 21.
            /// </summary>
            static void Prefix(Inventory __instance, out int __state)
            {
                __state = -1;
                if (__instance == null || _fiHeight == null) return;
                if (Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory()) return;

                int vanillaHeight = __instance.GetHeight();
                if (vanillaHeight > 12)
                {
                    __state = vanillaHeight;
                    _fiHeight.SetValue(__instance, EquipmentSlotsPlugin.GorunurSatirSayisiBul(__instance));
                }
            }

            /// <summary>
            /// Puts the real height back after the empty-slot search returns.
            /// </summary>
            static void Postfix(Inventory __instance, int __state)
            {
                if (__state > 0 && __instance != null && _fiHeight != null)
                {
                    _fiHeight.SetValue(__instance, __state);
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "SetHeight")]
        private static class Patch_Inventory_SetHeight_Korumasi
        {
            /// <summary>
            /// Raises the requested height so it covers the highest item at or below row 21; the
            /// result is the greater of the request and that row plus one. Calling SetHeight(4)
            /// with an item at (2, 21) gives 22. Items beyond row 21 are not considered.
            /// </summary>
            static void Prefix(Inventory __instance, ref int height)
            {
                if (__instance == null) return;
                var allItems = __instance.GetAllItems();
                for (int j = 0; j < allItems.Count; j++)
                {
                    var item = allItems[j];
                    if (item != null && item.m_gridPos.y >= height && item.m_gridPos.y <= EquipmentSlotsPlugin.OzelSatirY2)
                    {
                        height = item.m_gridPos.y + 1;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(int), typeof(ItemDrop.ItemData), typeof(bool) })]
        private static class Patch_Inventory_AddItem_Yukleme
        {
            // For an item whose stored row is between 4 and 21, the inventory first grows to
            // include that row and then the position check is skipped, so the item keeps its row.
            // For example, y = 20 with a height of 4 calls SetHeight(21).
            static void Prefix(Inventory __instance, ItemDrop.ItemData itemData, ref bool skipValidPositionCheck)
            {
                if (__instance == null || itemData == null) return;
                int yUzerinde = itemData.m_gridPos.y;
                if (yUzerinde >= 4 && yUzerinde <= EquipmentSlotsPlugin.OzelSatirY2)
                {
                    if (yUzerinde >= __instance.GetHeight()) __instance.SetHeight(yUzerinde + 1);
                    skipValidPositionCheck = true;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Save")]
        private static class Patch_Player_Save
        {
            /// <summary>
            /// Writes the slot tags before the game serializes the inventory, so the saved data
            /// records each panel item's index for YuklemeSonrasiGeriYukle to read.
            /// </summary>
            static void Prefix(Player __instance)
            {
                if (__instance == null) return;
                Inventory inv = __instance.GetInventory();
                if (inv != null)
                {
                    EquipmentSlotsPlugin.SlotEtiketleriniGuncelle(inv);
                    // Ozel satirlar kayda dahil olsun diye yukseklik en az 22 yapilir.
                    if (inv.GetHeight() <= EquipmentSlotsPlugin.OzelSatirY2)
                    {
                        // OzelSatirY + 2 is 22, one more than the last panel row.
                        inv.SetHeight(EquipmentSlotsPlugin.OzelSatirY + 2);
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage), typeof(bool) })]
        private static class Patch_Inventory_Load_Bool
        {
            // Runs the same restore after the Load overload that takes a ZPackage and a bool.
            static void Postfix(Inventory __instance) => EquipmentSlotsPlugin.YuklemeSonrasiGeriYukle(__instance);
        }

        [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage) })]
        private static class Patch_Inventory_Load_Single
        {
            // Runs the restore after the single-argument Load as well; the flag check inside
            // limits it to Player.Load.
            static void Postfix(Inventory __instance) => EquipmentSlotsPlugin.YuklemeSonrasiGeriYukle(__instance);
        }

        [HarmonyPatch(typeof(Player), "Load")]
        private static class Patch_Player_Load
        {
            /// <summary>
            /// Sets the flag before the player's inventory is deserialized, so the Inventory.Load
            /// postfixes inside this call perform the restore.
            /// </summary>
            static void Prefix() { _playerYukleniyor = true; }

            /// <summary>
            /// Order matters: positions are restored first, then panel equipment is equipped again,
            /// then tags are refreshed. The finally block clears the flag even after an early
            /// return or an exception.
            /// </summary>
            static void Postfix(Player __instance)
            {
                try
                {
                    if (__instance == null) return;
                    Inventory inv = __instance.GetInventory();
                    if (inv == null) return;

                    YuklemeSonrasiGeriYukle(inv);

                    var allItems = inv.GetAllItems();
                    for (int j = 0; j < allItems.Count; j++)
                    {
                        var item = allItems[j];
                        if (item == null) continue;
                        int slotIndeks = EquipmentSlotsPlugin.KoordinattanSlotIndeksi(item.m_gridPos);
                        if (slotIndeks >= 0 && EquipmentSlotsPlugin.EkipmanSlotuMu(slotIndeks) && !item.m_equipped)
                        {
                            // Paneldeki ekipman slotlarinda duran esyalari geri tak.
                            __instance.EquipItem(item, false); 
                        }
                    }
                    // Tags are written after equipping because EquipItem can move items between
                    // cells.
                    EquipmentSlotsPlugin.SlotEtiketleriniGuncelle(inv);
                }
                finally
                {
                    _playerYukleniyor = false;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "CreateTombStone")]
        private static class Patch_Player_CreateTombStone
        {
            static void Prefix(Player __instance)
            {
                // Only the local player's inventory is tagged.
                if (__instance != Player.m_localPlayer) return;
                Inventory inv = __instance.GetInventory();
                if (inv == null) return;

                // Olumden once ozel slottaki esyalara slot indeksini etiketle.
                var allItems = inv.GetAllItems();
                for (int i = 0; i < allItems.Count; i++)
                {
                    var item = allItems[i];
                    int slotIdx = EquipmentSlotsPlugin.KoordinattanSlotIndeksi(item.m_gridPos);
                    if (slotIdx < 0) continue;
                    if (item.m_customData == null) item.m_customData = new System.Collections.Generic.Dictionary<string, string>();
                    // Uses a separate key from the save tag, so the grave restore does not depend
                    // on the save-and-load path; the TombStone patch reads this key.
                    item.m_customData["Dorvovik_OzelSlot"] = slotIdx.ToString();
                }
            }
        }

        [HarmonyPatch(typeof(TombStone), "Interact", new Type[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
        private static class Patch_TombStone_Interact
        {
            // After the local player interacts with a grave, returned items that carry the death
            // tag go back to their old cells.
            static void Postfix(Humanoid character)
            {
                Player player = Player.m_localPlayer;
                if (player == null || character != player || !EquipmentSlotsPlugin.ModAktif.Value) return;
                Inventory inv = player.GetInventory();
                if (inv == null) return;

                // Walks a copy of the item list, because equipping inside the loop can change item
                // positions.
                var itemlar = new List<ItemDrop.ItemData>(inv.GetAllItems());
                bool degisti = false;

                for (int i = 0; i < itemlar.Count; i++)
                {
                    var item = itemlar[i];
                    if (item == null || item.m_customData == null) continue;

                    if (item.m_customData.TryGetValue("Dorvovik_OzelSlot", out string kayitliStr) && int.TryParse(kayitliStr, out int slotIdx))
                    {
                        // The tag is removed whether or not the item is restored, so it is used at
                        // most once.
                        item.m_customData.Remove("Dorvovik_OzelSlot");

                        // An item is restored only if its tagged cell is still empty and the item
                        // fits that cell; otherwise it stays where the grave put it.
                        if (slotIdx >= 0 && slotIdx < EquipmentSlotsPlugin.ToplamOzelSlot &&
                            EquipmentSlotsPlugin.SlotEsyasiGetir(inv, slotIdx) == null && EquipmentSlotsPlugin.EsyaSlotaUygunMu(item, slotIdx))
                        {
                            // Esyayi kayitli ozel slotuna geri koy.
                            item.m_gridPos = EquipmentSlotsPlugin.SlotKoordinati(slotIdx);
                            degisti = true;
                            // Equipment cells are also equipped again, and this goes through the
                            // EquipItem patch.
                            if (EquipmentSlotsPlugin.EkipmanSlotuMu(slotIdx)) player.EquipItem(item, false);
                        }
                    }
                }

                // Refreshes once after the loop instead of once per moved item.
                if (degisti) EquipmentSlotsPlugin.EnvanterYenile(inv);
            }
        }
    }
}
