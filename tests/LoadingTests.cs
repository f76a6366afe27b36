/*
 * Checks plug-in start-up and shutdown. Awake binds the config entries with their defaults, and
 * registers eleven of them in the core settings list under the group "Ekipman Slotlari". Only the
 * two panel offsets get a range. Each listed game method gets a Harmony patch owned by ModGUID.
 * Destroying the plug-in removes every patch it owns.
 */
using System.Linq;
using System.Reflection;
using Dorvovik_Core;
using HarmonyLib;
using UnityEngine;
using Xunit;
using ZaldeLio;

namespace EquipmentSlots.Tests
{
    public class LoadingTests : ModTest
    {
        /// <summary>
        /// The game methods the mod must patch. Overloaded AddItem and Load are given with
        /// parameter types so AccessTools.Method picks the intended overload.
        /// </summary>
        private static readonly MethodBase[] Hedefler =
        {
            AccessTools.Method(typeof(Humanoid), "EquipItem"), AccessTools.Method(typeof(Humanoid), "UnequipItem"),
            AccessTools.Method(typeof(InventoryGrid), "UpdateInventory"), AccessTools.Method(typeof(InventoryGrid), "GetElement"),
            AccessTools.Method(typeof(Inventory), "FindEmptySlot"), AccessTools.Method(typeof(Inventory), "HaveEmptySlot"),
            AccessTools.Method(typeof(Inventory), "SetHeight"),
            AccessTools.Method(typeof(Inventory), "AddItem", new[] { typeof(ItemDrop.ItemData) }),
            AccessTools.Method(typeof(Inventory), "AddItem", new[] { typeof(int), typeof(ItemDrop.ItemData), typeof(bool) }),
            AccessTools.Method(typeof(Inventory), "Load", new[] { typeof(ZPackage) }),
            AccessTools.Method(typeof(Inventory), "Load", new[] { typeof(ZPackage), typeof(bool) }),
            AccessTools.Method(typeof(Player), "Save"), AccessTools.Method(typeof(Player), "Load"),
            AccessTools.Method(typeof(Player), "CreateTombStone"), AccessTools.Method(typeof(TombStone), "Interact"),
            AccessTools.Method(typeof(InventoryGui), "Show"), AccessTools.Method(typeof(Hud), "Update")
        };

        [Fact]
        public void Awake_BindsDefaults_RegistersThemWithRanges_AndAppliesEveryPatch()
        {
            Assert.True(EquipmentSlotsPlugin.ModAktif.Value && EquipmentSlotsPlugin.MiniHudGoster.Value);
            // Defaults: horizontal offset 12, vertical offset 0, reset switch off.
            Assert.Equal((12f, 0f, false), (EquipmentSlotsPlugin.PanelYatayOfset.Value, EquipmentSlotsPlugin.PanelDikeyOfset.Value, EquipmentSlotsPlugin.KonumSifirla.Value));
            Assert.Equal(new[] { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N }, new[] {
                EquipmentSlotsPlugin.Iksir1Tus.Value, EquipmentSlotsPlugin.Iksir2Tus.Value, EquipmentSlotsPlugin.Iksir3Tus.Value,
                EquipmentSlotsPlugin.Yiyecek1Tus.Value, EquipmentSlotsPlugin.Yiyecek2Tus.Value, EquipmentSlotsPlugin.Yiyecek3Tus.Value });

            // Only entries in this group are counted, so the count of 11 covers this mod's
            // settings alone.
            CorePlugin.Ayar[] ayarlar = CorePlugin.Ayarlar.Where(a => a.Grup == "Ekipman Slotlari").ToArray();
            Assert.Equal(11, ayarlar.Length);
            Assert.Same(EquipmentSlotsPlugin.ModAktif, ayarlar.Single(a => a.Ad == "Ekipman Paneli Aktif").Giris);
            CorePlugin.Ayar yatay = ayarlar.Single(a => a.Ad == "Panel Yatay Konum"), dikey = ayarlar.Single(a => a.Ad == "Panel Dikey Konum");
            // The horizontal offset ranges from -50 to 150, the vertical one from -150 to 150.
            Assert.Equal((EquipmentSlotsPlugin.PanelYatayOfset, -50f, 150f), (yatay.Giris, yatay.Min.Value, yatay.Max.Value));
            Assert.Equal((EquipmentSlotsPlugin.PanelDikeyOfset, -150f, 150f), (dikey.Giris, dikey.Min.Value, dikey.Max.Value));
            // Of the eleven entries only these two carry a minimum.
            Assert.Equal(2, ayarlar.Count(a => a.Min.HasValue));

            foreach (MethodBase m in Hedefler)
                Assert.Contains(EquipmentSlotsPlugin.ModGUID, Harmony.GetPatchInfo(m)?.Owners.ToArray() ?? new string[0]);
        }

        [Fact]
        public void OnDestroy_RemovesEveryPatch()
        {
            // Only the plug-in component is destroyed, and afterwards no patched method may still
            // list ModGUID as an owner.
            Object.Destroy(Plugin);
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains(EquipmentSlotsPlugin.ModGUID));
        }
    }
}
