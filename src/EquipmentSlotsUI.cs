/*
 * Builds an extra inventory side panel and a small consumable bar on top of the game's own UI, and
 * keeps both up to date. Two Harmony postfixes drive everything. The InventoryGui.Show postfix
 * creates the side panel once and refreshes it on each open. The Hud.Update postfix shows, builds
 * and refreshes the bar. Both read slot contents through EquipmentSlotsPlugin and redraw through
 * one cached per-box update. Presses on panel boxes read and set the screen's held drag item by
 * reflection, move items between slot coordinates and inventory positions, then refresh the
 * inventory and the panel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZaldeLio
{
    public static class EquipmentSlotsUI
    {
        #region UI Yapıları ve Referanslar
        /// <summary>
        /// Holds the child visuals of one drawn box, plus the last item, stack and equipped state
        /// drawn into it. TekSlotGuncelle compares against these so that unchanged boxes are not
        /// rewritten.
        /// </summary>
        private class SlotKutuUI
        {
            /// <summary>
            /// Index in the plugin's OzelSlot numbering, not the position in the mini bar array. It
            /// is used to look up the item, the empty-slot label and the hotkey label.
            /// </summary>
            public int SlotIndeks;
            public GameObject KokObj;
            public Image Ikon;
            public Image KusanildiCer;
            public Image DayaniklilikArka;
            public Image DayaniklilikDolu;
            public Text MiktarYazi;
            public Text EtiketYazi;
            public Text SolAltTusYazi;
            public ItemDrop.ItemData SonEsya = null;
            /// <summary>
            /// Starts at -1 rather than 0 so the first refresh of an empty box still passes the
            /// SonMiktar != 0 test and writes the slot's label. After that, 0 marks a box already
            /// drawn empty.
            /// </summary>
            public int SonMiktar = -1;
            public bool SonKusanildi = false;
        }

        private static GameObject _yanPanelObj;
        private static RectTransform _yanPanelRect;
        /// <summary>
        /// Side panel boxes indexed by OzelSlot value. Entries stay null for any index the panel
        /// never creates, and SlotlariYenile skips those.
        /// </summary>
        private static SlotKutuUI[] _slotKutulari = new SlotKutuUI[EquipmentSlotsPlugin.ToplamOzelSlot];

        private static GameObject _miniHudObj;
        /// <summary>
        /// Mini bar boxes by bar position 0 to 5; each stands for OzelSlot.Iksir1 plus that
        /// position.
        /// </summary>
        private static SlotKutuUI[] _miniHudKutulari = new SlotKutuUI[6];

        // Valheim'ın kendi görseli ve rengi tekrar tekrar yakalanamıyor,
        // ilk yakalandığı anda (görseli kontrol eden örnek elementten) saklanıp sonradan kullanılıyor
        private static Sprite _orijinalSlotSprite;
        private static Material _orijinalSlotMat;
        private static Sprite _orijinalPanelSprite;
        private static Material _orijinalPanelMat;
        /// <summary>
        /// Fallback panel tint. OrnekBilesenleriYakala replaces it only with a found panel colour
        /// whose red channel is below 0.7.
        /// </summary>
        private static Color _orijinalPanelRenk = new Color(0.24f, 0.17f, 0.11f, 0.96f);
        private static Font _orijinalFont;
        /// <summary>
        /// Set after the first capture attempt whether or not anything was found. Capture therefore
        /// runs at most once, and every later box uses whatever was found then.
        /// </summary>
        private static bool _bilesenlerYakalani = false;

        // InventoryGui'nin private drag alanları (sürüklenen eşya / orijinal inventory) erişebilsin diye
        private static readonly FieldInfo _fiDragItem = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
        private static readonly FieldInfo _fiDragInventory = AccessTools.Field(typeof(InventoryGui), "m_dragInventory");
        private static readonly FieldInfo _fiDragAmount = AccessTools.Field(typeof(InventoryGui), "m_dragAmount");
        /// <summary>
        /// Both handles are resolved once, when the class initialises. If a name is not found the
        /// handle is null, and the drag helpers below then read null and write nothing.
        /// </summary>
        private static readonly MethodInfo _miSetupDragItem = AccessTools.Method(typeof(InventoryGui), "SetupDragItem");

        /// <summary>
        /// Valheim'ın kendi slot UI elementinden optimum çerçeve/ikon/font referanslarını yakalar
        /// </summary>
        private static void OrnekBilesenleriYakala(InventoryGui gui)
        {
            // This early exit keeps the captured references fixed after the first call.
            if (_bilesenlerYakalani || gui == null) return;

            if (gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null)
            {
                // Sprite, material and font come from the prefab the player grid uses for its own
                // cells, so the added boxes match those cells.
                GameObject elementPrefab = gui.m_playerGrid.m_elementPrefab;
                Image elementImg = elementPrefab.GetComponent<Image>();
                if (elementImg != null)
                {
                    _orijinalSlotSprite = elementImg.sprite;
                    _orijinalSlotMat = elementImg.material;
                }
                Text elementTxt = elementPrefab.GetComponentInChildren<Text>(true);
                if (elementTxt != null)
                {
                    _orijinalFont = elementTxt.font;
                }
            }

            // Panel arkaplanını (adında "bkg" / "panel" geçen ya da panelin kendisi olan görsel) bul
            if (gui.m_player != null)
            {
                // Inactive children are included. The first image that has a sprite other than the
                // cell sprite, and whose object name contains "bkg" or "panel" or which sits on
                // m_player itself, is taken and the search stops.
                Image[] images = gui.m_player.GetComponentsInChildren<Image>(true);
                foreach (Image img in images)
                {
                    if (img.sprite == null || img.sprite == _orijinalSlotSprite) continue;
                    string n = img.gameObject.name.ToLowerInvariant();
                    if (n.Contains("bkg") || n.Contains("panel") || img.transform == gui.m_player)
                    {
                        _orijinalPanelSprite = img.sprite;
                        _orijinalPanelMat = img.material;
                        // Çok açık olmayan rengi temel al
                        if (img.color.r < 0.7f)
                        {
                            // Example: a found colour with red 0.3 is kept, while one with red 0.8
                            // is ignored and the default brown stays.
                            _orijinalPanelRenk = img.color;
                        }
                        break;
                    }
                }
            }

            // Gives every text element created later a font, even when the prefab had no Text
            // child.
            if (_orijinalFont == null)
            {
                _orijinalFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }

            _bilesenlerYakalani = true;
        }
        #endregion

        #region Arayüz Kurulum İşlemleri
        /// <summary>
        /// Oyuncu envanter ekranı açıldığında dikey yan paneli oluşturur veya pozisyonunu günceller
        /// </summary>
        public static void ArayuzuKurVeyaGuncelle(InventoryGui gui)
        {
            // Called from the Show postfix on every open, so it must handle both first creation
            // and later reuse.
            if (gui == null || gui.m_player == null) return;

            // Turning the mod off only hides an existing panel without destroying it, so turning
            // it back on reuses the same panel at the next open.
            if (!EquipmentSlotsPlugin.ModAktif.Value)
            {
                if (_yanPanelObj != null && _yanPanelObj.activeSelf) _yanPanelObj.SetActive(false);
                return;
            }

            // Must run before YanPanelOlustur, because panel and box creation read the captured
            // sprites and font. Boxes built without them fall back to plain images.
            OrnekBilesenleriYakala(gui);

            // Panel ilk kez oluşturuluyor
            if (_yanPanelObj == null)
            {
                YanPanelOlustur(gui);
            }

            if (_yanPanelObj != null)
            {
                if (!_yanPanelObj.activeSelf) _yanPanelObj.SetActive(true);
                // The position is recomputed on each open because the base panel can move after a
                // resolution or window change. Refreshing afterwards draws the current slot
                // contents.
                YanPanelKonumGuncelle(gui);
                SlotlariYenile(gui);
            }
        }

        private static void YanPanelOlustur(InventoryGui gui)
        {
            // Parent olarak Valheim'ın slot ızgaralarını tutan 'm_player' alanını baz alıyoruz
            GameObject panel = new GameObject("Dorvovik_EquipmentSidePanel", typeof(RectTransform));
            // The panel is a sibling of m_player rather than its child. This lets
            // YanPanelKonumGuncelle place it using m_player's local position in the same parent
            // space.
            panel.transform.SetParent(gui.m_player.parent, false);

            _yanPanelObj = panel;
            _yanPanelRect = panel.GetComponent<RectTransform>();

            // Esas Valheim paneliyle (m_player) aynı ankorlara bağlıyoruz — parent değişse de
            // koordinat sistemi aynı kalıyor, hardcoded ekran pikseli yok
            _yanPanelRect.anchorMin = gui.m_player.anchorMin;
            _yanPanelRect.anchorMax = gui.m_player.anchorMax;
            _yanPanelRect.pivot = new Vector2(0f, 1f);
            // With a top-left pivot, the localPosition set later is the panel's top-left corner. A
            // width of 248 fits three 66-wide columns starting at x 17 with a step of 74 (right
            // edge at 17 + 2*74 + 66 = 231). A height of 504 fits the trash box, which ends at y
            // -480.
            _yanPanelRect.sizeDelta = new Vector2(248f, 504f);

            // Arkaplan görseli
            Image bg = panel.AddComponent<Image>();
            if (_orijinalPanelSprite != null)
            {
                bg.sprite = _orijinalPanelSprite;
                bg.type = Image.Type.Sliced;
            }
            if (_orijinalPanelMat != null)
            {
                bg.material = _orijinalPanelMat;
            }
            bg.color = _orijinalPanelRenk;

            // Başlıklar
            BaslikEkle(_yanPanelRect, "EKİPMAN", new Vector2(124f, -18f));
            // A title x of 124 is half the 248 panel width, so the centred titles sit in the
            // middle.
            BaslikEkle(_yanPanelRect, "İKSİR & YİYECEK", new Vector2(124f, -262f));

            // Slot boyut / aralık ölçüleri
            float slotBoyut = 66f;
            float slotArali = 74f;
            float solBaslangic = 17f;

            // Ekipman: üç sıra, her sırada en fazla üç slot
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Baslik] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Baslik, new Vector2(solBaslangic + 0 * slotArali, -36f), slotBoyut, false);
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Gogus] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Gogus, new Vector2(solBaslangic + 1 * slotArali, -36f), slotBoyut, false);
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Bacak] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Bacak, new Vector2(solBaslangic + 2 * slotArali, -36f), slotBoyut, false);

            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Pelerin] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Pelerin, new Vector2(solBaslangic + 0 * slotArali, -110f), slotBoyut, false);
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Kemer] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Kemer, new Vector2(solBaslangic + 1 * slotArali, -110f), slotBoyut, false);
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Bros] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Bros, new Vector2(solBaslangic + 2 * slotArali, -110f), slotBoyut, false);

            // The bottom equipment row leaves column 0 empty and fills only columns 1 and 2.
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Ok] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Ok, new Vector2(solBaslangic + 1 * slotArali, -184f), slotBoyut, false);
            _slotKutulari[(int)EquipmentSlotsPlugin.OzelSlot.Fener] = SlotKutusuOlustur(_yanPanelRect, (int)EquipmentSlotsPlugin.OzelSlot.Fener, new Vector2(solBaslangic + 2 * slotArali, -184f), slotBoyut, false);

            // İksir / Yiyecek: 2 sıra (3 iksir + 3 yiyecek)
            for (int i = 0; i < 3; i++)
            {
                // Relies on Iksir1 to Iksir3 and Yiyecek1 to Yiyecek3 being consecutive OzelSlot
                // values. The mini bar makes the same assumption, while TusEtiketiGetir names each
                // slot separately.
                int indeks = (int)EquipmentSlotsPlugin.OzelSlot.Iksir1 + i;
                _slotKutulari[indeks] = SlotKutusuOlustur(_yanPanelRect, indeks, new Vector2(solBaslangic + i * slotArali, -280f), slotBoyut, false);
            }
            for (int i = 0; i < 3; i++)
            {
                int indeks = (int)EquipmentSlotsPlugin.OzelSlot.Yiyecek1 + i;
                _slotKutulari[indeks] = SlotKutusuOlustur(_yanPanelRect, indeks, new Vector2(solBaslangic + i * slotArali, -354f), slotBoyut, false);
            }

            // İtem sil / çöpe atma kutusu (İKSİR & YİYECEK grubunun altı). Elindeki eşyayı (drag item) direkt siler.
            CopKutusuOlustur(_yanPanelRect, new Vector2(solBaslangic, -432f), new Vector2(slotArali * 3f - 8f, slotBoyut - 18f));
        }

        /// <summary>
        /// Builds the delete box as a tinted image with a centred bold label. The image is the
        /// raycast target that lets CopKutusuDinleyici receive pointer presses.
        /// </summary>
        private static void CopKutusuOlustur(RectTransform ebeveyn, Vector2 konum, Vector2 boyut)
        {
            GameObject kutuObj = new GameObject("Dorvovik_TrashSlot", typeof(RectTransform));
            kutuObj.transform.SetParent(ebeveyn, false);
            RectTransform kokRect = kutuObj.GetComponent<RectTransform>();
            kokRect.anchorMin = new Vector2(0f, 1f);
            kokRect.anchorMax = new Vector2(0f, 1f);
            kokRect.pivot = new Vector2(0f, 1f);
            kokRect.anchoredPosition = konum;
            kokRect.sizeDelta = boyut;

            Image img = kutuObj.AddComponent<Image>();
            if (_orijinalSlotSprite != null)
            {
                img.sprite = _orijinalSlotSprite;
                img.type = Image.Type.Sliced;
            }
            // Kırmızımsı uyarı tonu, panelden ayırt edici
            if (_orijinalPanelMat != null) img.material = _orijinalPanelMat;
            img.color = new Color(0.45f, 0.12f, 0.10f, 0.92f);

            // The label stretches over the whole box, minus the 2 by 1 pixel inset that
            // KutuYaziOlustur always applies.
            Text etiket = KutuYaziOlustur(kutuObj.transform, "CopYazi", Vector2.zero, Vector2.one, Vector2.zero, 13, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.8f, 0.95f));
            etiket.fontStyle = FontStyle.Bold;
            etiket.text = "İTEM SİL (ÇÖP KUTUSU)";

            kutuObj.AddComponent<CopKutusuDinleyici>();
        }

        private class CopKutusuDinleyici : MonoBehaviour, IPointerDownHandler
        {
            public void OnPointerDown(PointerEventData eventData)
            {
                // InputButton counts Left, Right, Middle from 0, so only a left press passes this
                // check.
                if (eventData.button > PointerEventData.InputButton.Left) return;

                InventoryGui gui = InventoryGui.instance;
                Player player = Player.m_localPlayer;
                if (gui == null || player == null) return;

                // Only the item currently held on the cursor is deleted; a press with an empty
                // hand does nothing.
                ItemDrop.ItemData silinecek = EldekiEsyaGetir(gui);
                if (silinecek == null) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;
                // Only the held amount goes, from the inventory it was taken from, which may be an
                // open chest.
                Inventory kaynak = _fiDragInventory?.GetValue(gui) as Inventory ?? inv;
                int miktar = _fiDragAmount != null ? (int)_fiDragAmount.GetValue(gui) : silinecek.m_stack;

                // The item is unequipped before removal, so its equip state is cleared while it is
                // still in the inventory.
                if (silinecek.m_equipped)
                {
                    player.UnequipItem(silinecek, false);
                }
                kaynak.RemoveItem(silinecek, miktar);

                // Clears the cursor after removal, then refreshes the inventory and the panel so
                // the deleted item disappears from both.
                EldekiEsyaAyarla(gui, null, null, 0);
                EquipmentSlotsPlugin.EnvanterYenile(inv);
                SlotlariYenile(gui);

                // The name is read from the removed item through the local reference, which is
                // still held.
                player.Message(MessageHud.MessageType.TopLeft, "Eşya silindi: " + silinecek.m_shared.m_name);
            }
        }

        /// <summary>
        /// Yan panelin o anki pozisyonunu ana oyuncu paneliyle senkronlar
        /// </summary>
        private static void YanPanelKonumGuncelle(InventoryGui gui)
        {
            if (_yanPanelRect == null || gui == null || gui.m_player == null) return;

            // m_player'ın kendi sağ üst köşesine ofsetli bağlıyoruz — farklı ekran
            // ölçülerinde (ör. pencere yeniden boyutlandırılınca) hardcoded piksel kayması olmuyor
            Vector3[] corners = new Vector3[4];
            // GetLocalCorners fills bottom-left, top-left, top-right, bottom-right, so corners[2]
            // is m_player's top-right in its own space. Adding m_player's localPosition moves that
            // point into the shared parent space.
            gui.m_player.GetLocalCorners(corners);
            Vector3 kokPozisyon = gui.m_player.localPosition;

            // Example: m_player at local x -300 with a top-right corner at x 400 and a horizontal
            // offset of 10 gives panelX 110. The panel's top-left pivot goes there, just right of
            // the base panel.
            float panelX = kokPozisyon.x + corners[2].x + EquipmentSlotsPlugin.PanelYatayOfset.Value;
            float panelYUst = kokPozisyon.y + corners[2].y + EquipmentSlotsPlugin.PanelDikeyOfset.Value;

            Vector3 hedef = new Vector3(panelX, panelYUst, 0f);
            // The position is written only when it changes, since this runs on every inventory
            // open.
            if (_yanPanelRect.localPosition != hedef)
            {
                _yanPanelRect.localPosition = hedef;
            }
        }

        /// <summary>
        /// Adds a centred title that ignores clicks. The top-left anchor and centre pivot make
        /// konum the title's middle point.
        /// </summary>
        private static void BaslikEkle(RectTransform ebeveyn, string metin, Vector2 konum)
        {
            GameObject basObj = new GameObject("Baslik_" + metin, typeof(RectTransform));
            basObj.transform.SetParent(ebeveyn, false);
            RectTransform rect = basObj.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = konum;
            rect.sizeDelta = new Vector2(220f, 22f);

            Text txt = basObj.AddComponent<Text>();
            if (_orijinalFont != null) txt.font = _orijinalFont;
            txt.text = metin;
            txt.fontSize = 14;
            txt.fontStyle = FontStyle.Bold;
            txt.alignment = TextAnchor.MiddleCenter;
            txt.color = new Color(0.96f, 0.84f, 0.56f, 1f);
            txt.raycastTarget = false;
        }

        /// <summary>
        /// Builds one box from background, equipped highlight, icon, durability bar, stack count,
        /// empty-slot label and hotkey label. They are added in that sibling order, so later
        /// children draw over earlier ones. Only side panel boxes (miniHudMu false) get a press
        /// listener; mini bar boxes only display.
        /// </summary>
        private static SlotKutuUI SlotKutusuOlustur(RectTransform ebeveyn, int slotIndeks, Vector2 konum, float boyut, bool miniHudMu)
        {
            GameObject kutuObj = new GameObject("OzelSlot_" + slotIndeks, typeof(RectTransform));
            kutuObj.transform.SetParent(ebeveyn, false);
            RectTransform kokRect = kutuObj.GetComponent<RectTransform>();
            kokRect.anchorMin = new Vector2(0f, 1f);
            kokRect.anchorMax = new Vector2(0f, 1f);
            kokRect.pivot = new Vector2(0f, 1f);
            kokRect.anchoredPosition = konum;
            kokRect.sizeDelta = new Vector2(boyut, boyut);

            Image img = kutuObj.AddComponent<Image>();
            if (_orijinalSlotSprite != null)
            {
                img.sprite = _orijinalSlotSprite;
                img.type = Image.Type.Sliced;
            }
            if (_orijinalSlotMat != null)
            {
                img.material = _orijinalSlotMat;
            }
            img.color = miniHudMu ? new Color(0.08f, 0.07f, 0.06f, 0.58f) : new Color(0.16f, 0.12f, 0.09f, 0.92f);

            // Kuşanıldı Çerçevesi
            GameObject cerObj = new GameObject("Kusanildi", typeof(RectTransform));
            cerObj.transform.SetParent(kutuObj.transform, false);
            RectTransform cerRect = cerObj.GetComponent<RectTransform>();
            cerRect.anchorMin = Vector2.zero;
            cerRect.anchorMax = Vector2.one;
            cerRect.offsetMin = new Vector2(2f, 2f);
            cerRect.offsetMax = new Vector2(-2f, -2f);
            Image cerImg = cerObj.AddComponent<Image>();
            cerImg.color = new Color(1f, 0.78f, 0.2f, 0.28f);
            cerImg.raycastTarget = false;
            // The highlight, icon and durability bar start hidden, and TekSlotGuncelle turns them
            // on for a filled slot.
            cerObj.SetActive(false);

            // Eşya İkonu
            GameObject ikonObj = new GameObject("Ikon", typeof(RectTransform));
            ikonObj.transform.SetParent(kutuObj.transform, false);
            RectTransform ikonRect = ikonObj.GetComponent<RectTransform>();
            ikonRect.anchorMin = Vector2.zero;
            ikonRect.anchorMax = Vector2.one;
            float ikonBosluk = miniHudMu ? 5f : 6f;
            ikonRect.offsetMin = new Vector2(ikonBosluk, ikonBosluk);
            ikonRect.offsetMax = new Vector2(-ikonBosluk, -ikonBosluk);
            Image ikonImg = ikonObj.AddComponent<Image>();
            ikonImg.preserveAspect = true;
            ikonImg.raycastTarget = false;
            ikonImg.enabled = false;

            // Dayanıklılık çizgisi (arka plan + dolu kısım)
            GameObject dayBg = new GameObject("DayaniklilikArka", typeof(RectTransform));
            dayBg.transform.SetParent(kutuObj.transform, false);
            RectTransform dayBgRect = dayBg.GetComponent<RectTransform>();
            // The bar spans 10% to 90% of the box width and 8% to 14% of its height, forming a
            // thin strip near the bottom edge.
            dayBgRect.anchorMin = new Vector2(0.1f, 0.08f);
            dayBgRect.anchorMax = new Vector2(0.9f, 0.14f);
            dayBgRect.offsetMin = Vector2.zero;
            dayBgRect.offsetMax = Vector2.zero;
            Image dayBgImg = dayBg.AddComponent<Image>();
            dayBgImg.color = new Color(0f, 0f, 0f, 0.8f);
            dayBgImg.raycastTarget = false;
            dayBg.SetActive(false);

            GameObject dayDolu = new GameObject("DayaniklilikDolu", typeof(RectTransform));
            dayDolu.transform.SetParent(dayBg.transform, false);
            RectTransform dayDoluRect = dayDolu.GetComponent<RectTransform>();
            dayDoluRect.anchorMin = Vector2.zero;
            dayDoluRect.anchorMax = Vector2.one;
            dayDoluRect.offsetMin = Vector2.zero;
            dayDoluRect.offsetMax = Vector2.zero;
            Image dayDoluImg = dayDolu.AddComponent<Image>();
            // The filled horizontal type makes a fillAmount from 0 to 1 set how much of the strip
            // shows green.
            dayDoluImg.type = Image.Type.Filled;
            dayDoluImg.fillMethod = Image.FillMethod.Horizontal;
            dayDoluImg.color = new Color(0.25f, 0.85f, 0.35f, 1f);
            dayDoluImg.raycastTarget = false;

            // Stack Miktarı (Sağ Alt Köşe)
            Text miktarTxt = KutuYaziOlustur(kutuObj.transform, "Miktar", new Vector2(0f, 0f), new Vector2(1f, 0.48f), new Vector2(-3f, 2f), miniHudMu ? 11 : 12, TextAnchor.LowerRight, Color.white);

            // Etiket Açıklaması (Orta)
            Text etiketTxt = KutuYaziOlustur(kutuObj.transform, "Etiket", new Vector2(0f, 0f), new Vector2(1f, 1f), Vector2.zero, 11, TextAnchor.MiddleCenter, new Color(0.96f, 0.88f, 0.7f, 0.82f));

            // Sol Alt Yerleşik Tuş Etiketi (Üst üste binmeyen ayrı ve temiz konum)
            Text solAltTusTxt = KutuYaziOlustur(kutuObj.transform, "SolAltTus", new Vector2(0f, 0f), new Vector2(0.6f, 0.48f), new Vector2(3f, 2f), 11, TextAnchor.LowerLeft, new Color(1f, 0.88f, 0.45f, 0.98f));
            solAltTusTxt.fontStyle = FontStyle.Bold;

            if (!miniHudMu)
            {
                SlotTiklamaDinleyici dinleyici = kutuObj.AddComponent<SlotTiklamaDinleyici>();
                dinleyici.SlotIndeks = slotIndeks;
            }

            return new SlotKutuUI
            {
                SlotIndeks = slotIndeks,
                KokObj = kutuObj,
                Ikon = ikonImg,
                KusanildiCer = cerImg,
                DayaniklilikArka = dayBgImg,
                DayaniklilikDolu = dayDoluImg,
                MiktarYazi = miktarTxt,
                EtiketYazi = etiketTxt,
                SolAltTusYazi = solAltTusTxt
            };
        }

        /// <summary>
        /// Creates a Text that ignores clicks, stretched between the given anchors and inset 2
        /// pixels horizontally and 1 vertically. A non-zero ofset then shifts the whole rect
        /// without changing its size.
        /// </summary>
        private static Text KutuYaziOlustur(Transform ebeveyn, string ad, Vector2 aMin, Vector2 aMax, Vector2 ofset, int boyut, TextAnchor hiza, Color renk)
        {
            GameObject obj = new GameObject(ad, typeof(RectTransform));
            obj.transform.SetParent(ebeveyn, false);
            RectTransform rect = obj.GetComponent<RectTransform>();
            rect.anchorMin = aMin;
            rect.anchorMax = aMax;
            rect.offsetMin = new Vector2(2f, 1f);
            rect.offsetMax = new Vector2(-2f, -1f);
            if (ofset != Vector2.zero)
            {
                rect.anchoredPosition += ofset;
            }

            Text txt = obj.AddComponent<Text>();
            if (_orijinalFont != null) txt.font = _orijinalFont;
            txt.fontSize = boyut;
            txt.alignment = hiza;
            txt.color = renk;
            txt.raycastTarget = false;

            return txt;
        }
        #endregion

        #region Slot İçerik Güncelleme
        /// <summary>
        /// Redraws every created side panel box from the plugin's slot lookup. It runs on open and
        /// after each press that changes slots, and it draws nothing when there is no local player
        /// or inventory.
        /// </summary>
        public static void SlotlariYenile(InventoryGui gui)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            Inventory inv = player.GetInventory();
            if (inv == null) return;

            for (int i = 0; i < _slotKutulari.Length; i++)
            {
                if (_slotKutulari[i] != null)
                {
                    ItemDrop.ItemData item = EquipmentSlotsPlugin.SlotEsyasiGetir(inv, i);
                    TekSlotGuncelle(_slotKutulari[i], item, false);
                }
            }
        }

        /// <summary>
        /// Draws one box from an item or null, writing UI only when the item reference, stack size
        /// or equipped flag differs from the cached values. The hotkey label is checked on every
        /// call, so hotkey changes in the config appear without any item change.
        /// </summary>
        private static void TekSlotGuncelle(SlotKutuUI kutu, ItemDrop.ItemData item, bool miniHudMu)
        {
            if (kutu == null) return;

            string tusEtiketi = TusEtiketiGetir(kutu.SlotIndeks);
            if (kutu.SolAltTusYazi != null && kutu.SolAltTusYazi.text != tusEtiketi)
            {
                kutu.SolAltTusYazi.text = tusEtiketi;
            }

            if (item == null)
            {
                // An empty box is redrawn once; after that, SonEsya null and SonMiktar 0 make
                // later empty calls skip the redraw. When empty, mini bar boxes show no label and
                // side panel boxes show the slot's name.
                if (kutu.SonEsya != null || kutu.SonMiktar != 0)
                {
                    kutu.SonEsya = null;
                    kutu.SonMiktar = 0;
                    kutu.SonKusanildi = false;

                    kutu.Ikon.enabled = false;
                    kutu.KusanildiCer.gameObject.SetActive(false);
                    kutu.DayaniklilikArka.gameObject.SetActive(false);
                    kutu.MiktarYazi.text = "";
                    kutu.EtiketYazi.text = miniHudMu ? "" : EquipmentSlotsPlugin.SlotAdlari[kutu.SlotIndeks];
                }
                return;
            }

            // Example: a stack of 5 used down to 4 differs from SonMiktar 5. The icon, highlight,
            // bar and count are then rewritten, and SonMiktar becomes 4.
            if (kutu.SonEsya != item || kutu.SonMiktar != item.m_stack || kutu.SonKusanildi != item.m_equipped)
            {
                kutu.SonEsya = item;
                kutu.SonMiktar = item.m_stack;
                kutu.SonKusanildi = item.m_equipped;

                kutu.Ikon.enabled = true;
                kutu.Ikon.sprite = item.GetIcon();

                kutu.KusanildiCer.gameObject.SetActive(item.m_equipped);

                // The bar appears only for items that use durability and have a positive maximum.
                // The percentage is clamped to 0..1 before it becomes the fill.
                if (item.m_shared.m_useDurability && item.m_shared.m_maxDurability > 0f)
                {
                    kutu.DayaniklilikArka.gameObject.SetActive(true);
                    kutu.DayaniklilikDolu.fillAmount = Mathf.Clamp01(item.GetDurabilityPercentage());
                }
                else
                {
                    kutu.DayaniklilikArka.gameObject.SetActive(false);
                }

                // The count shows only for stackable items (maximum stack above 1). A single sword
                // shows nothing, while 1 of 20 arrows shows "1".
                kutu.MiktarYazi.text = (item.m_shared.m_maxStackSize > 1) ? item.m_stack.ToString() : "";
                kutu.EtiketYazi.text = "";
            }
        }

        /// <summary>
        /// Only the three potion slots and three food slots have hotkey labels. Every other slot
        /// gets an empty string, which clears any label.
        /// </summary>
        private static string TusEtiketiGetir(int slotIndeks)
        {
            switch ((EquipmentSlotsPlugin.OzelSlot)slotIndeks)
            {
                case EquipmentSlotsPlugin.OzelSlot.Iksir1:
                    return TusKisaAd(EquipmentSlotsPlugin.Iksir1Tus.Value);
                case EquipmentSlotsPlugin.OzelSlot.Iksir2:
                    return TusKisaAd(EquipmentSlotsPlugin.Iksir2Tus.Value);
                case EquipmentSlotsPlugin.OzelSlot.Iksir3:
                    return TusKisaAd(EquipmentSlotsPlugin.Iksir3Tus.Value);
                case EquipmentSlotsPlugin.OzelSlot.Yiyecek1:
                    return TusKisaAd(EquipmentSlotsPlugin.Yiyecek1Tus.Value);
                case EquipmentSlotsPlugin.OzelSlot.Yiyecek2:
                    return TusKisaAd(EquipmentSlotsPlugin.Yiyecek2Tus.Value);
                case EquipmentSlotsPlugin.OzelSlot.Yiyecek3:
                    return TusKisaAd(EquipmentSlotsPlugin.Yiyecek3Tus.Value);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Shortens a KeyCode name for the small label: Alpha1 becomes "1", Q becomes "q", and None
        /// gives no label.
        /// </summary>
        private static string TusKisaAd(KeyCode tus)
        {
            if (tus == KeyCode.None) return "";
            return tus.ToString().Replace("Alpha", "").ToLowerInvariant();
        }
        #endregion

        #region Mini HUD
        /// <summary>
        /// Runs on every HUD update. It hides the bar unless the mod and bar settings are on, the
        /// inventory screen is closed and the local player is alive. Otherwise it builds the bar on
        /// first need, then redraws its boxes.
        /// </summary>
        public static void MiniHudGuncelle(Hud hud)
        {
            if (hud == null) return;

            bool gorunsun = EquipmentSlotsPlugin.ModAktif.Value && EquipmentSlotsPlugin.MiniHudGoster.Value &&
                            !InventoryGui.IsVisible() &&
                            Player.m_localPlayer != null && !Player.m_localPlayer.IsDead();

            if (!gorunsun)
            {
                if (_miniHudObj != null && _miniHudObj.activeSelf) _miniHudObj.SetActive(false);
                return;
            }

            // Creation waits for the HUD root. If the inventory screen already exists, component
            // capture runs first so the bar uses the game's sprites and font.
            if (_miniHudObj == null && hud.m_rootObject != null)
            {
                if (!_bilesenlerYakalani && InventoryGui.instance != null) OrnekBilesenleriYakala(InventoryGui.instance);

                _miniHudObj = new GameObject("Dorvovik_MiniConsumableHud", typeof(RectTransform));
                _miniHudObj.transform.SetParent(hud.m_rootObject.transform, false);
                RectTransform rect = _miniHudObj.GetComponent<RectTransform>();
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0f, 1f);
                // A fixed offset from the HUD root's top-left corner: 612 to the right and 15
                // down.
                rect.anchoredPosition = new Vector2(612f, -15f);
                // The width is 6*56 + 2*12 = 360 and the height is 56.
                rect.sizeDelta = new Vector2(6f * 56f + 2f * 12f, 56f);

                float slotBoyut = 52f;
                float slotArali = 56f;

                for (int i = 0; i < 6; i++)
                {
                    int indeks = (int)EquipmentSlotsPlugin.OzelSlot.Iksir1 + i;
                    // İksir ve yiyecek grupları arasında 12px boşluk
                    float ekMesafe = (i >= 3) ? 12f : 0f;
                    // Box x positions are 0, 56 and 112 for potions, and 180, 236 and 292 for
                    // food. The last box ends at 344, inside the 360 width.
                    _miniHudKutulari[i] = SlotKutusuOlustur(rect, indeks, new Vector2(i * slotArali + ekMesafe, 0f), slotBoyut, true);
                }
            }

            if (_miniHudObj != null)
            {
                if (!_miniHudObj.activeSelf) _miniHudObj.SetActive(true);

                // This refresh runs on every HUD update, but TekSlotGuncelle's cache stops
                // unchanged boxes from being rewritten.
                Inventory inv = Player.m_localPlayer.GetInventory();
                for (int i = 0; i < 6; i++)
                {
                    int indeks = (int)EquipmentSlotsPlugin.OzelSlot.Iksir1 + i;
                    ItemDrop.ItemData item = EquipmentSlotsPlugin.SlotEsyasiGetir(inv, indeks);
                    TekSlotGuncelle(_miniHudKutulari[i], item, true);
                }
            }
        }
        #endregion

        #region Drag Proxy (Valheim'ın InventoryGui sürükle-bırak akışıyla entegrasyon)
        /// <summary>
        /// Reads the item the inventory screen currently holds on the cursor. A missing field
        /// handle, or any value that is not an ItemData, yields null.
        /// </summary>
        private static ItemDrop.ItemData EldekiEsyaGetir(InventoryGui gui)
        {
            if (gui == null || _fiDragItem == null) return null;
            return _fiDragItem.GetValue(gui) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Calls the screen's own SetupDragItem with item, source inventory and amount. Callers
        /// here pass either null, null and 0 to empty the hand, or an item with its full stack to
        /// pick it up.
        /// </summary>
        private static void EldekiEsyaAyarla(InventoryGui gui, ItemDrop.ItemData item, Inventory inv, int miktar)
        {
            if (gui == null || _miSetupDragItem == null) return;
            _miSetupDragItem.Invoke(gui, new object[] { item, inv, miktar });
        }

        /// <summary>
        /// Handles presses on one side panel box. A right press acts on the slot's item in place; a
        /// left press picks up, places, swaps or merges with the held item. Both paths end with
        /// EnvanterYenile and SlotlariYenile unless they return early.
        /// </summary>
        private class SlotTiklamaDinleyici : MonoBehaviour, IPointerDownHandler
        {
            public int SlotIndeks;

            public void OnPointerDown(PointerEventData eventData)
            {
                InventoryGui gui = InventoryGui.instance;
                Player player = Player.m_localPlayer;
                if (gui == null || player == null) return;

                Inventory inv = player.GetInventory();
                if (inv == null) return;

                ItemDrop.ItemData slottakiEsya = EquipmentSlotsPlugin.SlotEsyasiGetir(inv, SlotIndeks);

                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    // Sağ tık: ekipmanı çıkar, oku/feneri envantere taşı, diğerlerini kullan
                    if (slottakiEsya == null) return;

                    // Equipment slots unequip the item, passing true through to UnequipItem.
                    if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                    {
                        player.UnequipItem(slottakiEsya, true);
                    }
                    else if (SlotIndeks == (int)EquipmentSlotsPlugin.OzelSlot.Ok ||
                             SlotIndeks == (int)EquipmentSlotsPlugin.OzelSlot.Fener)
                    {
                        // Boş bir normal envanter slotuna taşı
                        Vector2i bos;
                        // When no free normal slot is found, nothing moves. Otherwise only the
                        // item's grid position changes; it is not added again.
                        if (EquipmentSlotsPlugin.BosNormalSlotBul(inv, out bos))
                        {
                            slottakiEsya.m_gridPos = bos;
                        }
                    }
                    else
                    {
                        // In any other slot, such as a potion or food slot, the item is used from
                        // the inventory.
                        player.UseItem(inv, slottakiEsya, false);
                    }

                    EquipmentSlotsPlugin.EnvanterYenile(inv);
                    SlotlariYenile(gui);
                    return;
                }

                if (eventData.button != PointerEventData.InputButton.Left) return;

                // InventoryGui'nin kendi SetupDragItem mantığıyla entegre sürükle-bırak akışı
                ItemDrop.ItemData elimizdeki = EldekiEsyaGetir(gui);

                if (elimizdeki != null)
                {
                    // A click on the slot the held item was taken from puts it back. An item held
                    // from an open chest is taken out of that chest.
                    if (slottakiEsya == elimizdeki) slottakiEsya = null;
                    Inventory kaynak = _fiDragInventory?.GetValue(gui) as Inventory ?? inv;
                    // If the plugin rejects the held item for this slot, everything stays
                    // unchanged and no refresh happens.
                    if (!EquipmentSlotsPlugin.EsyaSlotaUygunMu(elimizdeki, SlotIndeks)) return;

                    // Merging needs the same shared name and free room in the target stack.
                    if (slottakiEsya != null && slottakiEsya.m_shared.m_name == elimizdeki.m_shared.m_name &&
                        slottakiEsya.m_stack < slottakiEsya.m_shared.m_maxStackSize)
                    {
                        // Hedefteki eşya aynı türde: yığınları birleştir
                        int ekleme = Mathf.Min(elimizdeki.m_stack, slottakiEsya.m_shared.m_maxStackSize - slottakiEsya.m_stack);
                        // Example: target 7 of max 10 and a hand of 5 give ekleme = min(5, 3) = 3,
                        // so the target becomes 10 and the hand keeps 2. With a hand of 3, the
                        // hand drops to 0, its item is removed from the inventory and the cursor
                        // is cleared.
                        slottakiEsya.m_stack += ekleme;
                        elimizdeki.m_stack -= ekleme;
                        if (elimizdeki.m_stack <= 0)
                        {
                            kaynak.RemoveItem(elimizdeki);
                            EldekiEsyaAyarla(gui, null, null, 0);
                        }
                    }
                    else
                    {
                        // Hedefteki slot farklı/boş: elimizdeki eşya slota konsun, varsa eski eşya ele alınsın
                        Vector2i envanterPozisyonu = elimizdeki.m_gridPos;
                        // The held item's old position is saved first so a displaced item can take
                        // it. The held item then moves to this slot's coordinate, and in an
                        // equipment slot it is equipped.
                        elimizdeki.m_gridPos = EquipmentSlotsPlugin.SlotKoordinati(SlotIndeks);
                        if (kaynak != inv) { kaynak.RemoveItem(elimizdeki); inv.AddItem(elimizdeki.m_stack, elimizdeki, true); }

                        if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                        {
                            player.EquipItem(elimizdeki, false);
                        }

                        if (slottakiEsya != null)
                        {
                            if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                            {
                                // The displaced item is unequipped, takes the held item's former
                                // grid position in the inventory it came from, and becomes the new
                                // held item with its whole stack.
                                player.UnequipItem(slottakiEsya, false);
                            }
                            slottakiEsya.m_gridPos = envanterPozisyonu;
                            if (kaynak != inv) { inv.RemoveItem(slottakiEsya); kaynak.AddItem(slottakiEsya.m_stack, slottakiEsya, true); }
                            EldekiEsyaAyarla(gui, slottakiEsya, kaynak, slottakiEsya.m_stack);
                        }
                        else
                        {
                            EldekiEsyaAyarla(gui, null, null, 0);
                        }
                    }
                }
                else
                {
                    // Elde eşya yok: slottaki eşyayı ele al
                    if (slottakiEsya != null)
                    {
                        // Picking up from an equipment slot unequips the item, but its grid
                        // position is not changed here.
                        if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                        {
                            player.UnequipItem(slottakiEsya, false);
                        }
                        EldekiEsyaAyarla(gui, slottakiEsya, inv, slottakiEsya.m_stack);
                    }
                }

                EquipmentSlotsPlugin.EnvanterYenile(inv);
                SlotlariYenile(gui);
            }
        }
        #endregion

        #region Harmony Yamaları
        /// <summary>
        /// Makes InventoryGrid.GetElement return null for any negative row index without running
        /// the original method. Rows of zero and above go through unchanged.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGrid), "GetElement")]
        private static class Patch_InventoryGrid_GetElement
        {
            // Negatif satır indeksleri için eleman döndürme
            private static bool Prefix(int y, ref object __result)
            {
                if (y < 0)
                {
                    __result = null;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each time the inventory screen is shown, builds the side panel if needed and refreshes
        /// its position and contents.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "Show")]
        private static class Patch_InventoryGui_Show
        {
            private static void Postfix(InventoryGui __instance)
            {
                ArayuzuKurVeyaGuncelle(__instance);
            }
        }

        /// <summary>
        /// Drives the mini bar from the HUD's per-frame update.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "Update")]
        private static class Patch_Hud_Update
        {
            private static void Postfix(Hud __instance)
            {
                MiniHudGuncelle(__instance);
            }
        }
        #endregion
    }
}
