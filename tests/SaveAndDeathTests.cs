/*
 * Checks that items in slots keep their slot and equipped state through a player save and load,
 * and that a chest's own layout stays as it was. The tests also check that making a tombstone
 * records each item's cell in "Dorvovik_OzelSlot" custom data and empties the inventory, and that
 * looting it puts items back by that tag. Items tagged soon after looting are still moved, but not
 * once the restore window has closed.
 */
using System.Linq;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class SaveAndDeathTests : ModTest
    {
        /// <summary>
        /// Single throws unless exactly one item has this shared name, so each test keeps its item
        /// names unique.
        /// </summary>
        private ItemDrop.ItemData Adli(string ad) => Inv.GetAllItems().Single(i => i.m_shared.m_name == ad);

        [Fact]
        public void SaveAndLoad_KeepEachSlotItemInItsSlot_AndWearTheGearThere()
        {
            Oyuncu.EquipItem(Ekle(Esya("$helmet", Type.Helmet)));
            Ekle(Esya("$chest", Type.Chest), 1);
            Ekle(Iksir(4), 6);
            // The item is placed at row 15, and after loading it must sit in a row below 4.
            Ekle(Esya("$stray", Type.Material)).m_gridPos = new Vector2i(3, 15);

            ZPackage pkg = new ZPackage();
            Oyuncu.Save(pkg);
            pkg.SetPos(0);
            Oyuncu.Load(pkg);

            Assert.Equal((Slot(0), true), (Adli("$helmet").m_gridPos, Adli("$helmet").m_equipped));
            Assert.Equal((Slot(1), true), (Adli("$chest").m_gridPos, Adli("$chest").m_equipped));
            Assert.Equal((Slot(6), 4), (Adli("$item_mead_hp").m_gridPos, Adli("$item_mead_hp").m_stack));
            Assert.True(Adli("$stray").m_gridPos.y < 4);
            Assert.Equal(21, Inv.GetHeight());

            // A chest keeps its cells and height, even for an item still tagged from a slot.
            Inventory sandik = new Inventory("Chest", 5, 2);
            ItemDrop.ItemData etiketli = Esya("$sword", Type.Material);
            // The tag and "0" must not move the item or grow the chest; it stays at (0,0) and the
            // height stays 2.
            etiketli.m_customData["Dorvovik_KayitliSlot"] = "0";
            sandik.AddItem(etiketli);
            pkg = new ZPackage();
            sandik.Save(pkg);
            pkg.SetPos(0);
            sandik.Load(pkg);
            Assert.Equal((new Vector2i(0, 0), 2), (sandik.GetAllItems().Single().m_gridPos, sandik.GetHeight()));
        }

        [Fact]
        public void LootingTheGrave_PutsSlotItemsBack_AndWearsTheGear()
        {
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet));
            Oyuncu.EquipItem(kask);
            ItemDrop.ItemData kemer = Ekle(Esya("$belt", Type.Utility));
            Oyuncu.EquipItem(kemer);
            ItemDrop.ItemData iksir = Ekle(Iksir(3), 5);
            ItemDrop.ItemData tas = Ekle(Esya("$stone", Type.Material));

            TombStone mezar = Oyuncu.CreateTombStone();
            // The tag holds the cell index as a string: "0" for the helmet and "5" for the potion
            // added at 5.
            Assert.Equal(("0", "5"), (kask.m_customData["Dorvovik_OzelSlot"], iksir.m_customData["Dorvovik_OzelSlot"]));
            Assert.Empty(Inv.GetAllItems());

            mezar.Interact(Oyuncu, false, false);
            Assert.Equal((Slot(0), true, Slot(5)), (kask.m_gridPos, kask.m_equipped, iksir.m_gridPos));
            Assert.Equal((Slot(4), true), (kemer.m_gridPos, kemer.m_equipped));
            Assert.True(tas.m_gridPos.y < 4);
            // The tag is removed once the item is placed.
            Assert.False(kask.m_customData.ContainsKey("Dorvovik_OzelSlot"));
            Kare(16f);
        }

        [Fact]
        public void TheRestoreWindow_PlacesLateItemsFor15Seconds_AndSkipsTakenSlots()
        {
            ItemDrop.ItemData iksir = Ekle(Iksir(3), 5);
            TombStone mezar = Oyuncu.CreateTombStone();
            mezar.Interact(Oyuncu, false, false);

            ItemDrop.ItemData gec = Ekle(Yemek(2));
            gec.m_customData["Dorvovik_OzelSlot"] = "8";
            ItemDrop.ItemData dolu = Ekle(Iksir(1));
            // Slot 5 is already taken by the restored potion, so this item stays where it is and
            // loses its tag.
            dolu.m_customData["Dorvovik_OzelSlot"] = "5";
            Vector2i doluYer = dolu.m_gridPos;
            Kare(1f);
            Assert.Equal((Slot(8), doluYer), (gec.m_gridPos, dolu.m_gridPos));
            Assert.False(dolu.m_customData.ContainsKey("Dorvovik_OzelSlot"));

            // After 16 seconds the window is over, so the "9" tag leaves the item where it is.
            Kare(16f);
            ItemDrop.ItemData sonra = Ekle(Yemek(1));
            sonra.m_customData["Dorvovik_OzelSlot"] = "9";
            Vector2i sonraYer = sonra.m_gridPos;
            Kare();
            Assert.Equal(sonraYer, sonra.m_gridPos);
        }
    }
}
