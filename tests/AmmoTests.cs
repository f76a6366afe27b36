/*
 * Checks how arrows added with Inventory.AddItem treat an arrow stack in slot 12. Matching arrows
 * top that stack up to its maximum of 100, and any rest stays a separate item. A full stack or
 * another arrow name leaves the new item as a normal entry.
 */
using Xunit;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class AmmoTests : ModTest
    {
        private static ItemDrop.ItemData Ok(int miktar, string ad = "$item_arrow_wood") => Esya(ad, Type.Ammo, miktar, 100);

        [Fact]
        public void PickedUpAmmo_MergesIntoTheAmmoSlot_FullyOrPartly()
        {
            ItemDrop.ItemData slottaki = Ekle(Ok(90), 12);
            ItemDrop.ItemData tam = Ok(4);
            Assert.True(Inv.AddItem(tam));
            // 90 plus 4 gives 94, and the picked-up item is emptied to 0 and not kept, so one item
            // remains.
            Assert.Equal((94, 0, 1), (slottaki.m_stack, tam.m_stack, Inv.GetAllItems().Count));

            ItemDrop.ItemData kismi = Ok(10);
            Assert.True(Inv.AddItem(kismi));
            // From 94 only 6 fit, so the slot reaches 100 and 4 stay in the picked-up item, which
            // is then kept in the inventory.
            Assert.Equal((100, 4), (slottaki.m_stack, kismi.m_stack));
            Assert.Contains(kismi, Inv.GetAllItems());
        }

        [Fact]
        public void AFullSlotStack_OrOtherAmmo_IsAddedAsANormalItem()
        {
            ItemDrop.ItemData slottaki = Ekle(Ok(100), 12);
            ItemDrop.ItemData ayni = Ok(5);
            ItemDrop.ItemData baska = Ok(5, "$item_arrow_fire");
            Assert.True(Inv.AddItem(ayni));
            Assert.True(Inv.AddItem(baska));
            Assert.Equal((100, 5, 5), (slottaki.m_stack, ayni.m_stack, baska.m_stack));
            Assert.Equal(3, Inv.GetAllItems().Count);
        }
    }
}
