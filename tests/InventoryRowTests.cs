/*
 * Checks the row layout the mod keeps in the player Inventory. Slot cells sit on rows 20 and 21,
 * and the height stays 22 even when SetHeight asks for less. The rows in between are never handed
 * out as free cells. GorunurSatirSayisiBul counts the visible rows from item positions and a
 * numbered backpack. EnvanterYenile moves items left in the gap rows to free cells.
 */
using System;
using System.Linq;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class InventoryRowTests : ModTest
    {
        [Fact]
        public void ReservedRows_AreNeverHandedOut_AndABackpackWidensTheVisibleRows()
        {
            Inv.SetHeight(22);
            ItemDrop.ItemData[] taslar = Enumerable.Range(0, 32).Select(_ => Ekle(Esya("$stone", Type.Material))).ToArray();

            // With 32 stones in the four normal rows, FindEmptySlot gives (-1,-1), HaveEmptySlot
            // is false and AddItem fails, although rows 4 to 19 are empty.
            Assert.Equal((new Vector2i(-1, -1), false), (Inv.FindEmptySlot(false), Inv.HaveEmptySlot()));
            Assert.False(Inv.AddItem(Esya("$stone", Type.Material)));
            Assert.Equal(22, Inv.GetHeight());

            Inv.RemoveItem(taslar[0]);
            ItemDrop.ItemData canta = Ekle(Esya("$item_backpack", Type.Shoulder, prefab: "Dorvovik_Backpack_Lv2"));
            Oyuncu.EquipItem(canta);
            Assert.Equal(6, EquipmentSlotsPlugin.GorunurSatirSayisiBul(Inv));
            // A Lv2 backpack raises the visible rows from 4 to 6. The backpack took the freed cell
            // (0,0), so the first free cell is (0,4), in the added rows.
            Assert.Equal(new Vector2i(0, 4), Inv.FindEmptySlot(true));
        }

        [Fact]
        public void VisibleRows_CountItemsDownToRow11_AndOnlyNumberedBackpackLevels()
        {
            ItemDrop.ItemData tas = Ekle(Esya("$stone", Type.Material));
            tas.m_gridPos = new Vector2i(0, 12);
            // An item on row 12 adds no rows, while one on row 6 gives 7 (rows 0 to 6).
            Assert.Equal(4, EquipmentSlotsPlugin.GorunurSatirSayisiBul(Inv));
            tas.m_gridPos = new Vector2i(0, 6);
            Assert.Equal(7, EquipmentSlotsPlugin.GorunurSatirSayisiBul(Inv));

            ItemDrop.ItemData canta = Ekle(Esya("$item_backpack", Type.Shoulder, prefab: "Dorvovik_Backpack_LvX"));
            canta.m_equipped = true;
            // LvX has no number, so the count stays 7. Lv4 gives 4 plus 4 = 8, as Lv2 gave 4 plus
            // 2 = 6.
            Assert.Equal(7, EquipmentSlotsPlugin.GorunurSatirSayisiBul(Inv));
            canta.m_dropPrefab.name = "Dorvovik_Backpack_Lv4";
            Assert.Equal(8, EquipmentSlotsPlugin.GorunurSatirSayisiBul(Inv));
        }

        [Fact]
        public void SetHeight_StillCoversTheSlotRows()
        {
            Ekle(Esya("$circlet", Type.Helmet), EquipmentSlotsPlugin.CircletSlot);
            Inv.SetHeight(4);
            // With an item on row 21, a request for 4 rows still leaves the height at 22.
            Assert.Equal(22, Inv.GetHeight());
        }

        [Fact]
        public void TheGrid_DrawsOnlyTheVisibleRows_AndNoNegativeRow()
        {
            Inv.SetHeight(22);
            Ekle(Esya("$stone", Type.Material)).m_gridPos = new Vector2i(1, 4);
            Gui.Show();
            // The stone on row 4 makes 5 visible rows, 5 times 8 = 40 grid elements, while the
            // height stays 22; row -1 gets no element.
            Assert.Equal((40, 22), (Gui.m_playerGrid.m_elements.Count, Inv.GetHeight()));
            Assert.Null(Gui.m_playerGrid.GetElement(0, -1, 8));
        }

        [Fact]
        public void EnvanterYenile_MovesGapRowItemsToFreeCells_AndFiresTheChangeEvent()
        {
            int olay = 0;
            Action dinle = () => olay++;
            // m_onChanged is replaced by reflection so the test can count change notifications.
            HarmonyLib.AccessTools.Field(typeof(Inventory), "m_onChanged").SetValue(Inv, dinle);
            ItemDrop.ItemData tas = Ekle(Esya("$stone", Type.Material));
            tas.m_gridPos = new Vector2i(2, 15);
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet), 0);

            olay = 0;
            EquipmentSlotsPlugin.EnvanterYenile(Inv);
            // The stone at (2,15) in the gap moves to (0,0), the helmet in slot 0 stays, and one
            // change event fires.
            Assert.Equal((new Vector2i(0, 0), Slot(0), 1), (tas.m_gridPos, kask.m_gridPos, olay));

            tas.m_gridPos = new Vector2i(2, 15);
            for (int i = 0; i < 32; i++) Ekle(Esya("$wood", Type.Material));
            EquipmentSlotsPlugin.EnvanterYenile(Inv);
            // With 32 wood filling the normal cells there is no free cell, so the stone stays at
            // (2,15).
            Assert.Equal(new Vector2i(2, 15), tas.m_gridPos);
        }
    }
}
