/*
 * Checks the six quick-use keys. Each consumes one item from its own slot, 5 to 10, on the frame
 * it is pressed. Nothing is used while a game window, the inventory or chat has focus, or while
 * the mod or key is off. An empty slot ignores its key.
 */
using System;
using Dorvovik_Core;
using UnityEngine;
using Xunit;
using ZaldeLio;

namespace EquipmentSlots.Tests
{
    public class HotkeyTests : ModTest
    {
        [Fact]
        public void EachHotkey_UsesOneFromItsSlot()
        {
            KeyCode[] tuslar = { KeyCode.Z, KeyCode.X, KeyCode.C, KeyCode.V, KeyCode.B, KeyCode.N };
            ItemDrop.ItemData[] esyalar = new ItemDrop.ItemData[6];
            // Slots 5 to 7 get potions and 8 to 10 get food, three of each, matching the default
            // keys Z, X, C and then V, B, N.
            for (int i = 0; i < 6; i++) esyalar[i] = Ekle(i < 3 ? Iksir(3) : Yemek(3), 5 + i);

            for (int i = 0; i < 6; i++)
            {
                Kare(tus: tuslar[i]);
                // After key i, slots 0 to i have dropped to 2 and the rest are still 3, so each
                // key used only its own slot.
                for (int j = 0; j < 6; j++) Assert.Equal(j <= i ? 2 : 3, esyalar[j].m_stack);
            }
        }

        [Theory]
        [InlineData("core")]
        [InlineData("chat")]
        [InlineData("console")]
        [InlineData("menu")]
        [InlineData("minimap")]
        [InlineData("store")]
        [InlineData("text")]
        [InlineData("inventory")]
        [InlineData("modoff")]
        [InlineData("keynone")]
        public void NothingIsUsed_WhileAWindowIsOpenOrTheModOrKeyIsOff(string durum)
        {
            ItemDrop.ItemData iksir = Ekle(Iksir(3), 5);
            GameObject chat = new GameObject("Chat");
            // Each case opens one blocker before Z is pressed; the last case sets the first potion
            // key to None instead.
            Action ac = durum switch
            {
                "core" => () => CorePlugin.PencereAcik = true,
                "chat" => () => chat.AddComponent<Chat>().m_focused = true,
                "console" => () => Console.m_visible = true,
                "menu" => () => Menu.m_visible = true,
                "minimap" => () => Minimap.m_open = true,
                "store" => () => StoreGui.m_visible = true,
                "text" => () => TextInput.m_visible = true,
                "inventory" => () => Gui.Show(),
                "modoff" => () => EquipmentSlotsPlugin.ModAktif.Value = false,
                _ => () => EquipmentSlotsPlugin.Iksir1Tus.Value = KeyCode.None,
            };
            ac();
            Kare(tus: KeyCode.Z);
            UnityEngine.Object.Destroy(chat);
            Assert.Equal(3, iksir.m_stack);
        }

        [Fact]
        public void EmptySlot_DoesNothing_AndOfTwoKeysTheEarlierWins()
        {
            ItemDrop.ItemData yemek = Ekle(Yemek(3), 8);
            // Z belongs to potion slot 5, which is empty here, so the food in slot 8 is left
            // alone.
            Kare(tus: KeyCode.Z);
            Assert.Equal(3, yemek.m_stack);

            ItemDrop.ItemData iksir = Ekle(Iksir(3), 6);
            Input.Press(KeyCode.V);
            // V and X are both down in one frame; only the potion in slot 6 (X) is used and the
            // food stays at 3, so X, earlier in the key order, wins.
            Kare(tus: KeyCode.X);
            Assert.Equal((2, 3), (iksir.m_stack, yemek.m_stack));
        }
    }
}
