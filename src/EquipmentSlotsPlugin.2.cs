/*
 * Adds twelve fixed inventory cells for the local player in grid rows 20 and 21, below the 8×4
 * bag. They hold helmet, shoulder, chest, legs, utility, trinket, weapon, left-hand item, three
 * potions and ammo. A timer in Update reads the equipped items through reflection and moves newly
 * worn gear into its matching cell, while Harmony prefixes keep the inventory tall enough for
 * those rows, limit empty-slot searches to the bag, and turn shift-clicks and move-clicks into
 * moves between bag and cells. Before a tombstone is made, each cell item is tagged with its slot
 * index, and looting the tombstone puts it back and re-equips it. Hotkeys drink from the potion
 * cells or eat another copy of an active food, and every move ends with EnvanterYenile.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Dorvovik_Core;
using UnityEngine;
using UnityEngine.UI;

namespace ZaldeLio
{
    /// <summary>
    /// Plugin entry point; the dependency attribute makes BepInEx load the core plugin first, which
    /// supplies CorePlugin.AyarEkle and CorePlugin.HerhangiPencereAcikMi used below.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core")]
    public class EquipmentSlotsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in Awake.
        /// </summary>
        public const string ModGUID = "com.dorvovik.equipmentslots";
        public const string ModName = "ZaldeLio";
        public const string ModVersion = "3.1.1";

        /// <summary>
        /// Master switch checked by Update and by most patches, so turning it off hands those calls
        /// back to the game's own logic; the SetHeight and AddItem prefixes do not check it.
        /// </summary>
        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<bool> MiniHudGoster;
        public static ConfigEntry<float> PanelYatayOfset;
        public static ConfigEntry<float> PanelDikeyOfset;
        /// <summary>
        /// Read in Update with GetKeyDown, so holding a key fires its action once per press.
        /// </summary>
        public static ConfigEntry<KeyCode> Iksir1Tusu;
        public static ConfigEntry<KeyCode> Iksir2Tusu;
        public static ConfigEntry<KeyCode> Iksir3Tusu;
        public static ConfigEntry<KeyCode> Yiyecek1Tusu;
        public static ConfigEntry<KeyCode> Yiyecek2Tusu;
        public static ConfigEntry<KeyCode> Yiyecek3Tusu;

        /// <summary>
        /// Rows of the added cells: row 20 holds slots 8–15 and row 21 holds slots 16–19, far below
        /// the four bag rows 0–3 so the two areas never share a cell.
        /// </summary>
        public const int OzelSatirY1 = 20;
        public const int OzelSatirY2 = 21;
        /// <summary>
        /// Equals the length of SlotKoordinatlari and SlotEtiketleri; indices 0–7 are padding so
        /// slot numbers 8–19 index those arrays directly.
        /// </summary>
        public const int ToplamOzelSlot = 20;

        /// <summary>
        /// Slot index to grid cell, for example slot 17 to (1, 21). Entries 0–7 hold (-1,-1) and
        /// are never matched, because SlotKoordinati and KoordinattanSlotBul only use indices 8–19.
        /// </summary>
        public static readonly Vector2i[] SlotKoordinatlari = new Vector2i[]
        {
            new Vector2i(-1, -1), new Vector2i(-1, -1), new Vector2i(-1, -1), new Vector2i(-1, -1),
            new Vector2i(-1, -1), new Vector2i(-1, -1), new Vector2i(-1, -1), new Vector2i(-1, -1),
            new Vector2i(0, OzelSatirY1), new Vector2i(1, OzelSatirY1), new Vector2i(2, OzelSatirY1), new Vector2i(3, OzelSatirY1), // Slot 8-11
            new Vector2i(4, OzelSatirY1), new Vector2i(5, OzelSatirY1), new Vector2i(6, OzelSatirY1), new Vector2i(7, OzelSatirY1), // Slot 12-15
            new Vector2i(0, OzelSatirY2), new Vector2i(1, OzelSatirY2), new Vector2i(2, OzelSatirY2), new Vector2i(3, OzelSatirY2)  // Slot 16-19
        };

        /// <summary>
        /// Labels by slot index, parallel to SlotKoordinatlari; empty strings fill the unused
        /// indices 0–7.
        /// </summary>
        private static readonly string[] SlotEtiketleri = new string[]
        {
            "", "", "", "", "", "", "", "",
            "Kask", "Pelerin", "Zirh", "Bacak", "Kemer", "Bros", "Silah", "Kalkan",
            "Iksir 1", "Iksir 2", "Iksir 3", "Ok"
        };

        /// <summary>
        /// Labels for the three active food entries, indexed 0–2 like the list from
        /// Player.GetFoods.
        /// </summary>
        private static readonly string[] YiyecekEtiketleri = new string[]
        {
            "Yiyecek 1", "Yiyecek 2", "Yiyecek 3"
        };

        /// <summary>
        /// Read-only accessors returning the same ConfigEntry objects as the public fields above.
        /// </summary>
        public static ConfigEntry<KeyCode> Iksir1Tus { get { return Iksir1Tusu; } }
        public static ConfigEntry<KeyCode> Iksir2Tus { get { return Iksir2Tusu; } }
        public static ConfigEntry<KeyCode> Iksir3Tus { get { return Iksir3Tusu; } }
        public static ConfigEntry<KeyCode> Yiyecek1Tus { get { return Yiyecek1Tusu; } }
        public static ConfigEntry<KeyCode> Yiyecek2Tus { get { return Yiyecek2Tusu; } }
        public static ConfigEntry<KeyCode> Yiyecek3Tus { get { return Yiyecek3Tusu; } }

        /// <summary>
        /// Hands out the label array itself, so callers share it with SlotAdiGetir.
        /// </summary>
        public static string[] SlotAdlari { get { return SlotEtiketleri; } }

        /// <summary>
        /// Returns true and the first free bag cell, scanned row by row from (0,0); on a full bag
        /// pos is (-1,-1) and the result is false.
        /// </summary>
        public static bool BosNormalSlotBul(Inventory inv, out Vector2i pos)
        {
            pos = BosCantaSlotuBul(inv);
            return pos.x != -1;
        }

        /// <summary>
        /// Humanoid's equipment fields, looked up by name once; SlotlariSenkronizeEt reads them
        /// with GetValue, and a field that was not found gives null for its entry through the ?.
        /// operator.
        /// </summary>
        private static readonly FieldInfo FieldHelmet = AccessTools.Field(typeof(Humanoid), "m_helmetItem");
        private static readonly FieldInfo FieldChest = AccessTools.Field(typeof(Humanoid), "m_chestItem");
        private static readonly FieldInfo FieldLegs = AccessTools.Field(typeof(Humanoid), "m_legItem");
        private static readonly FieldInfo FieldShoulder = AccessTools.Field(typeof(Humanoid), "m_shoulderItem");
        private static readonly FieldInfo FieldUtility = AccessTools.Field(typeof(Humanoid), "m_utilityItem");
        private static readonly FieldInfo FieldTrinket = AccessTools.Field(typeof(Humanoid), "m_trinketItem");
        private static readonly FieldInfo FieldRight = AccessTools.Field(typeof(Humanoid), "m_rightItem");
        private static readonly FieldInfo FieldLeft = AccessTools.Field(typeof(Humanoid), "m_leftItem");
        private static readonly FieldInfo FieldAmmo = AccessTools.Field(typeof(Humanoid), "m_ammoItem");

        /// <summary>
        /// Last equipped item seen per equipment field, in the same order as the array built in
        /// SlotlariSenkronizeEt; a cell is only touched when the current item differs from this
        /// record.
        /// </summary>
        private static ItemDrop.ItemData[] SonGiyilenler = new ItemDrop.ItemData[9];
        /// <summary>
        /// Time.time of the last sync, used to run SlotlariSenkronizeEt at most once every 0.25
        /// seconds.
        /// </summary>
        private static float SonSlotKontrolZamani = 0f;

        /// <summary>
        /// Binds every config entry, registers each with the core settings panel, then applies the
        /// Harmony patches declared as nested classes here.
        /// </summary>
        private void Awake()
        {
            ModAktif = Config.Bind("Genel", "ModAktif", true, "Ozel ekipman, iksir, yiyecek ve ok slotlarini aktif eder.");
            MiniHudGoster = Config.Bind("Genel", "MiniHudGoster", true, "Ekran altinda mini iksir/yiyecek HUD gosterir.");
            PanelYatayOfset = Config.Bind("Arayuz", "PanelYatayOfset", 0f, "Ekipman paneli yatay kaydirma");
            PanelDikeyOfset = Config.Bind("Arayuz", "PanelDikeyOfset", 0f, "Ekipman paneli dikey kaydirma");

            Iksir1Tusu = Config.Bind("Kisayollar", "Iksir1Tusu", KeyCode.Alpha9, "1. Iksir slotu hizli kullanim tusu");
            Iksir2Tusu = Config.Bind("Kisayollar", "Iksir2Tusu", KeyCode.Alpha0, "2. Iksir slotu hizli kullanim tusu");
            Iksir3Tusu = Config.Bind("Kisayollar", "Iksir3Tusu", KeyCode.Minus, "3. Iksir slotu hizli kullanim tusu");
            Yiyecek1Tusu = Config.Bind("Kisayollar", "Yiyecek1Tusu", KeyCode.Z, "1. Yiyecek slotu hizli yeme tusu");
            Yiyecek2Tusu = Config.Bind("Kisayollar", "Yiyecek2Tusu", KeyCode.X, "2. Yiyecek slotu hizli yeme tusu");
            Yiyecek3Tusu = Config.Bind("Kisayollar", "Yiyecek3Tusu", KeyCode.C, "3. Yiyecek slotu hizli yeme tusu");

            // Core merkezi ayar paneline kaydediliyor:
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Mod Aktif", "Sag tarafta ozel ekipman, iksir, yiyecek ve ok slotlarini acar.", ModAktif);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Mini HUD Goster", "Oyun ekraninda hizli erisim mini HUD gosterir.", MiniHudGoster);
            // The two offsets are registered with -500 and 500 as their bounds.
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Panel Yatay Kaydirma", "Ekipman panelini saga/sola kaydirir.", PanelYatayOfset, -500f, 500f);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Panel Dikey Kaydirma", "Ekipman panelini yukari/asagi kaydirir.", PanelDikeyOfset, -500f, 500f);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Iksir 1 Kisayol Tusu", "Iksir 1 slotundaki iksiri icme tusu.", Iksir1Tusu);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Iksir 2 Kisayol Tusu", "Iksir 2 slotundaki iksiri icme tusu.", Iksir2Tusu);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Iksir 3 Kisayol Tusu", "Iksir 3 slotundaki iksiri icme tusu.", Iksir3Tusu);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Yiyecek 1 Kisayol Tusu", "Yiyecek 1 slotundaki yemegi yeme tusu.", Yiyecek1Tusu);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Yiyecek 2 Kisayol Tusu", "Yiyecek 2 slotundaki yemegi yeme tusu.", Yiyecek2Tusu);
            CorePlugin.AyarEkle("Ozel Ekipman Slotlari", "Yiyecek 3 Kisayol Tusu", "Yiyecek 3 slotundaki yemegi yeme tusu.", Yiyecek3Tusu);

            new Harmony(ModGUID).PatchAll(typeof(EquipmentSlotsPlugin));
        }

        [HarmonyPatch(typeof(Inventory), "SetHeight")]
        private static class Patch_Inventory_SetHeight_Korumasi
        {
            /// <summary>
            /// Raises the requested height to one past the lowest occupied row that falls between
            /// the request and row 21. For example, SetHeight(4) with items at rows 20 and 21 ends
            /// as 22, so the items in the added rows stay inside the grid. Items above the
            /// requested height or below row 21 do not change it, and other inventories are left
            /// alone.
            /// </summary>
            private static void Prefix(Inventory __instance, ref int height)
            {
                if (__instance == null || Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory())
                {
                    return;
                }

                List<ItemDrop.ItemData> esyalar = __instance.GetAllItems();
                for (int i = 0; i < esyalar.Count; i++)
                {
                    ItemDrop.ItemData esya = esyalar[i];
                    if (esya != null && esya.m_gridPos.y >= height && esya.m_gridPos.y <= OzelSatirY2)
                    {
                        height = esya.m_gridPos.y + 1;
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(int), typeof(ItemDrop.ItemData), typeof(bool) })]
        private static class Patch_Inventory_AddItem_Yukleme
        {
            // Items entering any other inventory lose the "Dorvovik_KayitliSlot" custom-data key.
            // For the local player, an item whose stored row is between 4 and 21 grows the grid to
            // reach it and skips the position check, so it keeps its saved cell. For example, row
            // 21 with height 4 calls SetHeight(22), which also passes through the SetHeight
            // prefix.
            private static void Prefix(Inventory __instance, ItemDrop.ItemData itemData, ref bool skipValidPositionCheck)
            {
                if (__instance == null || itemData == null) return;
                if (Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory())
                {
                    if (itemData.m_customData != null && itemData.m_customData.ContainsKey("Dorvovik_KayitliSlot"))
                        itemData.m_customData.Remove("Dorvovik_KayitliSlot");
                    return;
                }

                int sy = itemData.m_gridPos.y;
                if (sy >= 4 && sy <= OzelSatirY2)
                {
                    if (sy >= __instance.GetHeight()) __instance.SetHeight(sy + 1);
                    skipValidPositionCheck = true;
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
        private static class Patch_Inventory_FindEmptySlot
        {
            private static bool Prefix(Inventory __instance, ref Vector2i __result)
            {
                // Replaces the game's search with a bag-only scan, so picked-up or crafted items
                // never land in rows 20–21.
                if (!ModAktif.Value || Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory()) return true;
                __result = BosCantaSlotuBul(__instance);
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), "GetEmptySlots")]
        private static class Patch_Inventory_GetEmptySlots
        {
            /// <summary>
            /// Counts free cells only in the 8×4 bag, so the result is between 0 and 32 whatever
            /// the added rows hold.
            /// </summary>
            private static bool Prefix(Inventory __instance, ref int __result)
            {
                if (!ModAktif.Value || Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory()) return true;
                int bos = 0;
                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        if (__instance.GetItemAt(x, y) == null) bos++;
                    }
                }
                __result = bos;
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), "HaveEmptySlot")]
        private static class Patch_Inventory_HaveEmptySlot
        {
            /// <summary>
            /// Same bag-only scan as FindEmptySlot; true when any of the 32 bag cells is free.
            /// </summary>
            private static bool Prefix(Inventory __instance, ref bool __result)
            {
                if (!ModAktif.Value || Player.m_localPlayer == null || __instance != Player.m_localPlayer.GetInventory()) return true;
                __result = BosCantaSlotuBul(__instance).x != -1;
                return false;
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UseItem")]
        private static class Patch_Humanoid_UseItem
        {
            /// <summary>
            /// Returning false skips the game's UseItem, returning true lets it run unchanged.
            /// </summary>
            private static bool Prefix(Humanoid __instance, Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
            {
                if (!ModAktif.Value || __instance != Player.m_localPlayer) return true;
                if (inventory != __instance.GetInventory() || item == null) return true;

                // An item in a potion cell (16–18) falls through to the game so the potion is
                // drunk; any other cell item goes to the first free bag cell instead of being
                // used.
                if (OzelSlotMu(item.m_gridPos))
                {
                    int slot = KoordinattanSlotBul(item.m_gridPos);
                    if (slot >= 16 && slot <= 18) return true;
                    OzelSlottanCantayaTasi(Player.m_localPlayer, slot, new Vector2i(-1, -1));
                    return false;
                }

                // Shift only counts when the use comes from the inventory GUI. Food (a Consumable
                // with m_food above zero) is eaten at once, and anything else goes to the cell
                // chosen by EsyaIcinUygunSlotBul. The game handles the item when no cell fits or
                // the move fails.
                if (fromInventoryGui && (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    if (item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food > 0f)
                    {
                        YiyecekYe(Player.m_localPlayer, item);
                        return false;
                    }

                    int uygun = EsyaIcinUygunSlotBul(item, inventory);
                    if (uygun != -1 && EsyayiOzelSlotaTasi(Player.m_localPlayer, item, uygun)) return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
        private static class Patch_InventoryGui_OnSelectedItem
        {
            /// <summary>
            /// Same routing as the UseItem prefix for move-clicks on the player's own grid, except
            /// that here items in potion cells are also sent back to the bag; returning false stops
            /// the game's own move.
            /// </summary>
            private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
            {
                if (!ModAktif.Value || Player.m_localPlayer == null) return true;
                Inventory playerInv = Player.m_localPlayer.GetInventory();
                if (grid == null || grid.GetInventory() != playerInv) return true;

                if (mod == InventoryGrid.Modifier.Move && item != null)
                {
                    if (OzelSlotMu(item.m_gridPos))
                    {
                        int slot = KoordinattanSlotBul(item.m_gridPos);
                        OzelSlottanCantayaTasi(Player.m_localPlayer, slot, new Vector2i(-1, -1));
                        return false;
                    }

                    if (item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food > 0f)
                    {
                        YiyecekYe(Player.m_localPlayer, item);
                        return false;
                    }

                    int uygun = EsyaIcinUygunSlotBul(item, playerInv);
                    if (uygun != -1 && EsyayiOzelSlotaTasi(Player.m_localPlayer, item, uygun)) return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Player), "CreateTombStone")]
        private static class Patch_Player_CreateTombStone
        {
            /// <summary>
            /// Runs before the tombstone is made and records each cell item's slot index under
            /// "Dorvovik_OzelSlot" in its custom data, creating the dictionary if it is missing.
            /// </summary>
            private static void Prefix(Player __instance)
            {
                if (!ModAktif.Value || __instance != Player.m_localPlayer) return;
                Inventory inv = __instance.GetInventory();
                if (inv == null) return;

                List<ItemDrop.ItemData> esyalar = inv.GetAllItems();
                for (int i = 0; i < esyalar.Count; i++)
                {
                    ItemDrop.ItemData esya = esyalar[i];
                    if (esya != null && OzelSlotMu(esya.m_gridPos))
                    {
                        int slot = KoordinattanSlotBul(esya.m_gridPos);
                        if (esya.m_customData == null) esya.m_customData = new Dictionary<string, string>();
                        esya.m_customData["Dorvovik_OzelSlot"] = slot.ToString();
                    }
                }
            }
        }

        [HarmonyPatch(typeof(TombStone), "Interact")]
        private static class Patch_TombStone_Interact
        {
            /// <summary>
            /// After the tombstone is looted, tagged items go back to their recorded cell and
            /// equipment slots are equipped again.
            /// </summary>
            private static void Postfix(Humanoid character)
            {
                if (!ModAktif.Value || character != Player.m_localPlayer) return;
                Player localPlayer = Player.m_localPlayer;
                Inventory inv = localPlayer.GetInventory();
                if (inv == null) return;

                // Works on a copy of the item list, so the loop is unaffected if the inventory's
                // list changes while items are placed or equipped.
                List<ItemDrop.ItemData> esyalar = new List<ItemDrop.ItemData>(inv.GetAllItems());
                bool changed = false;

                for (int i = 0; i < esyalar.Count; i++)
                {
                    ItemDrop.ItemData esya = esyalar[i];
                    if (esya == null || esya.m_customData == null) continue;

                    string slotStr;
                    int slot;
                    if (esya.m_customData.TryGetValue("Dorvovik_OzelSlot", out slotStr) && int.TryParse(slotStr, out slot))
                    {
                        // The tag is removed whether or not the item is restored, so a later check
                        // does not act on it again.
                        esya.m_customData.Remove("Dorvovik_OzelSlot");
                        // Rejects tags outside 8–19, and the empty-cell check means the first item
                        // read wins when two carry the same index; an item that is not restored
                        // keeps its current position.
                        if (slot >= 8 && slot <= 19 && SlotEsyasiGetir(inv, slot) == null && EsyaSlotaUygunMu(esya, slot))
                        {
                            esya.m_gridPos = SlotKoordinati(slot);
                            changed = true;
                            if (EkipmanSlotuMu(slot)) localPlayer.EquipItem(esya, false);
                        }
                    }
                }
                // One refresh after all restores rather than one per item.
                if (changed) EnvanterYenile(inv);
            }
        }

        private void Update()
        {
            if (!ModAktif.Value || Player.m_localPlayer == null) return;
            Player player = Player.m_localPlayer;

            // Nothing runs while the player is dead, so sync and hotkeys pause during death.
            if (player.IsDead()) return;

            // Sync runs before the window check below, so it also works while the inventory is
            // open.
            if (Time.time - SonSlotKontrolZamani >= 0.25f)
            {
                SonSlotKontrolZamani = Time.time;
                SlotlariSenkronizeEt(player);
            }

            // Hotkeys are ignored while text input, the map, the inventory or any core window is
            // open, so typing and menus don't trigger them.
            if (TextInput.IsVisible() || Minimap.IsOpen() || InventoryGui.IsVisible() || CorePlugin.HerhangiPencereAcikMi())
                return;

            // Potion keys map to cells 16–18, and food keys map to indices 0–2 of the active food
            // list.
            if (Input.GetKeyDown(Iksir1Tusu.Value)) IksirKullan(player, 16);
            if (Input.GetKeyDown(Iksir2Tusu.Value)) IksirKullan(player, 17);
            if (Input.GetKeyDown(Iksir3Tusu.Value)) IksirKullan(player, 18);
            if (Input.GetKeyDown(Yiyecek1Tusu.Value)) YiyecekKullan(player, 0);
            if (Input.GetKeyDown(Yiyecek2Tusu.Value)) YiyecekKullan(player, 1);
            if (Input.GetKeyDown(Yiyecek3Tusu.Value)) YiyecekKullan(player, 2);
        }

        /// <summary>
        /// Returns "" for indices outside the label array; for 0–7 the label is "" as well.
        /// </summary>
        public static string SlotAdiGetir(int slotIndex)
        {
            if (slotIndex >= 0 && slotIndex < SlotEtiketleri.Length) return SlotEtiketleri[slotIndex];
            return "";
        }

        public static string YiyecekSlotAdiGetir(int yiyecekIndex)
        {
            if (yiyecekIndex >= 0 && yiyecekIndex < YiyecekEtiketleri.Length) return YiyecekEtiketleri[yiyecekIndex];
            return "";
        }

        /// <summary>
        /// Returns (-1,-1) for indices outside 8–19, a position no cell or bag item has.
        /// </summary>
        public static Vector2i SlotKoordinati(int slotIndex)
        {
            if (slotIndex >= 8 && slotIndex < 20) return SlotKoordinatlari[slotIndex];
            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Linear scan over the twelve cells; padding entries are never checked, so (-1,-1) or any
        /// bag position gives -1.
        /// </summary>
        public static int KoordinattanSlotBul(Vector2i pos)
        {
            for (int i = 8; i < 20; i++)
            {
                if (SlotKoordinatlari[i].x == pos.x && SlotKoordinatlari[i].y == pos.y) return i;
            }
            return -1;
        }

        public static bool OzelSlotMu(Vector2i pos)
        {
            return KoordinattanSlotBul(pos) != -1;
        }

        /// <summary>
        /// Slots 8–15 and the ammo slot 19 are equipment; the potion cells 16–18 are not, so
        /// placing an item there never equips it.
        /// </summary>
        public static bool EkipmanSlotuMu(int slotIndex)
        {
            return (slotIndex >= 8 && slotIndex <= 15) || slotIndex == 19;
        }

        /// <summary>
        /// Finds the occupant by comparing every item's m_gridPos with the cell, returning the
        /// first match, or null for an empty cell or an index outside 8–19.
        /// </summary>
        public static ItemDrop.ItemData SlotEsyasiGetir(Inventory inv, int slotIndex)
        {
            if (inv == null || slotIndex < 8 || slotIndex >= 20) return null;
            Vector2i pos = SlotKoordinatlari[slotIndex];
            List<ItemDrop.ItemData> esyalar = inv.GetAllItems();

            for (int i = 0; i < esyalar.Count; i++)
            {
                if (esyalar[i] != null && esyalar[i].m_gridPos.x == pos.x && esyalar[i].m_gridPos.y == pos.y) return esyalar[i];
            }
            return null;
        }

        /// <summary>
        /// Returns the item of the food at that index in the active list; null when the index is
        /// past the list, for example index 2 with only two foods active.
        /// </summary>
        public static ItemDrop.ItemData YiyecekSlottanEsyaGetir(Player player, int yiyecekIndex)
        {
            if (player == null) return null;
            var foods = player.GetFoods();
            if (foods == null || yiyecekIndex < 0 || yiyecekIndex >= foods.Count) return null;

            var food = foods[yiyecekIndex];
            if (food == null || food.m_item == null) return null;

            return food.m_item;
        }

        /// <summary>
        /// Fraction of the food's burn time that is left: burn time 1200 and m_time 300 give 0.25.
        /// The Max(1, …) guard avoids dividing by zero, and Clamp01 keeps the result between 0 and
        /// 1.
        /// </summary>
        public static float YiyecekKalanSureOrani(Player player, int yiyecekIndex)
        {
            if (player == null) return 0f;
            var foods = player.GetFoods();
            if (foods == null || yiyecekIndex < 0 || yiyecekIndex >= foods.Count) return 0f;

            var food = foods[yiyecekIndex];
            if (food == null || food.m_item == null || food.m_item.m_shared == null) return 0f;

            float toplam = Mathf.Max(1f, food.m_item.m_shared.m_foodBurnTime);
            return Mathf.Clamp01(food.m_time / toplam);
        }

        /// <summary>
        /// Remaining time of the active food, never negative; 0 when the index has no food.
        /// </summary>
        public static float YiyecekKalanSaniye(Player player, int yiyecekIndex)
        {
            if (player == null) return 0f;
            var foods = player.GetFoods();
            if (foods == null || yiyecekIndex < 0 || yiyecekIndex >= foods.Count) return 0f;

            var food = foods[yiyecekIndex];
            if (food == null) return 0f;

            return Mathf.Max(0f, food.m_time);
        }

        /// <summary>
        /// Type rules per cell. A trinket is also accepted when its m_name contains "trinket". The
        /// weapon cell takes one- and two-handed weapons, bows, tools and torches. Potion cells
        /// take only consumables with no food value, so food is never put there.
        /// </summary>
        public static bool EsyaSlotaUygunMu(ItemDrop.ItemData item, int slotIndex)
        {
            if (item == null || item.m_shared == null || slotIndex < 8 || slotIndex >= 20) return false;
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;

            switch (slotIndex)
            {
                case 8: return type == ItemDrop.ItemData.ItemType.Helmet;
                case 9: return type == ItemDrop.ItemData.ItemType.Shoulder;
                case 10: return type == ItemDrop.ItemData.ItemType.Chest;
                case 11: return type == ItemDrop.ItemData.ItemType.Legs;
                case 12: return type == ItemDrop.ItemData.ItemType.Utility;
                case 13: return type == ItemDrop.ItemData.ItemType.Trinket || item.m_shared.m_name.ToLower().Contains("trinket");
                case 14: return type == ItemDrop.ItemData.ItemType.OneHandedWeapon || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon || type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.Tool || type == ItemDrop.ItemData.ItemType.Torch;
                case 15: return type == ItemDrop.ItemData.ItemType.Shield;
                case 16: case 17: case 18: return type == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food <= 0f;
                case 19: return type == ItemDrop.ItemData.ItemType.Ammo;
            }
            return false;
        }

        /// <summary>
        /// Picks the target cell by type in the same order as EsyaSlotaUygunMu. Potions prefer a
        /// cell holding the same name that is not full, then an empty one, and otherwise fall back
        /// to 16. For example, with 16 holding a full stack of the same potion and 17 empty, the
        /// result is 17.
        /// </summary>
        public static int EsyaIcinUygunSlotBul(ItemDrop.ItemData item, Inventory inv)
        {
            if (item == null || item.m_shared == null || inv == null) return -1;
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;

            if (type == ItemDrop.ItemData.ItemType.Helmet) return 8;
            if (type == ItemDrop.ItemData.ItemType.Shoulder) return 9;
            if (type == ItemDrop.ItemData.ItemType.Chest) return 10;
            if (type == ItemDrop.ItemData.ItemType.Legs) return 11;
            if (type == ItemDrop.ItemData.ItemType.Utility) return 12;
            if (type == ItemDrop.ItemData.ItemType.Trinket || item.m_shared.m_name.ToLower().Contains("trinket")) return 13;
            if (type == ItemDrop.ItemData.ItemType.OneHandedWeapon || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon || type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.Tool || type == ItemDrop.ItemData.ItemType.Torch) return 14;
            if (type == ItemDrop.ItemData.ItemType.Shield) return 15;
            if (type == ItemDrop.ItemData.ItemType.Ammo) return 19;

            if (type == ItemDrop.ItemData.ItemType.Consumable && item.m_shared.m_food <= 0f)
            {
                for (int i = 16; i <= 18; i++)
                {
                    ItemDrop.ItemData slotluEsya = SlotEsyasiGetir(inv, i);
                    // Matches on name alone; EsyayiOzelSlotaTasi also needs the same quality and
                    // variant before it will stack.
                    if (slotluEsya != null && slotluEsya.m_shared.m_name == item.m_shared.m_name && slotluEsya.m_stack < slotluEsya.m_shared.m_maxStackSize) return i;
                }
                for (int i = 16; i <= 18; i++)
                {
                    if (SlotEsyasiGetir(inv, i) == null) return i;
                }
                return 16;
            }
            return -1;
        }

        /// <summary>
        /// Drinks whatever is in potion cell 16–18; an empty cell does nothing.
        /// </summary>
        public static void IksirKullan(Player player, int slotIndex)
        {
            if (player == null || slotIndex < 16 || slotIndex > 18) return;
            Inventory inv = player.GetInventory();
            ItemDrop.ItemData iksir = SlotEsyasiGetir(inv, slotIndex);
            if (iksir != null)
            {
                player.ConsumeItem(inv, iksir, false);
                EnvanterYenile(inv);
            }
        }

        /// <summary>
        /// Looks up the name of the active food at that index, then eats the first inventory item
        /// with that name and a food value, wherever it sits. The message shows when no copy is
        /// left, and nothing happens when the index has no active food.
        /// </summary>
        public static void YiyecekKullan(Player player, int yiyecekIndex)
        {
            if (player == null || yiyecekIndex < 0 || yiyecekIndex > 2) return;
            Inventory inv = player.GetInventory();
            if (inv == null) return;

            List<Player.Food> foods = player.GetFoods();
            if (foods != null && yiyecekIndex < foods.Count)
            {
                var food = foods[yiyecekIndex];
                if (food != null && food.m_item != null)
                {
                    string yemekAdi = food.m_item.m_shared.m_name;
                    List<ItemDrop.ItemData> esyalar = inv.GetAllItems();
                    for (int i = 0; i < esyalar.Count; i++)
                    {
                        ItemDrop.ItemData esya = esyalar[i];
                        if (esya != null && esya.m_shared != null && esya.m_shared.m_name == yemekAdi && esya.m_shared.m_food > 0f)
                        {
                            player.ConsumeItem(inv, esya, false);
                            EnvanterYenile(inv);
                            return;
                        }
                    }
                    player.Message(MessageHud.MessageType.Center, "Cantada bu yemekten kalmadi!");
                }
            }
        }

        /// <summary>
        /// Moves an item into a cell, stacking onto or swapping with the current occupant; false
        /// only when the item does not fit the cell.
        /// </summary>
        public static bool EsyayiOzelSlotaTasi(Player player, ItemDrop.ItemData item, int hedefSlot)
        {
            if (player == null || item == null || !EsyaSlotaUygunMu(item, hedefSlot)) return false;

            Inventory inv = player.GetInventory();
            Vector2i kaynakPos = item.m_gridPos;
            Vector2i hedefPos = SlotKoordinati(hedefSlot);
            // Already in the target cell: reports success without changing anything.
            if (kaynakPos == hedefPos) return true;

            // Hedef slotta bir eşya var mı?
            ItemDrop.ItemData slotEsya = SlotEsyasiGetir(inv, hedefSlot);
            if (slotEsya != null)
            {
                // Yığılabilir iksir/yiyecek mi?
                if (slotEsya.m_shared.m_name == item.m_shared.m_name && slotEsya.m_quality == item.m_quality && slotEsya.m_variant == item.m_variant && slotEsya.m_stack < slotEsya.m_shared.m_maxStackSize)
                {
                    // Moves as much as fits: max 10, cell holding 7 and item holding 5 moves 3,
                    // leaving 10 in the cell and 2 in the item. A remainder stays where the item
                    // was, and the method returns without placing it.
                    int bosKalan = slotEsya.m_shared.m_maxStackSize - slotEsya.m_stack;
                    int tasinacak = Mathf.Min(bosKalan, item.m_stack);
                    slotEsya.m_stack += tasinacak;
                    item.m_stack -= tasinacak;
                    if (item.m_stack <= 0) inv.RemoveItem(item);
                    EnvanterYenile(inv);
                    return true;
                }
                else
                {
                    // Yığılamıyor — Takas (Swap) yap
                    if (OzelSlotMu(kaynakPos))
                    {
                        // Kaynak de özel slot, hedefteki ile pozisyon değiştir
                        slotEsya.m_gridPos = kaynakPos;
                    }
                    else
                    {
                        int oncekiSlot = KoordinattanSlotBul(slotEsya.m_gridPos);
                        if (oncekiSlot != -1 && EkipmanSlotuMu(oncekiSlot) && slotEsya.m_equipped)
                        {
                            player.UnequipItem(slotEsya, false);
                        }
                        // The occupant takes the bag cell the item came from.
                        slotEsya.m_gridPos = kaynakPos;
                    }
                }
            }

            // Eşyayı hedef özel slota yerleştir
            item.m_gridPos = hedefPos;
            // Only equipment cells equip the item; potions are just placed.
            if (EkipmanSlotuMu(hedefSlot))
            {
                player.EquipItem(item, false);
            }
            EnvanterYenile(inv);
            return true;
        }

        /// <summary>
        /// Eats only food items and returns what ConsumeItem reported; the inventory is refreshed
        /// either way.
        /// </summary>
        public static bool YiyecekYe(Player player, ItemDrop.ItemData item)
        {
            if (player == null || item == null || item.m_shared == null) return false;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable || item.m_shared.m_food <= 0f) return false;

            Inventory inv = player.GetInventory();
            bool yendi = player.ConsumeItem(inv, item, false);
            EnvanterYenile(inv);
            return yendi;
        }

        public static bool OzelSlottanCantayaTasi(Player player, int kaynakSlot, Vector2i hedefCantaPos)
        {
            if (player == null || kaynakSlot < 8 || kaynakSlot >= 20) return false;

            Inventory inv = player.GetInventory();
            ItemDrop.ItemData item = SlotEsyasiGetir(inv, kaynakSlot);
            if (item == null) return false;

            // Any target outside the 8×4 bag, including the (-1,-1) the patches pass, means the
            // first free bag cell; with none free the player sees a message and nothing moves.
            if (hedefCantaPos.x < 0 || hedefCantaPos.x >= 8 || hedefCantaPos.y < 0 || hedefCantaPos.y >= 4)
            {
                hedefCantaPos = BosCantaSlotuBul(inv);
                if (hedefCantaPos.x == -1)
                {
                    player.Message(MessageHud.MessageType.Center, "Cantada bos yer yok!");
                    return false;
                }
            }

            ItemDrop.ItemData slotEsya = inv.GetItemAt(hedefCantaPos.x, hedefCantaPos.y);
            if (slotEsya != null)
            {
                // If the bag occupant fits the source cell, EsyayiOzelSlotaTasi puts it into the
                // cell and moves the cell item onto the occupant's bag cell, which is a swap.
                // Otherwise another free bag cell is used, and the call fails quietly if there is
                // none.
                if (EsyaSlotaUygunMu(slotEsya, kaynakSlot))
                {
                    return EsyayiOzelSlotaTasi(player, slotEsya, kaynakSlot);
                }
                hedefCantaPos = BosCantaSlotuBul(inv);
                if (hedefCantaPos.x == -1) return false;
            }

            // Unequipped before it leaves the cell, so an item placed in the bag is never still
            // worn.
            if (item.m_equipped)
            {
                player.UnequipItem(item, false);
            }

            item.m_gridPos = hedefCantaPos;
            EnvanterYenile(inv);
            return true;
        }

        /// <summary>
        /// Row-major scan of the 8×4 bag only: with (0,0) filled and (1,0) empty the result is
        /// (1,0); a full bag or null inventory gives (-1,-1).
        /// </summary>
        public static Vector2i BosCantaSlotuBul(Inventory inv)
        {
            if (inv == null) return new Vector2i(-1, -1);
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    if (inv.GetItemAt(x, y) == null) return new Vector2i(x, y);
                }
            }
            return new Vector2i(-1, -1);
        }

        /// <summary>
        /// Calls Inventory.Changed through reflection so the game reacts to edits made directly to
        /// m_gridPos and m_stack; the method is looked up on each call, and nothing happens if it
        /// is not found.
        /// </summary>
        public static void EnvanterYenile(Inventory inv)
        {
            if (inv == null) return;
            var method = AccessTools.Method(typeof(Inventory), "Changed", null, null);
            if (method != null) method.Invoke(inv, null);
        }

        private static void SlotlariSenkronizeEt(Player player)
        {
            if (player == null) return;
            Inventory inv = player.GetInventory();
            if (inv == null) return;
            // Makes sure rows 20 and 21 exist before any item is given a position there.
            if (inv.GetHeight() < OzelSatirY2 + 1)
            {
                inv.SetHeight(OzelSatirY2 + 1);
            }

            // Order must match hedefSlotlar and SonGiyilenler: helmet to 8, shoulder to 9, chest
            // to 10, legs to 11, utility to 12, trinket to 13, right hand to 14, left hand to 15
            // whatever its type, ammo to 19.
            ItemDrop.ItemData[] simdikiler = new ItemDrop.ItemData[]
            {
                FieldHelmet?.GetValue(player) as ItemDrop.ItemData,
                FieldShoulder?.GetValue(player) as ItemDrop.ItemData,
                FieldChest?.GetValue(player) as ItemDrop.ItemData,
                FieldLegs?.GetValue(player) as ItemDrop.ItemData,
                FieldUtility?.GetValue(player) as ItemDrop.ItemData,
                FieldTrinket?.GetValue(player) as ItemDrop.ItemData,
                FieldRight?.GetValue(player) as ItemDrop.ItemData,
                FieldLeft?.GetValue(player) as ItemDrop.ItemData,
                FieldAmmo?.GetValue(player) as ItemDrop.ItemData
            };

            int[] hedefSlotlar = new int[] { 8, 9, 10, 11, 12, 13, 14, 15, 19 };
            bool degistiMi = false;

            for (int i = 0; i < simdikiler.Length; i++)
            {
                ItemDrop.ItemData simdiki = simdikiler[i];
                ItemDrop.ItemData onceki = SonGiyilenler[i];
                int hedefSlot = hedefSlotlar[i];

                // Only changes since the last check are handled. Unequipping sets the record to
                // null without moving anything, so the item stays in its cell until moved by hand.
                if (simdiki != onceki)
                {
                    SonGiyilenler[i] = simdiki;
                    // A newly equipped item that already sits in any cell is left where it is.
                    if (simdiki != null && !OzelSlotMu(simdiki.m_gridPos))
                    {
                        Vector2i hedefPos = SlotKoordinati(hedefSlot);
                        ItemDrop.ItemData eskiEsya = SlotEsyasiGetir(inv, hedefSlot);
                        // A different item already in the target cell is moved to the first free
                        // bag cell, or to the new item's old cell when the bag is full, before the
                        // new item takes the cell.
                        if (eskiEsya != null && eskiEsya != simdiki)
                        {
                            Vector2i bosYer = BosCantaSlotuBul(inv);
                            eskiEsya.m_gridPos = bosYer.x != -1 ? bosYer : simdiki.m_gridPos;
                        }
                        simdiki.m_gridPos = hedefPos;
                        degistiMi = true;
                    }
                }
            }
            if (degistiMi) EnvanterYenile(inv);
        }
    }
}
