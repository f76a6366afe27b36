/*
 * Checks where Humanoid.EquipItem and UnequipItem put items while the mod is loaded. Each gear
 * type moves to its own slot cell, and a second item of a type swaps with the one already there.
 * The dverger circlet goes to slot 13 and drives a spotlight. Backpacks, or a disabled mod, leave
 * items in their normal cells. Unequipping moves an item back to a free normal cell only when one
 * exists.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class EquipTests : ModTest
    {
        [Fact]
        public void Equipping_MovesEachKindOfGearIntoItsSlot()
        {
            var beklenen = new (Type tip, int slot)[] { (Type.Helmet, 0), (Type.Chest, 1), (Type.Legs, 2), (Type.Shoulder, 3), (Type.Utility, 4), (Type.Trinket, 11), (Type.Ammo, 12) };
            foreach (var (tip, slot) in beklenen)
            {
                ItemDrop.ItemData item = Ekle(Esya("$" + tip, tip));
                Assert.True(Oyuncu.EquipItem(item));
                // Slot turns the slot index into the grid cell given by SlotKoordinati.
                Assert.Equal(Slot(slot), item.m_gridPos);
            }
        }

        [Fact]
        public void SecondOfAKind_TakesTheSlot_AndTheOldOneGoesToItsCell()
        {
            ItemDrop.ItemData eski = Ekle(Esya("$armor_a", Type.Chest));
            Oyuncu.EquipItem(eski);
            ItemDrop.ItemData yeni = Ekle(Esya("$armor_b", Type.Chest));
            // The new armor is put at (3,1) by hand so the test can see the old one take exactly
            // that cell.
            yeni.m_gridPos = new Vector2i(3, 1);

            Oyuncu.EquipItem(yeni);
            Assert.Equal(Slot(1), yeni.m_gridPos);
            Assert.Equal(new Vector2i(3, 1), eski.m_gridPos);
        }

        [Fact]
        public void SecondUtility_GoesToTheTrinketSlot_AndAThirdReplacesTheBelt()
        {
            ItemDrop.ItemData[] esyalar = Enumerable.Range(0, 3).Select(i => Ekle(Esya("$belt" + i, Type.Utility))).ToArray();
            Vector2i ucuncununYeri = esyalar[2].m_gridPos;
            foreach (ItemDrop.ItemData e in esyalar) Oyuncu.EquipItem(e);

            // The first belt fills slot 4 and the second goes to trinket slot 11. The third
            // displaces the first from slot 4 into the cell the third came from.
            Assert.Equal(new[] { ucuncununYeri, Slot(11), Slot(4) }, esyalar.Select(e => e.m_gridPos));
        }

        [Fact]
        public void Backpacks_GoIntoNoSlot_AndNothingMovesWithTheModOff()
        {
            ItemDrop.ItemData canta = Ekle(Esya("$item_backpack", Type.Shoulder, prefab: "Dorvovik_Backpack_Lv1"));
            Oyuncu.EquipItem(canta);
            // The backpack prefab name keeps this shoulder item at its own cell (0,0) instead of
            // slot 3.
            Assert.Equal(new Vector2i(0, 0), canta.m_gridPos);

            EquipmentSlotsPlugin.ModAktif.Value = false;
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet));
            Oyuncu.EquipItem(kask);
            // With ModAktif off, the helmet stays at (1,0), the next free cell after the backpack.
            Assert.Equal(new Vector2i(1, 0), kask.m_gridPos);
        }

        [Fact]
        public void Unequipping_MovesTheItemOutToAFreeNormalCell_OrLeavesItWhenNoneIsFree()
        {
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet));
            Oyuncu.EquipItem(kask);
            Oyuncu.UnequipItem(kask);
            // The unequipped helmet goes to (0,0), the first free normal cell.
            Assert.Equal((new Vector2i(0, 0), false), (kask.m_gridPos, kask.m_equipped));

            Oyuncu.EquipItem(kask);
            // 32 stones fill every normal cell, so on unequip the helmet has nowhere to go and
            // stays in slot 0.
            for (int i = 0; i < 32; i++) Ekle(Esya("$stone", Type.Material));
            Oyuncu.UnequipItem(kask);
            Assert.Equal(Slot(0), kask.m_gridPos);
        }

        [Fact]
        public void DvergerCirclet_GoesToTheHiddenSlot_AndItsLightFollowsIt()
        {
            ItemDrop.ItemData tac = Ekle(Esya("$circlet", Type.Helmet, prefab: "HelmetDverger"));
            Assert.True(Oyuncu.EquipItem(tac));
            // In slot 13 the circlet is not flagged as equipped.
            Assert.Equal((Slot(EquipmentSlotsPlugin.CircletSlot), false), (tac.m_gridPos, tac.m_equipped));

            // After one frame the player has exactly one Light, a spot with range 18, and it is
            // switched on.
            Kare();
            Light isik = Oyuncu.GetComponentsInChildren<Light>(true).Single();
            Assert.True(isik.gameObject.activeSelf);
            Assert.Equal((LightType.Spot, 18f), (isik.type, isik.range));

            // Equipping the circlet again sends it back to (0,0), and the next frame switches its
            // light off.
            Assert.True(Oyuncu.EquipItem(tac));
            Assert.Equal(new Vector2i(0, 0), tac.m_gridPos);
            Kare();
            Assert.False(isik.gameObject.activeSelf);
        }

        [Fact]
        public void Circlet_SwapsWithAnOtherItemInItsSlot()
        {
            // The old circlet is placed straight into slot 13 without equipping. Equipping the new
            // one swaps them: the new one in 13, the old one at the new one's former cell.
            ItemDrop.ItemData eski = Ekle(Esya("$item_helmet_dverger", Type.Helmet), EquipmentSlotsPlugin.CircletSlot);
            ItemDrop.ItemData yeni = Ekle(Esya("$item_helmet_dverger", Type.Helmet));
            Vector2i yeniYer = yeni.m_gridPos;
            Oyuncu.EquipItem(yeni);
            Assert.Equal((Slot(13), yeniYer), (yeni.m_gridPos, eski.m_gridPos));
        }
    }
}
