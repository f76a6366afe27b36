/*
 * Checks the side panel built by InventoryGui.Show. Its position beside the grid follows the two
 * offset settings. It holds fourteen slot boxes with name labels, key hints and amount text, plus
 * a trash box that deletes the held item. A mini HUD shows the six quick slots while the inventory
 * is closed. Settings are changed before the Show or Kare call whose result is checked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZaldeLio;
using Type = ItemDrop.ItemData.ItemType;

namespace EquipmentSlots.Tests
{
    public class PanelTests : ModTest
    {
        private GameObject Panel => Bul<RectTransform>(Gui.transform, "Dorvovik_EquipmentSidePanel").gameObject;

        [Fact]
        public void OpeningTheInventory_BuildsTheSidePanel_BesideTheGrid()
        {
            Ekle(Iksir(3), 5);
            Gui.Show();

            // The panel sits at 295 plus the horizontal offset and 150 plus the vertical one: with
            // defaults 12 and 0 that is (307,150).
            Assert.Equal(new Vector3(307f, 150f, 0f), Panel.transform.localPosition);
            // Key hints appear only on quick slots 5 to 10, in lower case.
            string[] tuslar = { "", "", "", "", "", "z", "x", "c", "v", "b", "n", "", "", "" };
            for (int i = 0; i < 14; i++)
            {
                // Slot 5 holds potions, so its label is empty and its amount reads "3"; each empty
                // box shows its SlotAdlari name.
                Assert.Equal(i == 5 ? "" : EquipmentSlotsPlugin.SlotAdlari[i], Yazi(Kutu(i), "Etiket").text);
                Assert.Equal(tuslar[i], Yazi(Kutu(i), "SolAltTus").text);
            }
            Assert.Equal("3", Yazi(Kutu(5), "Miktar").text);
            Assert.NotNull(Bul<RectTransform>(Panel.transform, "Dorvovik_TrashSlot"));
        }

        [Fact]
        public void Offsets_MoveThePanel_KonumSifirlaResetsThem_AndModAktifOffHidesIt()
        {
            EquipmentSlotsPlugin.PanelYatayOfset.Value = 20f;
            EquipmentSlotsPlugin.PanelDikeyOfset.Value = -5f;
            EquipmentSlotsPlugin.Iksir1Tus.Value = KeyCode.Alpha1;
            Gui.Show();
            // Offsets 20 and -5 give 295 + 20 = 315 and 150 - 5 = 145; the first potion key
            // rebound to Alpha1 shows as "1".
            Assert.Equal(new Vector3(315f, 145f, 0f), Panel.transform.localPosition);
            Assert.Equal("1", Yazi(Kutu(5), "SolAltTus").text);

            EquipmentSlotsPlugin.KonumSifirla.Value = true;
            // KonumSifirla takes effect on the next frame: it restores 12 and 0, clears itself and
            // moves the panel back to (307,150).
            Kare();
            Assert.Equal((12f, 0f, false), (EquipmentSlotsPlugin.PanelYatayOfset.Value, EquipmentSlotsPlugin.PanelDikeyOfset.Value, EquipmentSlotsPlugin.KonumSifirla.Value));
            Assert.Equal(new Vector3(307f, 150f, 0f), Panel.transform.localPosition);

            EquipmentSlotsPlugin.ModAktif.Value = false;
            Gui.Show();
            Assert.False(Panel.activeSelf);
        }

        [Fact]
        public void TheTrashBox_DeletesTheHeldItem_WithAMessage()
        {
            ItemDrop.ItemData kask = Ekle(Esya("$helmet", Type.Helmet));
            Oyuncu.EquipItem(kask);
            Gui.Show();
            GameObject cop = Bul<RectTransform>(Gui.transform, "Dorvovik_TrashSlot").gameObject;

            Eldeki = kask;
            Tikla(cop, PointerEventData.InputButton.Right);
            // A right click on the trash box does nothing.
            Assert.Same(kask, Eldeki);

            Tikla(cop, PointerEventData.InputButton.Left);
            // A left click deletes the worn helmet: it is unequipped and removed, the message
            // shows its name, and slot 0 gets its label back.
            Assert.Null(Eldeki);
            Assert.False(kask.m_equipped);
            Assert.Empty(Inv.GetAllItems());
            Assert.Equal("Eşya silindi: $helmet", MessageHud.m_shown.Last());
            Assert.Equal(EquipmentSlotsPlugin.SlotAdlari[0], Yazi(Kutu(0), "Etiket").text);

            // Only the held part goes: an item from an open chest, or part of a stack.
            Inventory sandik = new Inventory("Chest", 5, 2);
            ItemDrop.ItemData sandiktaki = Iksir(2);
            sandik.AddItem(sandiktaki);
            Tut(sandiktaki, sandik, 2);
            Tikla(cop, PointerEventData.InputButton.Left);
            Assert.Empty(sandik.GetAllItems());
            ItemDrop.ItemData iksir = Ekle(Iksir(5));
            // Holding 2 of a 5 stack and trashing them leaves the same item with 3.
            Tut(iksir, Inv, 2);
            Tikla(cop, PointerEventData.InputButton.Left);
            Assert.Equal((3, iksir), (iksir.m_stack, Inv.GetAllItems().Single()));
        }

        [Fact]
        public void TheMiniHud_ShowsTheSixQuickSlots_OnlyWhileTheInventoryIsClosed()
        {
            Ekle(Iksir(3), 7);
            Kare();
            GameObject mini = Bul<RectTransform>(Hud.transform, "Dorvovik_MiniConsumableHud").gameObject;
            Assert.True(mini.activeSelf);
            Text[] miktarlar = mini.GetComponentsInChildren<Text>(true).Where(t => t.gameObject.name == "Miktar").ToArray();
            // The amount texts follow quick slots 5 to 10, so the potion in slot 7 shows in the
            // third.
            Assert.Equal(new[] { "", "", "3", "", "", "" }, miktarlar.Select(t => t.text));

            Gui.Show();
            Kare();
            // Opening the inventory hides the mini HUD on the next frame; with MiniHudGoster off
            // it stays hidden after closing.
            Assert.False(mini.activeSelf);
            Gui.Hide();
            EquipmentSlotsPlugin.MiniHudGoster.Value = false;
            Kare();
            Assert.False(mini.activeSelf);
        }
    }
}
