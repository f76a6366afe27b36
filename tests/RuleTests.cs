/*
 * Checks the slot rules. KoordinattanSlotIndeksi maps a grid cell to a slot index,
 * EsyaSlotaUygunMu decides whether an item may sit in a slot, and EkipmanIcinSlotBul picks the
 * slot for an item or returns -1.
 */
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class RuleTests : ModTest
    {
        /// <summary>
        /// Row 20, columns 0 to 7, gives slots 0 to 7, and row 21, columns 0 to 5, gives 8 to 13,
        /// so (5,21) is 8 + 5 = 13. Any other cell gives -1.
        /// </summary>
        [Theory]
        [InlineData(0, 20, 0)]
        [InlineData(7, 20, 7)]
        [InlineData(5, 21, 13)]
        [InlineData(6, 21, -1)]
        [InlineData(8, 20, -1)]
        [InlineData(0, 19, -1)]
        public void SlotIndex_OnlyForRow20AndTheFirstSixCellsOfRow21(int x, int y, int slot) =>
            Assert.Equal(slot, EquipmentSlotsPlugin.KoordinattanSlotIndeksi(new Vector2i(x, y)));

        [Fact]
        public void SlotFit_KeepsBackpacksOut_TheCircletIn13_AndPotionsApartFromFood()
        {
            ItemDrop.ItemData canta = Esya("$item_heybe", Type.Utility);
            // A utility item with the name heybe is refused from slot 4 and given no slot.
            Assert.False(EquipmentSlotsPlugin.EsyaSlotaUygunMu(canta, 4));
            Assert.Equal(-1, EquipmentSlotsPlugin.EkipmanIcinSlotBul(canta));

            ItemDrop.ItemData tac = Esya("$item_helmet_dverger", Type.Helmet);
            // The dverger helmet name alone sends it to slot 13, not helmet slot 0.
            Assert.Equal((false, true), (EquipmentSlotsPlugin.EsyaSlotaUygunMu(tac, 0), EquipmentSlotsPlugin.EsyaSlotaUygunMu(tac, 13)));

            // A potion fits slot 7 but not 8, food the other way round, and nothing fits slot 14.
            Assert.Equal((true, false), (EquipmentSlotsPlugin.EsyaSlotaUygunMu(Iksir(), 7), EquipmentSlotsPlugin.EsyaSlotaUygunMu(Iksir(), 8)));
            Assert.Equal((false, true), (EquipmentSlotsPlugin.EsyaSlotaUygunMu(Yemek(), 7), EquipmentSlotsPlugin.EsyaSlotaUygunMu(Yemek(), 8)));
            Assert.False(EquipmentSlotsPlugin.EsyaSlotaUygunMu(Iksir(), 14));
        }

        [Fact]
        public void ABroochByName_GoesToSlot11()
        {
            ItemDrop.ItemData bros = Esya("$item_brooch", Type.Material);
            // The brooch name sends a Material item to slot 11, while a stone gets -1.
            Assert.Equal((11, true), (EquipmentSlotsPlugin.EkipmanIcinSlotBul(bros), EquipmentSlotsPlugin.EsyaSlotaUygunMu(bros, 11)));
            Assert.Equal(-1, EquipmentSlotsPlugin.EkipmanIcinSlotBul(Esya("$stone", Type.Material)));
        }
    }
}
