/*
 * Drives the panel's slot boxes with simulated pointer-down events through Tikla and checks the
 * cursor item, Eldeki, before and after. Left clicks pick up, place, swap and merge items with a
 * slot's contents, including items held from a separate chest inventory. Right clicks unequip
 * gear, move the item out of slot 13 and use one of a consumable. Each test opens the inventory
 * with Gui.Show before clicking, and the boxes are then found by their names.
 */
using UnityEngine.EventSystems;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class ClickTests : ModTest
    {
        private const PointerEventData.InputButton Sol = PointerEventData.InputButton.Left, Sag = PointerEventData.InputButton.Right;

        [Fact]
        public void LeftClick_PicksUpPlacesAndSwapsGear()
        {
            ItemDrop.ItemData kask = Ekle(Esya("$helmet_a", Type.Helmet));
            Oyuncu.EquipItem(kask);
            ItemDrop.ItemData yeni = Ekle(Esya("$helmet_b", Type.Helmet));
            Vector2i yeniYer = yeni.m_gridPos;
            Gui.Show();

            // Picking the worn helmet up unequips it; the second click puts it back in slot 0's
            // cell and equips it again.
            Tikla(Kutu(0), Sol);
            Assert.Equal((kask, false), (Eldeki, kask.m_equipped));
            Tikla(Kutu(0), Sol);
            Assert.Equal((Slot(0), true), (kask.m_gridPos, kask.m_equipped));
            Assert.Null(Eldeki);

            // Clicking an occupied slot while holding another helmet swaps them. The held one is
            // equipped in the slot, and the old one goes on the cursor, unequipped, at the cell
            // the new one came from. The label is cleared while the slot holds an item.
            Eldeki = yeni;
            Tikla(Kutu(0), Sol);
            Assert.Equal((Slot(0), true), (yeni.m_gridPos, yeni.m_equipped));
            Assert.Equal((kask, yeniYer, false), (Eldeki, kask.m_gridPos, kask.m_equipped));
            Assert.Equal("", Yazi(Kutu(0), "Etiket").text);

            // Gear held from an open chest moves into the slot; the worn one goes to its chest cell.
            Inventory sandik = new Inventory("Chest", 5, 2);
            ItemDrop.ItemData sandiktaki = Esya("$helmet_c", Type.Helmet);
            sandik.AddItem(sandiktaki);
            Tut(sandiktaki, sandik, 1);
            Tikla(Kutu(0), Sol);
            // The chest item also ends up in the player inventory.
            Assert.Equal((Slot(0), true, true), (sandiktaki.m_gridPos, sandiktaki.m_equipped, Inv.GetAllItems().Contains(sandiktaki)));
            Assert.Equal((yeni, new Vector2i(0, 0), false), (Eldeki, yeni.m_gridPos, yeni.m_equipped));
            Assert.Equal(new[] { yeni }, sandik.GetAllItems());
        }

        [Fact]
        public void LeftClick_MergesStacks_AndRefusesAnItemThatDoesNotFit()
        {
            ItemDrop.ItemData slottaki = Ekle(Iksir(7), 5);
            ItemDrop.ItemData el = Ekle(Iksir(5));
            Gui.Show();

            // A stack picked up from its slot goes back there on a click.
            Tikla(Kutu(5), Sol);
            Tikla(Kutu(5), Sol);
            Assert.Equal((Slot(5), 7), (slottaki.m_gridPos, slottaki.m_stack));
            Assert.Null(Eldeki);

            Eldeki = el;
            // The slot has 7 of a potion whose stack limit is 10, so only 3 of the 5 held move: 10
            // in the slot, 2 left on the cursor.
            Tikla(Kutu(5), Sol);
            Assert.Equal((10, 2, el), (slottaki.m_stack, el.m_stack, Eldeki));

            // With the slot at 8, the 2 held fill it to exactly 10, so the cursor empties and the
            // spent item leaves the inventory.
            slottaki.m_stack = 8;
            Tikla(Kutu(5), Sol);
            Assert.Equal(10, slottaki.m_stack);
            Assert.Null(Eldeki);
            Assert.DoesNotContain(el, Inv.GetAllItems());

            Inventory sandik = new Inventory("Chest", 5, 2);
            ItemDrop.ItemData sandiktaki = Iksir(3);
            sandik.AddItem(sandiktaki);
            slottaki.m_stack = 5;
            // All 3 potions held from the chest raise the slot from 5 to 8 and leave the chest
            // empty.
            Tut(sandiktaki, sandik, 3);
            Tikla(Kutu(5), Sol);
            Assert.Equal(8, slottaki.m_stack);
            Assert.Empty(sandik.GetAllItems());

            // Slot 6 is a potion slot, so the food is refused: it stays on the cursor and keeps
            // its grid cell.
            ItemDrop.ItemData yemek = Ekle(Yemek(2));
            Vector2i yer = yemek.m_gridPos;
            Eldeki = yemek;
            Tikla(Kutu(6), Sol);
            Assert.Equal((yer, yemek), (yemek.m_gridPos, Eldeki));
        }

        [Fact]
        public void RightClick_UnequipsGear_MovesTheHiddenSlotItemOut_AndUsesConsumables()
        {
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet));
            Oyuncu.EquipItem(kask);
            ItemDrop.ItemData tac = Ekle(Esya("$circlet", Type.Helmet, prefab: "HelmetDverger"));
            Oyuncu.EquipItem(tac);
            ItemDrop.ItemData iksir = Ekle(Iksir(2), 7);
            Gui.Show();

            // Right clicks on slot 0 and slot 13 move those items into the normal rows (y below
            // 4). On slot 7 it uses one potion, 2 to 1, and the amount text follows.
            Tikla(Kutu(0), Sag);
            Assert.Equal((false, true), (kask.m_equipped, kask.m_gridPos.y < 4));
            Tikla(Kutu(13), Sag);
            Assert.True(tac.m_gridPos.y < 4);
            Tikla(Kutu(7), Sag);
            Assert.Equal(1, iksir.m_stack);
            Assert.Equal("1", Yazi(Kutu(7), "Miktar").text);
        }
    }
}
