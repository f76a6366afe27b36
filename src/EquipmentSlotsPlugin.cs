/*
 * Keeps fourteen extra slots as grid cells in two reserved rows, 20 and 21, of the player's own
 * inventory. Harmony patches stop the game from treating those rows as ordinary space. Equip and
 * unequip patches move gear into and out of its slot. Patches on drawing, empty-slot search and
 * height shrink the height to the visible rows only for the length of each call. Each item in a
 * slot carries a custom-data tag with its index, written before save and read back after load, and
 * a second tag written before a tombstone is made drives a timed restore after the grave is
 * looted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Dorvovik_Core;

namespace ZaldeLio
{
    /// <summary>
    /// Plugin entry point; it needs the core plugin, whose CorePlugin.AyarEkle and
    /// CorePlugin.HerhangiPencereAcikMi are used below.
    /// </summary>
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.dorvovik.core", BepInDependency.DependencyFlags.HardDependency)]
    public class EquipmentSlotsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is also the Harmony instance id, so UnpatchAll(ModGUID) in OnDestroy removes only the
        /// patches made here.
        /// </summary>
        public const string ModGUID = "com.dorvovik.equipmentslots";
        public const string ModName = "ZaldeLio";
        public const string ModVersion = "3.1.0"; 

        public static EquipmentSlotsPlugin Instance;
        private Harmony _harmony;

        /// <summary>
        /// ModAktif gates the hotkeys, circlet light, grave restore and the equip, unequip and ammo
        /// patches; the load, save, height, drawing and empty-slot patches run whatever its value.
        /// </summary>
        public static ConfigEntry<bool> ModAktif;
        public static ConfigEntry<bool> MiniHudGoster;
        public static ConfigEntry<float> PanelYatayOfset;
        public static ConfigEntry<float> PanelDikeyOfset;
        /// <summary>
        /// KonumSifirla works as a one-shot button: Update resets both offsets to their defaults
        /// and sets it back to false.
        /// </summary>
        public static ConfigEntry<bool> KonumSifirla;

        // Kisayol ayarlari
        public static ConfigEntry<KeyCode> Iksir1Tus, Iksir2Tus, Iksir3Tus;
        /// <summary>
        /// Each key is read with GetKeyDown in Update; KeyCode.None turns that key off.
        /// </summary>
        public static ConfigEntry<KeyCode> Yiyecek1Tus, Yiyecek2Tus, Yiyecek3Tus;

        /// <summary>
        /// Slot indices 0–7 live on row 20 and 8–13 on row 21, which leaves rows 12–19 as a gap
        /// that the load and refresh code empties of stray items.
        /// </summary>
        public const int OzelSatirY = 20;
        public const int OzelSatirY2 = 21;
        /// <summary>
        /// Index 13 sits at (5, 21) and holds only the Dverger circlet; EkipmanSlotuMu leaves it
        /// out, so load and grave restore never call EquipItem for it.
        /// </summary>
        public const int CircletSlot = 13; // Gizli slot - taci sadece mantikta tutar
        /// <summary>
        /// 8 slots on row 20 plus 6 on row 21; every slot-index range check uses this as its
        /// exclusive upper bound.
        /// </summary>
        public const int ToplamOzelSlot = 14;

        /// <summary>
        /// Slot indexes by name, as SlotAdlari, EkipmanSlotuMu, the hotkeys and the panel use them.
        /// </summary>
        public enum OzelSlot
        {
            Baslik = 0, Gogus = 1, Bacak = 2, Pelerin = 3, Kemer = 4,
            Iksir1 = 5, Iksir2 = 6, Iksir3 = 7, Yiyecek1 = 8, Yiyecek2 = 9, Yiyecek3 = 10,
            Bros = 11, Ok = 12, Fener = 13
        }
        
        /// <summary>
        /// A single shared light object, created on first need and after that only switched on or
        /// off; it is parented to whichever player was local when it was made.
        /// </summary>
        private static GameObject _circletIsikObj;

        /// <summary>
        /// Column is index % 8 and row is 20 + index / 8. Example: slot 12 gives (4, 21) and slot 5
        /// gives (5, 20).
        /// </summary>
        public static Vector2i SlotKoordinati(int slotIndeks)
        {
            return new Vector2i(slotIndeks % 8, OzelSatirY + (slotIndeks / 8));
        }

        /// <summary>
        /// Inverse of SlotKoordinati; any cell outside row 20 columns 0–7 or row 21 columns 0–5
        /// gives -1, which callers read as "not in a special slot". Example: (3, 21) gives 8 + 3 =
        /// 11.
        /// </summary>
        public static int KoordinattanSlotIndeksi(Vector2i pos)
        {
            if (pos.y == OzelSatirY && pos.x >= 0 && pos.x < 8) return pos.x;
            if (pos.y == OzelSatirY2 && pos.x >= 0 && pos.x < 6) return 8 + pos.x;
            return -1;
        }

        /// <summary>
        /// Binds the config values and registers them with the core plugin's settings UI, the
        /// offsets with slider ranges -50..150 and -150..150. It then applies each patch class on
        /// its own.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            ModAktif = Config.Bind("Genel", "ModAktif", true, "Ekipman, Broş, Ok, İksir ve Yiyecek yan envanter panelini etkinleştirir.");
            MiniHudGoster = Config.Bind("Genel", "MiniHudGoster", true, "Envanter kapalıyken sol üstte 1-8 barının yanında hızlı İksir & Yemek barını gösterir.");
            PanelYatayOfset = Config.Bind("Genel", "PanelYatayOfset", 12f, "Ek panelin ana envanter sağ kenarına olan yatay uzaklığı.");
            PanelDikeyOfset = Config.Bind("Genel", "PanelDikeyOfset", 0f, "Ek panelin dikey hizalama ince ayarı.");
            KonumSifirla = Config.Bind("Genel", "KonumSifirla", false, "Panel yatay ve dikey konum ayarlarını varsayılana döndürür.");

            // Kisayol tuslari
            Iksir1Tus = Config.Bind("Kisayollar", "Iksir1Tus", KeyCode.Z, "1. İksir slotu kullanım tuşu.");
            Iksir2Tus = Config.Bind("Kisayollar", "Iksir2Tus", KeyCode.X, "2. İksir slotu kullanım tuşu.");
            Iksir3Tus = Config.Bind("Kisayollar", "Iksir3Tus", KeyCode.C, "3. İksir slotu kullanım tuşu.");
            Yiyecek1Tus = Config.Bind("Kisayollar", "Yiyecek1Tus", KeyCode.V, "1. Yiyecek slotu kullanım tuşu.");
            Yiyecek2Tus = Config.Bind("Kisayollar", "Yiyecek2Tus", KeyCode.B, "2. Yiyecek slotu kullanım tuşu.");
            Yiyecek3Tus = Config.Bind("Kisayollar", "Yiyecek3Tus", KeyCode.N, "3. Yiyecek slotu kullanım tuşu.");

            const string grup = "Ekipman Slotlari";
            CorePlugin.AyarEkle(grup, "Ekipman Paneli Aktif", "Yan ekipman, iksir ve yiyecek panelini acar/kapatir.", ModAktif);
            CorePlugin.AyarEkle(grup, "Hizli Iksir/Yemek Bari", "Sol ustteki 1-8 barinin saginda hizli iksir ve yemek kutularini gosterir.", MiniHudGoster);
            CorePlugin.AyarEkle(grup, "Iksir 1 Tusu", "1. iksir kutusunu kullanma tusu.", Iksir1Tus);
            CorePlugin.AyarEkle(grup, "Iksir 2 Tusu", "2. iksir kutusunu kullanma tusu.", Iksir2Tus);
            CorePlugin.AyarEkle(grup, "Iksir 3 Tusu", "3. iksir kutusunu kullanma tusu.", Iksir3Tus);
            CorePlugin.AyarEkle(grup, "Yiyecek 1 Tusu", "1. yiyecek kutusunu kullanma tusu.", Yiyecek1Tus);
            CorePlugin.AyarEkle(grup, "Yiyecek 2 Tusu", "2. yiyecek kutusunu kullanma tusu.", Yiyecek2Tus);
            CorePlugin.AyarEkle(grup, "Yiyecek 3 Tusu", "3. yiyecek kutusunu kullanma tusu.", Yiyecek3Tus);
            CorePlugin.AyarEkle(grup, "Panel Yatay Konum", "Yan panelin ana envantere yatay uzakligi.", PanelYatayOfset, -50f, 150f);
            CorePlugin.AyarEkle(grup, "Panel Dikey Konum", "Yan panelin dikey ince ayari.", PanelDikeyOfset, -150f, 150f);
            CorePlugin.AyarEkle(grup, "Konum Ayarlarini Sifirla", "Isaretlendiginde panel konumunu baslangic ayarina dondurur.", KonumSifirla);

            // Each patch class goes through GuvenliYamaUygula, so one class that fails to apply
            // logs a warning and the rest still apply.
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
            GuvenliYamaUygula(typeof(Patch_Inventory_AddItem_OkBirlesme));

            // Every nested type of EquipmentSlotsUI that carries a HarmonyPatch attribute is
            // patched the same way; nested types without it are skipped.
            Type[] nested = typeof(EquipmentSlotsUI).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < nested.Length; i++)
            {
                if (nested[i].GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                {
                    GuvenliYamaUygula(nested[i]);
                }
            }
        }

        /// <summary>
        /// Patches one class; any exception from building or applying it is logged with the class
        /// name and swallowed.
        /// </summary>
        private void GuvenliYamaUygula(Type yamaTipi)
        {
            try
            {
                _harmony.CreateClassProcessor(yamaTipi).Patch();
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Yama atlandi ({yamaTipi.Name}): {ex.Message}");
            }
        }

        /// <summary>
        /// For items in a special slot, writes the index under "Dorvovik_KayitliSlot" and creates
        /// the dictionary if it is null. For all other items it removes that key, so the tag always
        /// matches the current cell for YuklemeSonrasiGeriYukle to read back after a load.
        /// </summary>
        public static void SlotEtiketleriniGuncelle(Inventory inv)
        {
            if (inv == null) return;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item == null) continue;
                int slot = KoordinattanSlotIndeksi(item.m_gridPos);
                if (slot >= 0)
                {
                    if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
                    item.m_customData["Dorvovik_KayitliSlot"] = slot.ToString();
                }
                else if (item.m_customData != null && item.m_customData.ContainsKey("Dorvovik_KayitliSlot"))
                {
                    item.m_customData.Remove("Dorvovik_KayitliSlot");
                }
            }
        }

        /// <summary>
        /// Tidies up after any slot change. It pulls items stranded between the last visible row
        /// and row 20 back into the first empty normal cell and refreshes the slot tags. It then
        /// fires the inventory's private m_onChanged callback through reflection and redraws the
        /// side panel when the inventory window is open.
        /// </summary>
        public static void EnvanterYenile(Inventory inv)
        {
            if (inv == null) return;
            int normalAlanEn = GorunurSatirSayisiBul(inv);

            List<ItemDrop.ItemData> itemler = inv.GetAllItems();
            for (int i = 0; i < itemler.Count; i++)
            {
                ItemDrop.ItemData item = itemler[i];
                // Example: with 4 visible rows, an item at (2, 15) is moved while rows 20 and 21
                // are left alone; if no normal cell is free, the item keeps its row.
                if (item != null && item.m_gridPos.y >= normalAlanEn && item.m_gridPos.y < OzelSatirY)
                {
                    Vector2i bos;
                    if (BosNormalSlotBul(inv, out bos)) item.m_gridPos = bos;
                }
            }

            SlotEtiketleriniGuncelle(inv);
            // The field is looked up by name; if it is not found or holds null, the
            // null-conditional calls turn this into a no-op.
            Action onChanged = AccessTools.Field(typeof(Inventory), "m_onChanged")?.GetValue(inv) as Action;
            onChanged?.Invoke();

            if (InventoryGui.IsVisible() && InventoryGui.instance != null)
            {
                EquipmentSlotsUI.SlotlariYenile(InventoryGui.instance);
            }
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(ModGUID);
        }

        /// <summary>
        /// Runs every frame. The circlet light and grave timer run even with menus open. Hotkeys
        /// work only when no game window, chat, console or menu has focus and the player is alive,
        /// not in a cutscene and not teleporting.
        /// </summary>
        private void Update()
        {
            if (KonumSifirla.Value)
            {
                PanelYatayOfset.Value = 12f;
                PanelDikeyOfset.Value = 0f;
                KonumSifirla.Value = false;
                // The panel is rebuilt right away only if the inventory is open; otherwise the new
                // offsets take effect the next time it is built.
                if (InventoryGui.IsVisible() && InventoryGui.instance != null) EquipmentSlotsUI.ArayuzuKurVeyaGuncelle(InventoryGui.instance);
            }

            // Her kare: Circlet ışığını güncelle + mezar geri yükleme sayacı
            Player localPlayer = Player.m_localPlayer;
            if (ModAktif.Value && localPlayer != null && !localPlayer.IsDead())
            {
                CircletIsigiGuncelle(localPlayer);
                // While the timer is positive, the restore is tried again every frame; the timer
                // counts down only while the player is alive.
                if (_mezarGeriYukleSuresi > 0f)
                {
                    _mezarGeriYukleSuresi -= Time.deltaTime;
                    MezarEsyalariniGeriYerlestir(localPlayer);
                }
            }

            // With the mod switched off, a lit circlet light goes out; it comes back when it is on.
            if (!ModAktif.Value && _circletIsikObj != null) _circletIsikObj.SetActive(false);
            if (!ModAktif.Value || CorePlugin.HerhangiPencereAcikMi()) return;

            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || player.InCutscene() || player.IsTeleporting()) return;

            if (InventoryGui.IsVisible() || Minimap.IsOpen() ||
                StoreGui.IsVisible() || TextInput.IsVisible() ||
                (Chat.instance != null && Chat.instance.HasFocus()) ||
                Console.IsVisible() || Menu.IsVisible()) return;

            // The else-if chain uses at most one hotkey per frame, and if two keys go down
            // together the one earlier in the chain wins. The keys map to slots 5–7 for potions
            // and 8–10 for food.
            if (TusBasildi(Iksir1Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Iksir1);
            else if (TusBasildi(Iksir2Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Iksir2);
            else if (TusBasildi(Iksir3Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Iksir3);
            else if (TusBasildi(Yiyecek1Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Yiyecek1);
            else if (TusBasildi(Yiyecek2Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Yiyecek2);
            else if (TusBasildi(Yiyecek3Tus.Value)) OzelSlotKullan(player, (int)OzelSlot.Yiyecek3);
        }

        private static bool TusBasildi(KeyCode tus)
        {
            return tus != KeyCode.None && Input.GetKeyDown(tus);
        }

        /// <summary>
        /// One label per slot index 0–13, in the same order as the cases in EsyaSlotaUygunMu.
        /// </summary>
        public static readonly string[] SlotAdlari = new string[] {
            "Miğfer", "Göğüs", "Bacak", "Pelerin", "Kemer",
            "İksir 1", "İksir 2", "İksir 3", "Yiyecek 1", "Yiyecek 2", "Yiyecek 3",
            "Broş / Takı", "Ok", "Fener"
        };

        /// <summary>
        /// Finds the item in the given special slot and hands it to Player.UseItem; an empty slot
        /// does nothing.
        /// </summary>
        public static void OzelSlotKullan(Player player, int slotIndeks)
        {
            if (player == null) return;
            ItemDrop.ItemData item = SlotEsyasiGetir(player.GetInventory(), slotIndeks);
            if (item != null) player.UseItem(player.GetInventory(), item, false);
        }

        public static bool OzelSlottaMi(ItemDrop.ItemData item)
        {
            return item != null && KoordinattanSlotIndeksi(item.m_gridPos) >= 0;
        }

        /// <summary>
        /// Slots holding worn gear that load and grave restore equip by themselves: 0–4, the
        /// trinket slot 11 and the ammo slot 12. The consumable slots 5–10 and the circlet slot 13
        /// are left out.
        /// </summary>
        public static bool EkipmanSlotuMu(int slotIndeks)
        {
            return (slotIndeks >= (int)OzelSlot.Baslik && slotIndeks <= (int)OzelSlot.Kemer) || slotIndeks == (int)OzelSlot.Bros || slotIndeks == (int)OzelSlot.Ok;
        }

        /// <summary>
        /// Linear search by exact grid cell. It returns null for a null inventory, an index outside
        /// 0–13 or an empty cell, and if two items share a cell the first in GetAllItems order
        /// wins.
        /// </summary>
        public static ItemDrop.ItemData SlotEsyasiGetir(Inventory inv, int slotIndeks)
        {
            if (inv == null || slotIndeks < 0 || slotIndeks >= ToplamOzelSlot) return null;
            Vector2i pos = SlotKoordinati(slotIndeks);
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item != null && item.m_gridPos == pos) return item;
            }
            return null;
        }

        // Dverger Circlet tespiti
        public static bool DvergerCircletMi(ItemDrop.ItemData item)
        {
            if (item == null) return false;
            // The drop prefab name is checked first, then the shared name token.
            if (item.m_dropPrefab != null && item.m_dropPrefab.name == "HelmetDverger") return true;
            return item.m_shared != null && item.m_shared.m_name == "$item_helmet_dverger";
        }

        // Slot 13'teki Circlet varsa gözlere ışık veren sürekli dinamik ışık
        private static void CircletIsigiGuncelle(Player p)
        {
            ItemDrop.ItemData circletItem = SlotEsyasiGetir(p.GetInventory(), CircletSlot);
            bool aktif = circletItem != null && DvergerCircletMi(circletItem);

            if (!aktif)
            {
                if (_circletIsikObj != null) _circletIsikObj.SetActive(false);
                return;
            }

            // Işık objesi oluştur (ilk seferinde)
            if (_circletIsikObj == null)
            {
                _circletIsikObj = new GameObject("Dorvovik_CircletLight");
                _circletIsikObj.transform.SetParent(p.transform, false);
                // Offset in the player's local space, above the origin and a little forward.
                _circletIsikObj.transform.localPosition = new Vector3(0f, 1.75f, 0.25f); // Elf kafasının hizasi
                Light light = _circletIsikObj.AddComponent<Light>();
                light.type = LightType.Spot;
                light.range = 18f;
                light.spotAngle = 68f;
                light.intensity = 1.6f;
                light.color = new Color(1f, 0.93f, 0.80f); // Sıcak elf ışığı
            }

            _circletIsikObj.SetActive(true);
        }

        // Mezardan dönerken equippable eşyaları geri yerleştir
        private static bool _playerYukleniyor = false;
        /// <summary>
        /// Seconds left in the grave restore window; Patch_TombStone_Interact sets it to 15 and
        /// Update counts it down.
        /// </summary>
        private static float _mezarGeriYukleSuresi = 0f;

        /// <summary>
        /// Works in two passes. The first reads the "Dorvovik_OzelSlot" tag written by
        /// Patch_Player_CreateTombStone and puts each item back in that slot if the slot is empty
        /// and the item fits, equipping it for gear slots. The second moves equipped gear still in
        /// the normal grid into its expected slot when that slot is free. EnvanterYenile is called
        /// only if something moved.
        /// </summary>
        private static void MezarEsyalariniGeriYerlestir(Player localPlayer)
        {
            Inventory inv = localPlayer.GetInventory();
            if (inv == null) return;

            // A copy of the list is walked because EquipItem is called inside the loop.
            List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(inv.GetAllItems());
            bool degisti = false;

            // Dorvovik_OzelSlot kaydı olan eşyaları geri konumla
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                string slotStr;
                int slot;
                if (item == null || item.m_customData == null) continue;
                if (!item.m_customData.TryGetValue("Dorvovik_OzelSlot", out slotStr)) continue;
                if (!int.TryParse(slotStr, out slot)) continue;

                // The tag is removed before the range, occupancy and fit checks, so each tag gets
                // exactly one try. An item whose slot is taken stays where looting put it, and its
                // tag is gone on later frames.
                item.m_customData.Remove("Dorvovik_OzelSlot");
                if (slot < 0 || slot >= ToplamOzelSlot) continue;
                if (SlotEsyasiGetir(inv, slot) != null) continue; // slot dolu
                if (!EsyaSlotaUygunMu(item, slot)) continue;

                item.m_gridPos = SlotKoordinati(slot);
                degisti = true;

                // Ekipman slotu ise otomatik giydir
                if (EkipmanSlotuMu(slot))
                {
                    // _playerYukleniyor is false here, so the equip postfix finds the item already
                    // placed and runs its refresh.
                    localPlayer.EquipItem(item, false);
                }
            }

            // Dorvovik_OzelSlot kaydı olmayan ama equipped olabilecek eşyaları düzelt
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                // Backpacks, circlets and items already in a special slot are skipped.
                if (item == null || !item.m_equipped || CantaMi(item) || DvergerCircletMi(item) || OzelSlottaMi(item)) continue;
                int expectedSlot = EkipmanIcinSlotBul(item);
                // Ammo (slot 12) is left out of this pass, so equipped ammo with no tag stays in
                // the normal grid.
                if (expectedSlot >= 0 && EkipmanSlotuMu(expectedSlot) && expectedSlot != (int)OzelSlot.Ok)
                {
                    if (SlotEsyasiGetir(inv, expectedSlot) == null)
                    {
                        item.m_gridPos = SlotKoordinati(expectedSlot);
                        degisti = true;
                    }
                }
            }

            if (degisti) EnvanterYenile(inv);
        }

        /// <summary>
        /// Spots backpacks by substrings of the lower-cased shared name or drop prefab name, and
        /// returns false when shared data is null. Backpacks are kept out of every special slot and
        /// instead widen the visible rows in GorunurSatirSayisiBul.
        /// </summary>
        public static bool CantaMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            string name = item.m_shared.m_name ?? "";
            string drop = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
            string lcName = name.ToLowerInvariant();
            string lcDrop = drop.ToLowerInvariant();
            return lcName.Contains("backpack") || lcName.Contains("çanta") || lcName.Contains("canta") || lcName.Contains("heybe") || 
                   lcDrop.Contains("backpack") || lcDrop.Contains("dorvovik_backpack") || lcDrop.Contains("dorvovik_bp");
        }

        // Broş / Takı özel slot 11 için item tespiti
        public static bool BrosVeyaTakiMi(ItemDrop.ItemData item)
        {
            // Tests run in order: the item-type enum name, then substrings of the name and prefab,
            // then the Utility type. Because of the last test, any Utility item also counts as a
            // slot 11 item.
            if (item == null || item.m_shared == null || CantaMi(item)) return false;
            string typeName = item.m_shared.m_itemType.ToString().ToLowerInvariant();
            if (typeName.Contains("trinket") || typeName.Contains("ring") || typeName.Contains("amulet")) return true;
            string name = (item.m_shared.m_name ?? "").ToLowerInvariant();
            string drop = item.m_dropPrefab != null ? item.m_dropPrefab.name.ToLowerInvariant() : "";
            if (name.Contains("brooch") || name.Contains("broş") || name.Contains("bros") || name.Contains("necklace") ||
                name.Contains("ring") || name.Contains("trinket") || name.Contains("charm") || name.Contains("talisman") ||
                drop.Contains("brooch") || drop.Contains("trinket") || drop.Contains("ring")) return true;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility) return true;
            return false;
        }

        // Eşyanın o slota uygun olup olmadığını kontrol et
        public static bool EsyaSlotaUygunMu(ItemDrop.ItemData item, int slotIndeks)
        {
            // Backpacks never fit. Helmets fit slot 0 unless they are the circlet, which fits only
            // slot 13, and potion and food slots are told apart by IksirMi and YiyecekMi. Any
            // index outside 0–13 gives false.
            if (item == null || item.m_shared == null || CantaMi(item)) return false;
            var t = item.m_shared.m_itemType;
            switch ((OzelSlot)slotIndeks)
            {
                case OzelSlot.Baslik: return t == ItemDrop.ItemData.ItemType.Helmet && !DvergerCircletMi(item);
                case OzelSlot.Fener: return DvergerCircletMi(item);
                case OzelSlot.Gogus: return t == ItemDrop.ItemData.ItemType.Chest;
                case OzelSlot.Bacak: return t == ItemDrop.ItemData.ItemType.Legs;
                case OzelSlot.Pelerin: return t == ItemDrop.ItemData.ItemType.Shoulder;
                case OzelSlot.Kemer: return t == ItemDrop.ItemData.ItemType.Utility;
                case OzelSlot.Iksir1: case OzelSlot.Iksir2: case OzelSlot.Iksir3: return IksirMi(item);
                case OzelSlot.Yiyecek1: case OzelSlot.Yiyecek2: case OzelSlot.Yiyecek3: return YiyecekMi(item);
                case OzelSlot.Bros: return BrosVeyaTakiMi(item);
                case OzelSlot.Ok: return t == ItemDrop.ItemData.ItemType.Ammo;
                default: return false;
            }
        }

        /// <summary>
        /// A consumable counts as a potion when m_food, m_foodStamina and m_foodEitr are all zero.
        /// YiyecekMi is its exact complement among consumables, so no consumable fits both groups.
        /// </summary>
        public static bool IksirMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
            bool isFood = (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f);
            if (isFood) return false;
            return true;
        }

        public static bool YiyecekMi(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
            return (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f || item.m_shared.m_foodEitr > 0f);
        }

        /// <summary>
        /// Chooses the special slot an equipped item should move to, or -1. The enum-name test runs
        /// before the switch, so a type named like a trinket, ring or amulet goes to 11. Types not
        /// in the switch fall back to the name-based BrosVeyaTakiMi test.
        /// </summary>
        public static int EkipmanIcinSlotBul(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || CantaMi(item)) return -1;
            string typeName = item.m_shared.m_itemType.ToString().ToLowerInvariant();
            if (typeName.Contains("trinket") || typeName.Contains("ring") || typeName.Contains("amulet")) return (int)OzelSlot.Bros;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                    return DvergerCircletMi(item) ? CircletSlot : (int)OzelSlot.Baslik;
                case ItemDrop.ItemData.ItemType.Chest: return (int)OzelSlot.Gogus;
                case ItemDrop.ItemData.ItemType.Legs: return (int)OzelSlot.Bacak;
                case ItemDrop.ItemData.ItemType.Shoulder: return (int)OzelSlot.Pelerin;
                case ItemDrop.ItemData.ItemType.Utility:
                {
                    Player p = Player.m_localPlayer;
                    // Example: with another utility item already in slot 4 and slot 11 empty, a
                    // second utility item goes to 11; the item in slot 4 itself stays there. With
                    // both full it returns 4, and the equip postfix swaps out slot 4's occupant.
                    if (p != null && SlotEsyasiGetir(p.GetInventory(), (int)OzelSlot.Kemer) is ItemDrop.ItemData slot4Esya && slot4Esya != item && SlotEsyasiGetir(p.GetInventory(), (int)OzelSlot.Bros) == null)
                        return (int)OzelSlot.Bros;
                    return (int)OzelSlot.Kemer;
                }
                case ItemDrop.ItemData.ItemType.Ammo: return (int)OzelSlot.Ok;
            }
            if (BrosVeyaTakiMi(item)) return (int)OzelSlot.Bros;
            return -1;
        }

        /// <summary>
        /// Counts the normal rows. The count starts at 4 and rises to one past the lowest-placed
        /// item in rows 4–11, and to 4 + N for an equipped backpack whose prefab is
        /// "Dorvovik_Backpack_LvN". Example: items down to row 5 and an equipped Lv3 pack give
        /// max(6, 7) = 7; items on row 12 and beyond never count.
        /// </summary>
        public static int GorunurSatirSayisiBul(Inventory inv)
        {
            int normalAlanEn = 4;
            if (inv == null) return normalAlanEn;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item == null) continue;
                // The bound only rises as items are seen, so the result is the highest such row +
                // 1 whatever the item order.
                if (item.m_gridPos.y >= normalAlanEn && item.m_gridPos.y < 12) normalAlanEn = item.m_gridPos.y + 1;
                if (item.m_equipped && CantaMi(item))
                {
                    string drop = item.m_dropPrefab != null ? item.m_dropPrefab.name : "";
                    // Example: "Dorvovik_Backpack_Lv2" gives 6 rows; anything other than a number
                    // after the prefix is ignored.
                    if (drop.StartsWith("Dorvovik_Backpack_Lv") && int.TryParse(drop.Replace("Dorvovik_Backpack_Lv", ""), out int lv))
                        normalAlanEn = Mathf.Max(normalAlanEn, 4 + lv);
                }
            }
            return normalAlanEn;
        }

        /// <summary>
        /// Scans the visible rows from the top, left to right across a fixed width of 8. It returns
        /// false with (-1, -1) when every cell is taken.
        /// </summary>
        public static bool BosNormalSlotBul(Inventory inv, out Vector2i bosKonum)
        {
            bosKonum = new Vector2i(-1, -1);
            if (inv == null) return false;
            int width = 8;
            int normalAlanEn = GorunurSatirSayisiBul(inv);
            for (int y = 0; y < normalAlanEn; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (inv.GetItemAt(x, y) == null) { bosKonum = new Vector2i(x, y); return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs after the player's Inventory.Load, which comes within Player.Load; the loads of
        /// chests and graves are left alone. Tagged items go straight back to their slot, and
        /// untagged items in gap rows 12–19 move to the first empty normal cell. The height is then
        /// set to one past the highest occupied row up to 21, with 4 as the minimum, so any filled
        /// slot on row 21 gives 22.
        /// </summary>
        private static void YuklemeSonrasiGeriYukle(Inventory inv)
        {
            if (inv == null || !_playerYukleniyor) return;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            int enYuksekY = 3;
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item == null) continue;
                string saved;
                int slotIndex;
                Vector2i bos;
                // A tag that is not a number or lies outside 0–13 is ignored, and the item falls
                // through to the gap-row check.
                if (item.m_customData != null && item.m_customData.TryGetValue("Dorvovik_KayitliSlot", out saved) && int.TryParse(saved, out slotIndex) && slotIndex >= 0 && slotIndex < ToplamOzelSlot)
                {
                    item.m_gridPos = SlotKoordinati(slotIndex);
                }
                else if (item.m_gridPos.y >= 12 && item.m_gridPos.y < OzelSatirY && BosNormalSlotBul(inv, out bos)) item.m_gridPos = bos;
                if (item.m_gridPos.y > enYuksekY && item.m_gridPos.y <= OzelSatirY2)
                    enYuksekY = item.m_gridPos.y;
            }
            // SetHeight is itself patched by Patch_Inventory_SetHeight_Korumasi, which can only
            // raise this value.
            inv.SetHeight(Mathf.Max(4, enYuksekY + 1));
        }

        /// <summary>
        /// Acts only for the local player, or for any player while no local player exists.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), "EquipItem")]
        private static class Patch_Humanoid_EquipItem
        {
            /// <summary>
            /// For the circlet the game's own equip is skipped, with true returned as the result.
            /// If it already sits in slot 13, it moves to the first free normal cell. Otherwise it
            /// moves into slot 13, and the item there goes to the circlet's old cell when that is
            /// an empty normal cell, else to the first free one.
            /// </summary>
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!ModAktif.Value || !DvergerCircletMi(item)) return true;
                Player p = __instance as Player;
                if (p == null || (Player.m_localPlayer != null && p != Player.m_localPlayer)) return true;
                Inventory inv = p.GetInventory();
                if (inv == null) return true;

                Vector2i circletPos = SlotKoordinati(CircletSlot);
                if (item.m_gridPos == circletPos)
                {
                    Vector2i bosNormal;
                    if (BosNormalSlotBul(inv, out bosNormal)) item.m_gridPos = bosNormal;
                }
                else
                {
                    Vector2i eskiPos = item.m_gridPos;
                    ItemDrop.ItemData mevcut = SlotEsyasiGetir(inv, CircletSlot);
                    item.m_gridPos = circletPos;
                    if (mevcut != null && mevcut != item)
                    {
                        if (eskiPos.y >= 0 && eskiPos.y < 12 && eskiPos.x < 8 && inv.GetItemAt(eskiPos.x, eskiPos.y) == null)
                            mevcut.m_gridPos = eskiPos;
                        else
                        {
                            Vector2i bosNormal;
                            if (BosNormalSlotBul(inv, out bosNormal)) mevcut.m_gridPos = bosNormal;
                        }
                    }
                }

                // During Player.Load the refresh is skipped; Patch_Player_Load does its own
                // tagging at the end.
                if (!_playerYukleniyor) EnvanterYenile(inv);
                __result = true;
                return false;
            }

            /// <summary>
            /// After a successful equip of anything but a backpack or the circlet (the prefix places
            /// that one, and Harmony runs this postfix even when the prefix skips the equip), moves
            /// the item into the slot from EkipmanIcinSlotBul. The previous occupant goes back to the item's old cell if
            /// that is an empty normal cell (row below 12, column below 8), else to the first free
            /// normal cell. Example: equipping a chest piece from (3, 1) while (1, 20) holds
            /// another chest piece puts the old one at (3, 1).
            /// </summary>
            private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                if (!__result || !ModAktif.Value || CantaMi(item) || DvergerCircletMi(item)) return;

                Player player = __instance as Player;
                if (player == null || (Player.m_localPlayer != null && player != Player.m_localPlayer)) return;

                int targetSlot = EkipmanIcinSlotBul(item);
                if (targetSlot < 0) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;

                Vector2i targetPos = SlotKoordinati(targetSlot);
                if (item.m_gridPos == targetPos)
                {
                    if (!_playerYukleniyor) EnvanterYenile(inv);
                    return;
                }

                Vector2i sourcePos = item.m_gridPos;
                ItemDrop.ItemData mevcut = SlotEsyasiGetir(inv, targetSlot);
                item.m_gridPos = targetPos;

                if (mevcut != null && mevcut != item)
                {
                    if (sourcePos.y >= 0 && sourcePos.y < 12 && sourcePos.x < 8 && inv.GetItemAt(sourcePos.x, sourcePos.y) == null)
                        mevcut.m_gridPos = sourcePos;
                    else
                    {
                        Vector2i bosNormal;
                        if (BosNormalSlotBul(inv, out bosNormal)) mevcut.m_gridPos = bosNormal;
                    }
                }
                if (!_playerYukleniyor) EnvanterYenile(inv);
            }
        }

        [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
        private static class Patch_Humanoid_UnequipItem
        {
            /// <summary>
            /// When a worn item in a special slot is taken off, it moves to the first free normal
            /// cell; if none is free it stays in the slot. This is skipped during player load.
            /// </summary>
            private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects)
            {
                if (!ModAktif.Value || item == null || _playerYukleniyor) return;
                Player player = __instance as Player;
                if (player == null || (Player.m_localPlayer != null && player != Player.m_localPlayer) || !OzelSlottaMi(item)) return;

                Inventory inv = player.GetInventory();
                Vector2i bosNormal;
                if (inv != null && BosNormalSlotBul(inv, out bosNormal))
                {
                    item.m_gridPos = bosNormal;
                    EnvanterYenile(inv);
                }
            }
        }

        /// <summary>
        /// Draws the player's grid with only the visible rows. If the real height is above 12,
        /// m_height is set to GorunurSatirSayisiBul for the call and restored in the postfix
        /// through __state, where -1 means nothing was changed.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGrid), "UpdateInventory")]
        private static class Patch_InventoryGrid_UpdateInventory
        {
            /// <summary>
            /// Reflection handle to the private m_height field; if it is null, both prefix and
            /// postfix do nothing.
            /// </summary>
            private static readonly FieldInfo _fiHeight = AccessTools.Field(typeof(Inventory), "m_height");

            private static void Prefix(InventoryGrid __instance, Inventory inventory, out int __state)
            {
                __state = -1;
                if (inventory == null || _fiHeight == null) return;
                if (Player.m_localPlayer == null || inventory != Player.m_localPlayer.GetInventory()) return;
                int actual = inventory.GetHeight();
                // Heights of 12 or less hold only normal rows and are left alone.
                if (actual <= 12) return;

                __state = actual;
                _fiHeight.SetValue(inventory, GorunurSatirSayisiBul(inventory));
            }

            private static void Postfix(Inventory inventory, int __state)
            {
                if (__state > 0 && inventory != null && _fiHeight != null)
                    _fiHeight.SetValue(inventory, __state);
            }
        }

        /// <summary>
        /// Applies the same temporary height shrink around every instance overload named
        /// FindEmptySlot or HaveEmptySlot, so those calls search only the visible rows.
        /// </summary>
        [HarmonyPatch]
        private static class Patch_Inventory_BosSlotKorumasi
        {
            static IEnumerable<MethodBase> TargetMethods()
            {
                MethodInfo[] metotlar = typeof(Inventory).GetMethods(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                for (int i = 0; i < metotlar.Length; i++)
                {
                    string ad = metotlar[i].Name;
                    if (ad == "FindEmptySlot" || ad == "HaveEmptySlot")
                        yield return metotlar[i];
                }
            }

            private static readonly FieldInfo _fiHeight =
                AccessTools.Field(typeof(Inventory), "m_height");

            private static void Prefix(Inventory __instance, out int __state)
            {
                __state = -1;
                if (__instance == null || _fiHeight == null) return;
                if (Player.m_localPlayer == null ||
                    __instance != Player.m_localPlayer.GetInventory()) return;

                int gercek = __instance.GetHeight();
                if (gercek <= 12) return;

                // Sadece normal satırları dön, böylece özel slot satırları boş slot olarak seçilmez.
                __state = gercek;
                _fiHeight.SetValue(__instance, GorunurSatirSayisiBul(__instance));
            }

            private static void Postfix(Inventory __instance, int __state)
            {
                if (__state > 0 && __instance != null && _fiHeight != null)
                    _fiHeight.SetValue(__instance, __state);
            }
        }

        [HarmonyPatch(typeof(Inventory), "SetHeight")]
        private static class Patch_Inventory_SetHeight_Korumasi
        {
            /// <summary>
            /// Raises any requested height so it still covers every item up to row 21; items beyond
            /// row 21 are not considered. Example: SetHeight(4) with an item at (5, 21) becomes 22.
            /// </summary>
            private static void Prefix(Inventory __instance, ref int height)
            {
                if (__instance == null) return;
                List<ItemDrop.ItemData> items = __instance.GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    ItemDrop.ItemData item = items[i];
                    if (item != null && item.m_gridPos.y >= height && item.m_gridPos.y <= OzelSatirY2)
                        height = item.m_gridPos.y + 1;
                }
            }
        }

        /// <summary>
        /// For the AddItem overload taking (int, item, bool): when the item's stored row is 4–21,
        /// the inventory first grows to include that row and the position check is skipped, so the
        /// item keeps its stored cell.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(int), typeof(ItemDrop.ItemData), typeof(bool) })]
        private static class Patch_Inventory_AddItem_Yukleme
        {
            private static void Prefix(Inventory __instance, ItemDrop.ItemData itemData, ref bool skipValidPositionCheck)
            {
                if (__instance == null || itemData == null) return;
                int satir = itemData.m_gridPos.y;
                if (satir >= 4 && satir <= OzelSatirY2)
                {
                    if (satir >= __instance.GetHeight())
                        __instance.SetHeight(satir + 1);
                    skipValidPositionCheck = true;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "Save")]
        private static class Patch_Player_Save
        {
            /// <summary>
            /// Before saving, refreshes the slot tags and grows the inventory to at least 22 rows,
            /// so the height covers rows 20 and 21 during the save.
            /// </summary>
            private static void Prefix(Player __instance)
            {
                if (__instance == null) return;
                Inventory inv = __instance.GetInventory();
                if (inv == null) return;
                SlotEtiketleriniGuncelle(inv);
                // Envanter yüksekliğini en az 22 yap; boş satırları da kaydet
                if (inv.GetHeight() <= OzelSatirY2)
                    inv.SetHeight(OzelSatirY2 + 1);
            }
        }

        /// <summary>
        /// Both Load overloads restore slots the same way through YuklemeSonrasiGeriYukle.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage), typeof(bool) })]
        private static class Patch_Inventory_Load_Bool
        {
            private static void Postfix(Inventory __instance)
            {
                YuklemeSonrasiGeriYukle(__instance);
            }
        }

        [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage) })]
        private static class Patch_Inventory_Load_Single
        {
            private static void Postfix(Inventory __instance)
            {
                YuklemeSonrasiGeriYukle(__instance);
            }
        }

        /// <summary>
        /// The prefix sets _playerYukleniyor so the equip and unequip patches skip their refresh
        /// while the player loads. The postfix places tagged items, equips any unworn item sitting
        /// in a gear slot and retags. It clears the flag in finally even if something throws.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Load")]
        private static class Patch_Player_Load
        {
            private static void Prefix()
            {
                _playerYukleniyor = true;
            }

            private static void Postfix(Player __instance)
            {
                try
                {
                    if (__instance == null) return;
                    Inventory inv = __instance.GetInventory();
                    if (inv == null) return;
                    YuklemeSonrasiGeriYukle(inv);
                    // Ekipman slotlarındaki giyilmemiş eşyaları giydir
                    List<ItemDrop.ItemData> loadedItems = inv.GetAllItems();
                    for (int i = 0; i < loadedItems.Count; i++)
                    {
                        ItemDrop.ItemData item = loadedItems[i];
                        if (item == null) continue;
                        int slotIdx = KoordinattanSlotIndeksi(item.m_gridPos);
                        if (slotIdx >= 0 && EkipmanSlotuMu(slotIdx) && !item.m_equipped)
                        {
                            // With the flag still set, the equip patches may move items but do not
                            // call EnvanterYenile.
                            __instance.EquipItem(item, false);
                        }
                    }
                    // Slot etiketlerini güncelle
                    SlotEtiketleriniGuncelle(inv);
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
            /// <summary>
            /// Before the grave is made, tags each special-slot item with "Dorvovik_OzelSlot" and
            /// its index, which MezarEsyalariniGeriYerlestir reads and removes after looting.
            /// </summary>
            private static void Prefix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;
                Inventory inv = __instance.GetInventory();
                if (inv == null) return;
                List<ItemDrop.ItemData> items = inv.GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    ItemDrop.ItemData item = items[i];
                    int slot = KoordinattanSlotIndeksi(item.m_gridPos);
                    if (slot >= 0)
                    {
                        // Mezar oluşmadan önce özel slot bilgisini kaydet
                        if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
                        item.m_customData["Dorvovik_OzelSlot"] = slot.ToString();
                    }
                }
            }
        }

        [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(ItemDrop.ItemData) })]
        private static class Patch_Inventory_AddItem_OkBirlesme
        {
            // Eklenen ok, ok slotundaki aynı oka yığılır
            private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!ModAktif.Value || item == null || item.m_shared == null || Player.m_localPlayer == null) return true;
                if (__instance != Player.m_localPlayer.GetInventory() || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Ammo) return true;

                ItemDrop.ItemData mevcut = SlotEsyasiGetir(__instance, (int)OzelSlot.Ok);
                if (mevcut == null || mevcut == item || mevcut.m_shared.m_name != item.m_shared.m_name ||
                    mevcut.m_quality != item.m_quality || mevcut.m_variant != item.m_variant) return true;

                int bosYer = mevcut.m_shared.m_maxStackSize - mevcut.m_stack;
                // A full or overfull slot stack leaves the add to the game.
                if (bosYer <= 0) return true;

                int aktarilan = Mathf.Min(bosYer, item.m_stack);
                mevcut.m_stack += aktarilan;
                item.m_stack -= aktarilan;
                EnvanterYenile(__instance);

                // A fully absorbed stack skips the original AddItem with true as the result; a
                // partly absorbed one goes on into it with its reduced count.
                if (item.m_stack <= 0)
                {
                    __result = true;
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(TombStone), "Interact", new Type[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
        private static class Patch_TombStone_Interact
        {
            // After the local player interacts with a tombstone, opens a 15-second window and
            // restores at once. Update keeps retrying for the rest of the window, so items that
            // reach the inventory after this call are placed too.
            private static void Postfix(Humanoid character)
            {
                Player localPlayer = Player.m_localPlayer;
                if (localPlayer == null || character != localPlayer || !ModAktif.Value) return;
                // Mezardan dönüşten ~15 saniye boyunca zorla geri yerleştir
                _mezarGeriYukleSuresi = 15f;
                MezarEsyalariniGeriYerlestir(localPlayer);
            }
        }
    }
}
