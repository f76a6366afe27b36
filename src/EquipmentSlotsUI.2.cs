/*
 * Builds and refreshes an extra equipment and consumable panel beside the inventory window, and a
 * small consumable bar on the in-game HUD. Harmony postfixes drive both: opening the inventory
 * builds the side panel once, then places it and redraws it, and every HUD update redraws the bar.
 * Both sets of boxes read their items through `EquipmentSlotsPlugin.SlotEsyasiGetir`. They share
 * static state: the captured theme sprites, materials and font, plus per-box caches that skip
 * redraws when nothing changed. Click listeners on the side panel move items by reading and
 * writing the inventory window's private drag state through reflection.
 */
using System;
using System.Linq;
using HarmonyLib;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZaldeLio
{
    public static class EquipmentSlotsUI
    {
        // Kendi yardımcılarımız
        private static GameObject _yanPanelObj;
        private static RectTransform _yanPanelRect;
        private static GameObject _miniHudObj;

        // Valheim'ın kendi UI öğelerini (çerçeve, font ve ortak tema renkleri) yakalamak için
        private static Sprite _orijinalSlotSprite;
        private static Material _orijinalSlotMat;
        private static Sprite _orijinalPanelSprite;
        private static Material _orijinalPanelMat;
        private static Font _orijinalFont;
        /// <summary>
        /// Set after the first capture attempt even if nothing was found, so the theme lookup runs
        /// at most once per session.
        /// </summary>
        private static bool _bilesenlerYakalani;
        /// <summary>
        /// Fallback panel tint, used when no panel image is found or the found one is too red.
        /// </summary>
        private static Color _orijinalPanelRenk = new Color(0.24f, 0.17f, 0.11f, 0.96f);

        /// <summary>
        /// `AccessTools` returns null when a member is not found, so every use of these four
        /// handles checks for null before calling.
        /// </summary>
        private static readonly System.Reflection.FieldInfo _fiDragItem = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
        private static readonly System.Reflection.FieldInfo _fiDragInventory = AccessTools.Field(typeof(InventoryGui), "m_dragInventory");
        private static readonly System.Reflection.FieldInfo _fiDragAmount = AccessTools.Field(typeof(InventoryGui), "m_dragAmount");
        private static readonly System.Reflection.MethodInfo _miSetupDragItem = AccessTools.Method(typeof(InventoryGui), "SetupDragItem");

        /// <summary>
        /// Holds the widgets of one drawn box plus the last item, stack and equipped state shown,
        /// which `TekSlotGuncelle` compares against to skip redundant redraws.
        /// </summary>
        private class SlotKutuUI
        {
            public int SlotIndeks;
            public GameObject KokObj;
            public Image Ikon;
            public Image KusanildiCer;
            public Image DayaniklilikArka;
            public Image DayaniklilikDolu;
            public Text MiktarYazi;
            public Text EtiketYazi;
            public Text SolAltTusYazi;

            public ItemDrop.ItemData SonEsya;
            public bool SonKusanildi;
            /// <summary>
            /// Starts at -1 rather than 0 so the first empty-slot update is not taken as already
            /// drawn, and the slot name label gets written.
            /// </summary>
            public int SonMiktar = -1;
        }

        /// <summary>
        /// Indexed by slot number 0 to 12; the side panel fills every entry.
        /// </summary>
        private static SlotKutuUI[] _slotKutulari = new SlotKutuUI[13];
        /// <summary>
        /// Entry i shows slot 5 + i, so index 0 is slot 5 and index 5 is slot 10.
        /// </summary>
        private static SlotKutuUI[] _miniHudKutulari = new SlotKutuUI[6];

        /// <summary>
        /// Copies the game's slot sprite, material and font from the player grid's element prefab,
        /// and a panel frame from the inventory panel, so the new boxes match the existing look.
        /// </summary>
        private static void OrnekBilesenleriYakala(InventoryGui gui)
        {
            if (_bilesenlerYakalani || gui == null) return;

            // Oyuncu envanter slot karelerinden (elementPrefab) görsel tema alınır
            if (gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null)
            {
                GameObject prefab = gui.m_playerGrid.m_elementPrefab;
                Image img = prefab.GetComponent<Image>();
                if (img != null)
                {
                    _orijinalSlotSprite = img.sprite;
                    _orijinalSlotMat = img.material;
                }

                Text txt = prefab.GetComponentInChildren<Text>(true);
                if (txt != null) _orijinalFont = txt.font;
            }

            // Valheim'ın ana envanter panelinden çerçeve sprite/material yakalanır
            if (gui.m_player != null)
            {
                Image[] panelImgs = gui.m_player.GetComponentsInChildren<Image>(true);
                for (int i = 0; i < panelImgs.Length; i++)
                {
                    Image pimg = panelImgs[i];
                    // Takes the first image with a sprite that is not the slot sprite and whose
                    // object name contains "bkg" or "panel", or that sits on the panel root
                    // itself; the `break` stops at that first match.
                    if (pimg.sprite != null && pimg.sprite != _orijinalSlotSprite && 
                       (pimg.gameObject.name.ToLowerInvariant().Contains("bkg") || pimg.gameObject.name.ToLowerInvariant().Contains("panel") || pimg.transform == gui.m_player))
                    {
                        _orijinalPanelSprite = pimg.sprite;
                        _orijinalPanelMat = pimg.material;
                        // A colour with red at 0.7 or above is ignored and the default brown
                        // stays.
                        if (pimg.color.r < 0.7f) _orijinalPanelRenk = pimg.color;
                        break;
                    }
                }
            }

            // Fallback so text components still have a font when the prefab had no `Text` child.
            if (_orijinalFont == null) _orijinalFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            _bilesenlerYakalani = true;
        }

        // --- ANA ARAYÜZ KURULUMU ---

        public static void ArayuzuKurVeyaGuncelle(InventoryGui gui)
        {
            if (gui == null || gui.m_player == null) return;

            // With the mod turned off, the panel is hidden rather than destroyed, so turning it
            // back on only reactivates it.
            if (!EquipmentSlotsPlugin.ModAktif.Value)
            {
                if (_yanPanelObj != null && _yanPanelObj.activeSelf) _yanPanelObj.SetActive(false);
                return;
            }

            // Must run before `YanPanelOlustur`, which reads the captured sprites and font when it
            // creates the boxes.
            OrnekBilesenleriYakala(gui);

            // Unity's overloaded `==` treats a destroyed object as null, so a panel destroyed with
            // its parent is rebuilt on the next call.
            if (_yanPanelObj == null) YanPanelOlustur(gui);

            if (_yanPanelObj != null)
            {
                if (!_yanPanelObj.activeSelf) _yanPanelObj.SetActive(true);
                YanPanelKonumGuncelle(gui);
                SlotlariYenile(gui);
            }
        }

        private static void YanPanelOlustur(InventoryGui gui)
        {
            GameObject panelObj = new GameObject("Dorvovik_EquipmentSidePanel", typeof(RectTransform));
            // Parented next to the inventory panel, not inside it, so it lives in the same
            // coordinate space that `YanPanelKonumGuncelle` computes positions in.
            panelObj.transform.SetParent(gui.m_player.parent, false);
            _yanPanelObj = panelObj;
            _yanPanelRect = panelObj.GetComponent<RectTransform>();

            _yanPanelRect.anchorMin = gui.m_player.anchorMin;
            _yanPanelRect.anchorMax = gui.m_player.anchorMax;
            // Top-left pivot, so the panel's top-left corner is the point placed at the inventory
            // panel's top-right corner.
            _yanPanelRect.pivot = new Vector2(0.0f, 1.0f);
            _yanPanelRect.sizeDelta = new Vector2(248f, 504f); // Ortak envanter paneli ölçüler

            Image panelArka = panelObj.AddComponent<Image>();
            if (_orijinalPanelSprite != null)
            {
                panelArka.sprite = _orijinalPanelSprite;
                panelArka.type = Image.Type.Sliced;
            }
            if (_orijinalPanelMat != null) panelArka.material = _orijinalPanelMat;
            panelArka.color = _orijinalPanelRenk;

            BaslikEkle(_yanPanelRect, "EKİPMAN", new Vector2(124f, -18f));
            BaslikEkle(_yanPanelRect, "İKSİR & YİYECEK", new Vector2(124f, -262f));

            // Grid maths: columns start at x = 17, 91 and 165, each 66 wide, so the last one ends
            // at 231 and leaves 17 px inside the 248-wide panel. Rows sit at y = -36, -110 and
            // -184, so the equipment area ends at -250, just above the second header at -262.
            float boyut = 66f;
            float aralik = 74f;
            float y = 17f;

            _slotKutulari[0] = SlotKutusuOlustur(_yanPanelRect, 0, new Vector2(y + 0f * aralik, -36f), boyut, false);
            _slotKutulari[1] = SlotKutusuOlustur(_yanPanelRect, 1, new Vector2(y + 1f * aralik, -36f), boyut, false);
            _slotKutulari[2] = SlotKutusuOlustur(_yanPanelRect, 2, new Vector2(y + 2f * aralik, -36f), boyut, false);
            _slotKutulari[3] = SlotKutusuOlustur(_yanPanelRect, 3, new Vector2(y + 0f * aralik, -110f), boyut, false);
            _slotKutulari[4] = SlotKutusuOlustur(_yanPanelRect, 4, new Vector2(y + 1f * aralik, -110f), boyut, false);
            // Slots 11 and 12 are not in index order: 11 completes the second row, and 12 sits
            // alone in the middle of the third row.
            _slotKutulari[11] = SlotKutusuOlustur(_yanPanelRect, 11, new Vector2(y + 2f * aralik, -110f), boyut, false);
            _slotKutulari[12] = SlotKutusuOlustur(_yanPanelRect, 12, new Vector2(y + 1f * aralik, -184f), boyut, false);

            // Slots 5 to 7 form the row at -280 and slots 8 to 10 the row at -354, matching the
            // key labels in `TusEtiketiGetir`.
            for (int i = 0; i < 3; i++)
            {
                int idx = 5 + i;
                _slotKutulari[idx] = SlotKutusuOlustur(_yanPanelRect, idx, new Vector2(y + (i * aralik), -280f), boyut, false);
            }
            for (int i = 0; i < 3; i++)
            {
                int idx = 8 + i;
                _slotKutulari[idx] = SlotKutusuOlustur(_yanPanelRect, idx, new Vector2(y + (i * aralik), -354f), boyut, false);
            }

            // The trash strip spans -432 to -480 and is 214 wide (17 to 231), keeping the same
            // margins inside the 504-high panel.
            CopKutusuOlustur(_yanPanelRect, new Vector2(y, -432f), new Vector2(214f, 48f));
        }

        /// <summary>
        /// Builds the red-tinted strip that deletes whatever item is currently held by the pointer;
        /// the deletion itself is in `CopKutusuDinleyici`.
        /// </summary>
        private static void CopKutusuOlustur(RectTransform ebeveyn, Vector2 konum, Vector2 boyut)
        {
            GameObject kutuObj = new GameObject("Dorvovik_TrashSlot", typeof(RectTransform));
            kutuObj.transform.SetParent(ebeveyn, false);
            RectTransform rt = kutuObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = konum;
            rt.sizeDelta = boyut;

            Image arka = kutuObj.AddComponent<Image>();
            if (_orijinalSlotSprite != null)
            {
                arka.sprite = _orijinalSlotSprite;
                arka.type = Image.Type.Sliced;
            }
            if (_orijinalPanelMat != null) arka.material = _orijinalPanelMat;
            arka.color = new Color(0.45f, 0.12f, 0.1f, 0.92f);

            Text yazi = KutuYaziOlustur(kutuObj.transform, "CopYazi", Vector2.zero, Vector2.one, Vector2.zero, 13, TextAnchor.MiddleCenter, new Color(1f, 0.85f, 0.8f, 0.95f));
            yazi.fontStyle = FontStyle.Bold;
            yazi.text = "İTEM SİL (ÇÖP KUTUSU)";

            kutuObj.AddComponent<CopKutusuDinleyici>();
        }

        /// <summary>
        /// Re-anchors the panel on every inventory open, so config offset changes and a moved
        /// inventory panel are picked up.
        /// </summary>
        private static void YanPanelKonumGuncelle(InventoryGui gui)
        {
            if (_yanPanelRect == null || gui == null || gui.m_player == null) return;

            Vector3[] köşeler = new Vector3[4];
            // Unity returns the corners as bottom-left, top-left, top-right, bottom-right, so
            // index 2 is the top-right corner.
            gui.m_player.GetLocalCorners(köşeler);
            Vector3 envanterLocalPos = gui.m_player.localPosition;
            // Adding the panel's local position turns the corner into the parent's space; this
            // ignores any scale or rotation on `m_player`. Example: with corner (300, 250),
            // position (-200, 100) and offsets (10, 0), the side panel's top-left goes to (110,
            // 350).
            Vector3 sağÜstKöşe = envanterLocalPos + köşeler[2];

            // Konum ofsetleri konfigürasyon ayarlarından okunur
            float ofsetX = EquipmentSlotsPlugin.PanelYatayOfset.Value;
            float ofsetY = EquipmentSlotsPlugin.PanelDikeyOfset.Value;

            float xPozisyonu = sağÜstKöşe.x + ofsetX;
            float yPozisyonu = sağÜstKöşe.y + ofsetY;

            Vector3 yeniPos = new Vector3(xPozisyonu, yPozisyonu, 0f);
            // Assigns only on change, to avoid marking the layout dirty on every open.
            if (_yanPanelRect.localPosition != yeniPos) _yanPanelRect.localPosition = yeniPos;
        }

        /// <summary>
        /// Adds a centred, non-clickable gold header; x = 124 is the middle of the 248-wide panel.
        /// </summary>
        private static void BaslikEkle(RectTransform ebeveyn, string metin, Vector2 konum)
        {
            GameObject baslikObj = new GameObject("Baslik_" + metin, typeof(RectTransform));
            baslikObj.transform.SetParent(ebeveyn, false);
            RectTransform rt = baslikObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = konum;
            rt.sizeDelta = new Vector2(220f, 22f);

            Text txt = baslikObj.AddComponent<Text>();
            if (_orijinalFont != null) txt.font = _orijinalFont;
            txt.text = metin;
            txt.fontSize = 14;
            txt.fontStyle = FontStyle.Bold;
            txt.alignment = TextAnchor.MiddleCenter;
            txt.color = new Color(0.96f, 0.84f, 0.56f, 1f);
            txt.raycastTarget = false;
        }

        /// <summary>
        /// Creates one slot box as a stack of children, each anchored to the box: background,
        /// equipped highlight, icon, durability bar, stack count, slot name and key label. Only
        /// side-panel boxes get a click listener.
        /// </summary>
        private static SlotKutuUI SlotKutusuOlustur(RectTransform ebeveyn, int slotIndeks, Vector2 konum, float boyut, bool miniHudMu)
        {
            GameObject kutuObj = new GameObject("OzelSlot_" + slotIndeks, typeof(RectTransform));
            kutuObj.transform.SetParent(ebeveyn, false);
            RectTransform rt = kutuObj.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = konum;
            rt.sizeDelta = new Vector2(boyut, boyut);

            Image arka = kutuObj.AddComponent<Image>();
            if (_orijinalSlotSprite != null)
            {
                arka.sprite = _orijinalSlotSprite;
                arka.type = Image.Type.Sliced;
            }
            if (_orijinalSlotMat != null) arka.material = _orijinalSlotMat;
            arka.color = miniHudMu ? new Color(0.08f, 0.07f, 0.06f, 0.58f) : new Color(0.16f, 0.12f, 0.09f, 0.92f);

            // Equipped highlight: a translucent gold overlay inset 2 px, hidden until
            // `TekSlotGuncelle` sees `m_equipped`.
            GameObject cerceveObj = new GameObject("Kusanildi", typeof(RectTransform));
            cerceveObj.transform.SetParent(kutuObj.transform, false);
            RectTransform cRt = cerceveObj.GetComponent<RectTransform>();
            cRt.anchorMin = Vector2.zero;
            cRt.anchorMax = Vector2.one;
            cRt.offsetMin = new Vector2(2f, 2f);
            cRt.offsetMax = new Vector2(-2f, -2f);
            Image cImg = cerceveObj.AddComponent<Image>();
            cImg.color = new Color(1f, 0.78f, 0.2f, 0.28f);
            cImg.raycastTarget = false;
            cerceveObj.SetActive(false);

            GameObject ikonObj = new GameObject("Ikon", typeof(RectTransform));
            ikonObj.transform.SetParent(kutuObj.transform, false);
            RectTransform iRt = ikonObj.GetComponent<RectTransform>();
            iRt.anchorMin = Vector2.zero;
            iRt.anchorMax = Vector2.one;
            float ofset = miniHudMu ? 5f : 6f;
            iRt.offsetMin = new Vector2(ofset, ofset);
            iRt.offsetMax = new Vector2(-ofset, -ofset);
            Image iImg = ikonObj.AddComponent<Image>();
            iImg.preserveAspect = true;
            iImg.raycastTarget = false;
            // The icon starts disabled so an empty box shows no white square until a sprite is
            // assigned.
            iImg.enabled = false;

            // Durability bar: anchors cover 10% to 90% of the width and 8% to 14% of the height,
            // so on a 66 px box it is about 52.8 by 4 px.
            GameObject daniArka = new GameObject("DayaniklilikArka", typeof(RectTransform));
            daniArka.transform.SetParent(kutuObj.transform, false);
            RectTransform dARt = daniArka.GetComponent<RectTransform>();
            dARt.anchorMin = new Vector2(0.1f, 0.08f);
            dARt.anchorMax = new Vector2(0.9f, 0.14f);
            dARt.offsetMin = Vector2.zero;
            dARt.offsetMax = Vector2.zero;
            Image dARImg = daniArka.AddComponent<Image>();
            dARImg.color = new Color(0f, 0f, 0f, 0.8f);
            dARImg.raycastTarget = false;
            daniArka.SetActive(false);

            GameObject daniDolu = new GameObject("DayaniklilikDolu", typeof(RectTransform));
            daniDolu.transform.SetParent(daniArka.transform, false);
            RectTransform dDRt = daniDolu.GetComponent<RectTransform>();
            dDRt.anchorMin = Vector2.zero;
            dDRt.anchorMax = Vector2.one;
            dDRt.offsetMin = Vector2.zero;
            dDRt.offsetMax = Vector2.zero;
            Image dDImg = daniDolu.AddComponent<Image>();
            // Horizontal fill lets `fillAmount` in 0 to 1 shorten the green bar from the right.
            dDImg.type = Image.Type.Filled;
            dDImg.fillMethod = Image.FillMethod.Horizontal;
            dDImg.color = new Color(0.25f, 0.85f, 0.35f, 1f);
            dDImg.raycastTarget = false;

            // Stack count sits in the lower half, bottom-right; key label in the lower-left 60%;
            // slot name fills the whole box, centred.
            Text miktarTxt = KutuYaziOlustur(kutuObj.transform, "Miktar", new Vector2(0f, 0f), new Vector2(1f, 0.48f), new Vector2(-3f, 2f), miniHudMu ? 11 : 12, TextAnchor.LowerRight, Color.white);
            Text etiketTxt = KutuYaziOlustur(kutuObj.transform, "Etiket", new Vector2(0f, 0f), new Vector2(1f, 1f), Vector2.zero, 11, TextAnchor.MiddleCenter, new Color(0.96f, 0.88f, 0.7f, 0.82f));
            Text tusTxt = KutuYaziOlustur(kutuObj.transform, "SolAltTus", new Vector2(0f, 0f), new Vector2(0.6f, 0.48f), new Vector2(3f, 2f), 11, TextAnchor.LowerLeft, new Color(1f, 0.88f, 0.45f, 0.98f));
            tusTxt.fontStyle = FontStyle.Bold;

            // Mini HUD boxes get no listener, so they only display and cannot be clicked.
            if (!miniHudMu)
            {
                SlotTiklamaDinleyici cizici = kutuObj.AddComponent<SlotTiklamaDinleyici>();
                cizici.SlotIndeks = slotIndeks;
            }

            return new SlotKutuUI
            {
                SlotIndeks = slotIndeks,
                KokObj = kutuObj,
                Ikon = iImg,
                KusanildiCer = cImg,
                DayaniklilikArka = dARImg,
                DayaniklilikDolu = dDImg,
                MiktarYazi = miktarTxt,
                EtiketYazi = etiketTxt,
                SolAltTusYazi = tusTxt
            };
        }

        /// <summary>
        /// Creates a non-clickable text child stretched between the given anchors and inset 2 px
        /// sideways and 1 px vertically. A non-zero `ofset` then shifts the whole rect, so (-3, 2)
        /// nudges the count 3 px left and 2 px up.
        /// </summary>
        private static Text KutuYaziOlustur(Transform ebeveyn, string ad, Vector2 aMin, Vector2 aMax, Vector2 ofset, int boyut, TextAnchor hiza, Color renk)
        {
            GameObject obj = new GameObject(ad, typeof(RectTransform));
            obj.transform.SetParent(ebeveyn, false);
            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = aMin;
            rt.anchorMax = aMax;
            rt.offsetMin = new Vector2(2f, 1f);
            rt.offsetMax = new Vector2(-2f, -1f);
            if (ofset != Vector2.zero) rt.anchoredPosition += ofset;

            Text txt = obj.AddComponent<Text>();
            if (_orijinalFont != null) txt.font = _orijinalFont;
            txt.fontSize = boyut;
            txt.alignment = hiza;
            txt.color = renk;
            txt.raycastTarget = false;
            return txt;
        }

        /// <summary>
        /// Redraws every side-panel box from the local player's inventory; boxes not yet built are
        /// skipped.
        /// </summary>
        public static void SlotlariYenile(InventoryGui gui)
        {
            Player oyuncu = Player.m_localPlayer;
            if (oyuncu == null) return;
            Inventory envanter = oyuncu.GetInventory();
            if (envanter == null) return;

            for (int i = 0; i < 13; i++)
            {
                if (_slotKutulari[i] != null)
                {
                    ItemDrop.ItemData item = EquipmentSlotsPlugin.SlotEsyasiGetir(envanter, i);
                    TekSlotGuncelle(_slotKutulari[i], item, false);
                }
            }
        }

        /// <summary>
        /// Redraws one box, but only when the item reference, stack size or equipped flag differs
        /// from the cached values. Durability is not compared, so the bar updates only when one of
        /// those three changes.
        /// </summary>
        private static void TekSlotGuncelle(SlotKutuUI kutu, ItemDrop.ItemData item, bool miniHudMu)
        {
            if (kutu == null) return;
            // The key label is checked before the cache test, so a rebound key shows even when the
            // item is unchanged.
            string tusEtiketi = TusEtiketiGetir(kutu.SlotIndeks);
            if (kutu.SolAltTusYazi != null && kutu.SolAltTusYazi.text != tusEtiketi) kutu.SolAltTusYazi.text = tusEtiketi;

            if (item == null)
            {
                // Example: a new box has `SonMiktar` -1, so the first empty update passes and
                // writes the name label; later empty updates return here at once.
                if (kutu.SonEsya == null && kutu.SonMiktar == 0) return;
                kutu.SonEsya = null;
                kutu.SonMiktar = 0;
                kutu.SonKusanildi = false;
                kutu.Ikon.enabled = false;
                kutu.KusanildiCer.gameObject.SetActive(false);
                kutu.DayaniklilikArka.gameObject.SetActive(false);
                kutu.MiktarYazi.text = "";
                // Empty side-panel boxes show the slot's name from `SlotAdlari`; empty mini HUD
                // boxes stay blank.
                kutu.EtiketYazi.text = miniHudMu ? "" : EquipmentSlotsPlugin.SlotAdlari[kutu.SlotIndeks];
            }
            else
            {
                // Compares by reference, so a different item object with the same name and stack
                // still forces a redraw.
                if (kutu.SonEsya == item && kutu.SonMiktar == item.m_stack && kutu.SonKusanildi == item.m_equipped) return;
                kutu.SonEsya = item;
                kutu.SonMiktar = item.m_stack;
                kutu.SonKusanildi = item.m_equipped;

                kutu.Ikon.enabled = true;
                kutu.Ikon.sprite = item.GetIcon();
                kutu.KusanildiCer.gameObject.SetActive(item.m_equipped);

                // Items that track durability and have a positive maximum show the bar. The
                // percentage is clamped, so values outside 0 to 1 still draw a valid fill.
                if (item.m_shared.m_useDurability && item.m_shared.m_maxDurability > 0f)
                {
                    kutu.DayaniklilikArka.gameObject.SetActive(true);
                    float yuzde = item.GetDurabilityPercentage();
                    kutu.DayaniklilikDolu.fillAmount = Mathf.Clamp01(yuzde);
                }
                else
                {
                    kutu.DayaniklilikArka.gameObject.SetActive(false);
                }

                // The count is shown only for stackable items, even when the stack is 1.
                kutu.MiktarYazi.text = item.m_shared.m_maxStackSize > 1 ? item.m_stack.ToString() : "";
                kutu.EtiketYazi.text = "";
            }
        }

        /// <summary>
        /// Only slots 5 to 10 have hotkeys, read from config each time, so changes apply on the
        /// next redraw.
        /// </summary>
        private static string TusEtiketiGetir(int slotIndeks)
        {
            switch (slotIndeks)
            {
                case 5: return TusKisaAd(EquipmentSlotsPlugin.Iksir1Tus.Value);
                case 6: return TusKisaAd(EquipmentSlotsPlugin.Iksir2Tus.Value);
                case 7: return TusKisaAd(EquipmentSlotsPlugin.Iksir3Tus.Value);
                case 8: return TusKisaAd(EquipmentSlotsPlugin.Yiyecek1Tus.Value);
                case 9: return TusKisaAd(EquipmentSlotsPlugin.Yiyecek2Tus.Value);
                case 10: return TusKisaAd(EquipmentSlotsPlugin.Yiyecek3Tus.Value);
                default: return "";
            }
        }

        private static string TusKisaAd(KeyCode tus)
        {
            if (tus == KeyCode.None) return "";
            // Shortens key names for the corner label; for example, `Alpha1` becomes "1", `Q`
            // becomes "q" and `None` becomes empty.
            return tus.ToString().Replace("Alpha", "").ToLowerInvariant();
        }

        /// <summary>
        /// Runs on every HUD update. It builds the consumable bar once and then redraws its six
        /// boxes, whose per-box cache keeps most frames cheap.
        /// </summary>
        public static void MiniHudGuncelle(Hud hud)
        {
            if (hud == null) return;
            // The bar hides while the inventory window is open, when the mod or bar is turned off,
            // and when there is no local player or the player is dead.
            bool aktifMi = EquipmentSlotsPlugin.ModAktif.Value && EquipmentSlotsPlugin.MiniHudGoster.Value && !InventoryGui.IsVisible() && Player.m_localPlayer != null && !Player.m_localPlayer.IsDead();
            if (!aktifMi)
            {
                if (_miniHudObj != null && _miniHudObj.activeSelf) _miniHudObj.SetActive(false);
                return;
            }

            if (_miniHudObj == null && hud.m_rootObject != null)
            {
                // Captures the theme first if the inventory has not been opened yet; if
                // `InventoryGui.instance` is still null, the boxes are built without the game's
                // sprites and font.
                if (!_bilesenlerYakalani && InventoryGui.instance != null) OrnekBilesenleriYakala(InventoryGui.instance);
                _miniHudObj = new GameObject("Dorvovik_MiniConsumableHud", typeof(RectTransform));
                _miniHudObj.transform.SetParent(hud.m_rootObject.transform, false);
                RectTransform rt = _miniHudObj.GetComponent<RectTransform>();
                rt.anchorMin = new Vector2(0f, 1f);
                rt.anchorMax = new Vector2(0f, 1f);
                rt.pivot = new Vector2(0f, 1f);
                // Fixed position from the HUD root's top-left corner.
                rt.anchoredPosition = new Vector2(612f, -15f);
                rt.sizeDelta = new Vector2(360f, 56f);

                float kBoyut = 52f;
                float kAralik = 56f;
                for (int i = 0; i < 6; i++)
                {
                    int slotIdx = 5 + i;
                    // Adds a 12 px gap between the potion and food groups: boxes sit at x = 0, 56,
                    // 112, 180, 236 and 292, and the last ends at 344, inside the 360 width.
                    float ekstraBosluk = i >= 3 ? 12f : 0f;
                    _miniHudKutulari[i] = SlotKutusuOlustur(rt, slotIdx, new Vector2((i * kAralik) + ekstraBosluk, 0f), kBoyut, true);
                }
            }

            if (_miniHudObj != null)
            {
                if (!_miniHudObj.activeSelf) _miniHudObj.SetActive(true);
                // `aktifMi` already required a non-null local player, so this dereference is
                // covered.
                Inventory envanter = Player.m_localPlayer.GetInventory();
                for (int i = 0; i < 6; i++)
                {
                    ItemDrop.ItemData item = EquipmentSlotsPlugin.SlotEsyasiGetir(envanter, 5 + i);
                    TekSlotGuncelle(_miniHudKutulari[i], item, true);
                }
            }
        }

        /// <summary>
        /// Reads the item currently held by the pointer from the inventory window's private drag
        /// field; it is null when nothing is held or the field was not found.
        /// </summary>
        private static ItemDrop.ItemData EldekiEsyaGetir(InventoryGui gui)
        {
            if (gui == null || _fiDragItem == null) return null;
            return _fiDragItem.GetValue(gui) as ItemDrop.ItemData;
        }

        /// <summary>
        /// Calls the window's private setup method so it takes over the held item's icon and state;
        /// passing null with amount 0 clears the held item.
        /// </summary>
        private static void EldekiEsyaAyarla(InventoryGui gui, ItemDrop.ItemData item, Inventory inv, int miktar)
        {
            if (gui == null || _miSetupDragItem == null) return;
            _miSetupDragItem.Invoke(gui, new object[] { item, inv, miktar });
        }

        /// <summary>
        /// Deletes the held item when the trash strip is pressed.
        /// </summary>
        private class CopKutusuDinleyici : MonoBehaviour, IPointerDownHandler
        {
            public void OnPointerDown(PointerEventData eventData)
            {
                // Only a left press counts, so a right press over the strip does nothing.
                if (eventData.button != PointerEventData.InputButton.Left) return;
                InventoryGui gui = InventoryGui.instance;
                Player p = Player.m_localPlayer;
                if (gui == null || p == null) return;

                ItemDrop.ItemData dragItem = EquipmentSlotsUI.EldekiEsyaGetir(gui);
                if (dragItem == null) return;

                Inventory inv = p.GetInventory();
                if (inv == null) return;
                // Only the held amount goes, from the inventory it was taken from, which may be an
                // open chest.
                Inventory kaynak = _fiDragInventory?.GetValue(gui) as Inventory ?? inv;
                // The held amount can be smaller than the whole stack; when the field is not
                // found, the whole stack is removed.
                int miktar = _fiDragAmount != null ? (int)_fiDragAmount.GetValue(gui) : dragItem.m_stack;

                // Unequips first so the player does not keep wearing an item that is about to
                // leave the inventory.
                if (dragItem.m_equipped) p.UnequipItem(dragItem, false);
                kaynak.RemoveItem(dragItem, miktar);
                // Clears the held item after removal, so the window does not keep showing a
                // deleted item.
                EquipmentSlotsUI.EldekiEsyaAyarla(gui, null, null, 0);
                EquipmentSlotsPlugin.EnvanterYenile(inv);
                EquipmentSlotsUI.SlotlariYenile(gui);

                p.Message(MessageHud.MessageType.TopLeft, "Eşya silindi: " + dragItem.m_shared.m_name);
            }
        }

        /// <summary>
        /// Handles presses on a side-panel box: a right press acts on the slot's item, and a left
        /// press picks up, places, merges or swaps using the held item.
        /// </summary>
        private class SlotTiklamaDinleyici : MonoBehaviour, IPointerDownHandler
        {
            public int SlotIndeks;

            public void OnPointerDown(PointerEventData eventData)
            {
                InventoryGui gui = InventoryGui.instance;
                Player p = Player.m_localPlayer;
                if (gui == null || p == null) return;

                Inventory envanter = p.GetInventory();
                if (envanter == null) return;
                ItemDrop.ItemData hedefSlotEsyasi = EquipmentSlotsPlugin.SlotEsyasiGetir(envanter, SlotIndeks);

                // Right press: equipment slots unequip, slot 12 moves its item out to a free
                // normal slot, and the other slots use the item.
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    if (hedefSlotEsyasi == null) return;
                    
                    if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                    {
                        p.UnequipItem(hedefSlotEsyasi, true);
                    }
                    else if (SlotIndeks == 12)
                    {
                        // When no free normal slot is found, the item stays where it is.
                        Vector2i bosKoordinat;
                        if (EquipmentSlotsPlugin.BosNormalSlotBul(envanter, out bosKoordinat))
                        {
                            hedefSlotEsyasi.m_gridPos = bosKoordinat;
                        }
                    }
                    else
                    {
                        p.UseItem(envanter, hedefSlotEsyasi, false);
                    }

                    // Each right-press branch refreshes both the inventory and the panel, even
                    // when nothing changed.
                    EquipmentSlotsPlugin.EnvanterYenile(envanter);
                    EquipmentSlotsUI.SlotlariYenile(gui);
                }
                else if (eventData.button == PointerEventData.InputButton.Left)
                {
                    ItemDrop.ItemData eldekiEsya = EquipmentSlotsUI.EldekiEsyaGetir(gui);

                    if (eldekiEsya != null)
                    {
                        // A click on the slot the held item was taken from puts it back. An item
                        // held from an open chest is taken out of that chest.
                        if (hedefSlotEsyasi == eldekiEsya) hedefSlotEsyasi = null;
                        Inventory kaynak = _fiDragInventory?.GetValue(gui) as Inventory ?? envanter;
                        // An item that does not fit the slot is rejected, and the method returns
                        // before any refresh.
                        if (!EquipmentSlotsPlugin.EsyaSlotaUygunMu(eldekiEsya, SlotIndeks)) return;

                        // Merges into the slot when names match and the target is not full.
                        // Example: a target holding 7 of 10 and a held stack of 5 gives min(5, 3)
                        // = 3 moved, leaving 10 in the slot and 2 still held.
                        if (hedefSlotEsyasi != null && hedefSlotEsyasi.m_shared.m_name == eldekiEsya.m_shared.m_name && hedefSlotEsyasi.m_stack < hedefSlotEsyasi.m_shared.m_maxStackSize)
                        {
                            int aktarilacak = Mathf.Min(eldekiEsya.m_stack, hedefSlotEsyasi.m_shared.m_maxStackSize - hedefSlotEsyasi.m_stack);
                            hedefSlotEsyasi.m_stack += aktarilacak;
                            eldekiEsya.m_stack -= aktarilacak;
                            // Only a fully moved stack is removed from its source and the held
                            // item cleared; a remainder stays held.
                            if (eldekiEsya.m_stack <= 0)
                            {
                                kaynak.RemoveItem(eldekiEsya);
                                EquipmentSlotsUI.EldekiEsyaAyarla(gui, null, null, 0);
                            }
                        }
                        else
                        {
                            // Swap: the held item takes this slot's coordinate, and whatever was
                            // in the slot moves to the held item's old coordinate, in the inventory
                            // the held item came from, and becomes the new dragged item.
                            Vector2i tempKoordinat = eldekiEsya.m_gridPos;
                            eldekiEsya.m_gridPos = EquipmentSlotsPlugin.SlotKoordinati(SlotIndeks);
                            // An item from another inventory, such as an open chest, is removed
                            // there and added to the player inventory, so it now lives where the
                            // slot coordinate applies.
                            if (kaynak != envanter) { kaynak.RemoveItem(eldekiEsya); envanter.AddItem(eldekiEsya.m_stack, eldekiEsya, true); }

                            // The slot's item is handled after the held item is placed and
                            // equipped: it is unequipped, sent back, and becomes the new held
                            // item.
                            if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks))
                            {
                                p.EquipItem(eldekiEsya, false);
                            }

                            if (hedefSlotEsyasi != null)
                            {
                                if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks)) p.UnequipItem(hedefSlotEsyasi, false);
                                hedefSlotEsyasi.m_gridPos = tempKoordinat;
                                if (kaynak != envanter) { envanter.RemoveItem(hedefSlotEsyasi); kaynak.AddItem(hedefSlotEsyasi.m_stack, hedefSlotEsyasi, true); }
                                // The displaced item is held with its whole stack and the source
                                // inventory, so the window's next drop treats it as coming from
                                // there.
                                EquipmentSlotsUI.EldekiEsyaAyarla(gui, hedefSlotEsyasi, kaynak, hedefSlotEsyasi.m_stack);
                            }
                            else
                            {
                                EquipmentSlotsUI.EldekiEsyaAyarla(gui, null, null, 0);
                            }
                        }
                    }
                    else
                    {
                        // With nothing held, a left press picks up the slot's whole stack,
                        // unequipping it first when the slot is an equipment slot.
                        if (hedefSlotEsyasi != null)
                        {
                            if (EquipmentSlotsPlugin.EkipmanSlotuMu(SlotIndeks)) p.UnequipItem(hedefSlotEsyasi, false);
                            EquipmentSlotsUI.EldekiEsyaAyarla(gui, hedefSlotEsyasi, envanter, hedefSlotEsyasi.m_stack);
                        }
                    }

                    // Runs for every left-press path that reaches this point.
                    EquipmentSlotsPlugin.EnvanterYenile(envanter);
                    EquipmentSlotsUI.SlotlariYenile(gui);
                }
            }
        }

        /// <summary>
        /// Returning false from a Harmony prefix skips the original method, so a negative row
        /// returns null without the original being run.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGrid), "GetElement")]
        private static class Patch_InventoryGrid_GetElement
        {
            private static bool Prefix(int y, ref object __result)
            {
                // Y koordinatı sıfırın altındaysa (-1 gibi özel koordinatlar)
                // Valheim'ın içindeki diziye erişimi engeller ve null olarak döndürür.
                if (y < 0)
                {
                    __result = null;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each time the inventory opens, the side panel is built if missing, then moved into place
        /// and redrawn.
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
        /// Runs after every HUD update, so the mini bar follows inventory changes frame by frame.
        /// </summary>
        [HarmonyPatch(typeof(Hud), "Update")]
        private static class Patch_Hud_Update
        {
            private static void Postfix(Hud __instance)
            {
                MiniHudGuncelle(__instance);
            }
        }
    }
}
