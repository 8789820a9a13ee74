/*
 * Runs an immediate-mode Unity GUI window that edits a working copy of the plugin's trophy drop
 * settings and commits it only on Apply. Open takes snapshots: a trophy catalog, a base clone of
 * the active settings and a draft cloned from that base. Every control writes into the draft, and
 * comparing draft with base drives the unsaved state, the Cancel and Apply buttons and the status
 * line. Draw must run on each GUI pass while IsOpen; it scales through the hub, builds styles
 * once, then lays out the left list, the right detail column and the bottom bar. Close releases
 * the input block that Open took.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TrophyTweaks
{
    // Hub plugin - edit GUI, one window, two columns, style comes from the hub.
    // Left: entry for the general settings, then tabs, search and a scrollable list
    // of all trophies (icon, name, chance at level 1).
    // Right: the general settings, or the settings of the selected trophy.
    // A draft is edited; Apply saves.
    internal static class TrophyMenu
    {
        /// <summary>
        /// Set only by Open and Close; Draw and OnActiveSettingsChanged do nothing while it is
        /// false.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Key passed to SetInputBlock; Open and Close use the same key, so the block taken on open
        /// is the one released on close.
        /// </summary>
        const string InputOwner = "trophytweaks";

        /// <summary>
        /// Fixed width of the left column; the right column takes whatever the content area has
        /// left.
        /// </summary>
        const float LeftW = 360f;
        /// <summary>
        /// Together these give the list a pitch of 50 units: row i starts at i * 50, and the total
        /// content height is count * 50, which both the scroll view and the row culling rely on.
        /// </summary>
        const float RowH = 46f;
        const float RowGap = 4f;

        /// <summary>
        /// Rebuilt only in Open, so selection, tabs and search all work on the snapshot taken when
        /// the window opened.
        /// </summary>
        static List<TrophyEntry> _catalog = new List<TrophyEntry>();
        /// <summary>
        /// _base holds the settings as last saved or received, and _draft is what the controls
        /// edit; the menu counts as unsaved while !_draft.SameAs(_base).
        /// </summary>
        static TrophySettings _base;
        static TrophySettings _draft;
        static TrophyGroup _tab = TrophyGroup.All;
        static string _search = "";
        /// <summary>
        /// Prefab name of the selected trophy; null means the right column shows the general
        /// settings.
        /// </summary>
        static string _selected;
        static Vector2 _listScroll;
        static Vector2 _rightScroll;
        // content height of the right column, measured on each draw
        static float _rightContentH = 400f;
        /// <summary>
        /// The status text stays on the bottom line until Time.unscaledTime passes _statusUntil, so
        /// the timer keeps running even when the game's time scale is zero.
        /// </summary>
        static string _status;
        static float _statusUntil;
        /// <summary>
        /// 1x1 white texture that Fill creates on first use and reuses for every flat rectangle.
        /// </summary>
        static Texture2D _px;

        public static void Open()
        {
            // Does nothing when the hub refuses to open a menu; in that case no snapshot is taken
            // and input is not blocked.
            if (!ModHub.ModHubAPI.CanOpenMenu()) return;
            try
            {
                _catalog = TrophyCatalog.Build();
            }
            catch (Exception e)
            {
                // A failed catalog build is logged and replaced by an empty list, so the window
                // still opens and shows the general settings.
                TrophyTweaksPlugin.LogError("Trophy list build failed: " + e);
                _catalog = new List<TrophyEntry>();
            }
            // Both objects come from Clone calls, and only Apply hands a copy of the draft on to
            // be saved or sent.
            _base = TrophyTweaksPlugin.Active.Clone();
            _draft = _base.Clone();
            _status = null;
            // A selection from an earlier session is kept only if that trophy is still in the new
            // catalog.
            if (_selected != null && Find(_selected) == null) _selected = null;
            IsOpen = true;
            ModHub.ModHubAPI.SetInputBlock(InputOwner, true);
        }

        public static void Close()
        {
            // Guard keeps a second Close from releasing the input block again.
            if (!IsOpen) return;
            IsOpen = false;
            ModHub.ModHubAPI.SetInputBlock(InputOwner, false);
        }

        // active settings changed from outside
        public static void OnActiveSettingsChanged()
        {
            // Ignored while the menu is closed, because the next Open takes a fresh snapshot
            // anyway.
            if (!IsOpen || _draft == null) return;
            // Unsaved edits are measured against the old base before it is replaced. An untouched
            // draft then follows the new settings, while a draft with edits is kept and is
            // compared against the new base from now on.
            var unsaved = !_draft.SameAs(_base);
            _base = TrophyTweaksPlugin.Active.Clone();
            if (!unsaved) _draft = _base.Clone();
        }

        public static void Draw()
        {
            if (!IsOpen || _draft == null) return;

            // BeginScaled returns the virtual screen size used for layout; the EndScaled in
            // finally pairs with it even when drawing throws.
            var screen = ModHub.HubUI.BeginScaled();
            try
            {
                EnsureStyles();
                DrawWindow(screen);
            }
            catch (Exception e)
            {
                // Any exception during drawing is logged and closes the window, so a broken layout
                // does not throw again on every GUI pass.
                TrophyTweaksPlugin.LogError("Menu draw failed: " + e);
                Close();
            }
            finally
            {
                ModHub.HubUI.EndScaled();
                // Resets GUI.enabled, which the column drawing sets to false for read-only or
                // inactive controls.
                GUI.enabled = true;
            }
        }

        static GUIStyle _goldLabel, _goldCenter, _textCenter, _tabText, _tabTextOn;
        static GUIStyle _rowName, _rowValue, _rowValueGold;
        static GUIStyle _hint, _warn, _bigHeader, _valueBox, _valueBoxOff;
        static bool _stylesReady;

        static void EnsureStyles()
        {
            // Styles are built once, on the first Draw. Each is a copy of a hub base style, so the
            // tweaks below leave the hub's own styles unchanged.
            if (_stylesReady) return;
            _stylesReady = true;

            _goldLabel = new GUIStyle(ModHub.HubUI.LabelStyle);
            _goldLabel.normal.textColor = ModHub.HubUI.GoldBright;

            _goldCenter = new GUIStyle(ModHub.HubUI.LabelCenterStyle);
            _goldCenter.normal.textColor = ModHub.HubUI.GoldBright;
            _goldCenter.fontStyle = FontStyle.Bold;
            _goldCenter.fontSize = 16;

            _textCenter = new GUIStyle(ModHub.HubUI.LabelCenterStyle);
            _textCenter.normal.textColor = ModHub.HubUI.Text;
            _textCenter.fontSize = 16;

            _tabText = new GUIStyle(ModHub.HubUI.LabelCenterStyle);
            _tabText.fontSize = 13;
            _tabText.clipping = TextClipping.Clip;
            _tabText.wordWrap = false;
            _tabText.normal.textColor = ModHub.HubUI.Text;
            // Copies _tabText, so the selected tab keeps the same size and clipping and only
            // changes colour and weight.
            _tabTextOn = new GUIStyle(_tabText);
            _tabTextOn.normal.textColor = ModHub.HubUI.GoldBright;
            _tabTextOn.fontStyle = FontStyle.Bold;

            _rowName = ModHub.HubUI.NoWrap(new GUIStyle(ModHub.HubUI.LabelStyle));
            _rowName.clipping = TextClipping.Clip;
            _rowValue = new GUIStyle(ModHub.HubUI.LabelDimStyle);
            _rowValue.alignment = TextAnchor.MiddleRight;
            _rowValue.wordWrap = false;
            _rowValueGold = new GUIStyle(_rowValue);
            _rowValueGold.normal.textColor = ModHub.HubUI.GoldBright;
            _rowValueGold.fontStyle = FontStyle.Bold;

            _hint = new GUIStyle(ModHub.HubUI.LabelDimStyle);
            _hint.wordWrap = true;
            _hint.alignment = TextAnchor.UpperLeft;
            _warn = new GUIStyle(_hint);
            _warn.normal.textColor = ModHub.HubUI.Danger;

            _valueBox = new GUIStyle(ModHub.HubUI.LabelCenterStyle);
            _valueBox.fontSize = 17;
            _valueBox.fontStyle = FontStyle.Bold;
            _valueBox.wordWrap = false;
            _valueBox.normal.textColor = ModHub.HubUI.GoldBright;
            _valueBoxOff = new GUIStyle(_valueBox);
            _valueBoxOff.normal.textColor = ModHub.HubUI.TextDim;

            _bigHeader = new GUIStyle(ModHub.HubUI.HeaderStyle);
            _bigHeader.fontSize = 24;
            _bigHeader.alignment = TextAnchor.MiddleLeft;
        }

        // ---- window ---------------------------------------------------
        static void DrawWindow(Vector2 screen)
        {
            // Window is at most 1100 by 760 and keeps 20 units of margin on each side of smaller
            // screens; a 1280 by 720 virtual screen gives 1100 by 680.
            float w = Mathf.Min(1100f, screen.x - 40f);
            float h = Mathf.Min(760f, screen.y - 40f);
            var win = ModHub.HubUI.Centered(screen, w, h);
            ModHub.HubUI.Window(win, Loc.T("title"), false);
            // Returns right after Close, so nothing else is drawn for the closed menu in this
            // pass.
            if (ModHub.HubUI.CloseButton(win)) { Close(); return; }
            if (ModHub.HubUI.Button(new Rect(win.x + 22f, win.y + 22f, 30f, 30f), "<"))
            {
                // the back arrow returns to the hub menu
                Close();
                // Close runs first, releasing this menu's input block before the hub opens.
                ModHub.ModHubAPI.OpenHub();
                return;
            }

            bool canEdit = TrophyTweaksPlugin.CanEdit;

            // one window, two columns: selection on the left, the chosen
            // settings on the right where the detail scrolls
            var content = new Rect(win.x + 36f, win.y + 86f, win.width - 72f, win.height - 86f - 100f);
            // The content area leaves 86 units at the top for the title and back button and 100 at
            // the bottom for the buttons and status line; the right column starts 22 units after
            // the left one.
            var left = new Rect(content.x, content.y, LeftW, content.height);
            var right = new Rect(left.xMax + 22f, content.y, content.xMax - left.xMax - 22f, content.height);

            DrawLeft(left);
            GUI.Box(right, GUIContent.none, ModHub.HubUI.InnerFrameStyle);

            // Padding of 18 units at the sides and 14 at the top and bottom keeps the scrolled
            // detail inside the frame.
            var inner = new Rect(right.x + 18f, right.y + 14f, right.width - 36f, right.height - 28f);
            DrawRight(inner, canEdit);
            // The bottom bar is drawn after the right column has applied this pass's edits, so its
            // unsaved state already includes them.
            DrawBottom(win, canEdit);
        }

        // ---- left column: general entry, then tabs / search / list ---
        static void DrawLeft(Rect r)
        {
            var ev = Event.current;
            float y = r.y;

            // the general entry sits above the trophy list; picking a trophy there
            // switches the right column from "everything" to that one
            var gRect = new Rect(r.x, y, r.width, 40f);
            // The general entry is highlighted exactly when no trophy is selected.
            bool gSel = _selected == null;
            bool gHov = gRect.Contains(ev.mousePosition);
            ModHub.HubUI.Slot(gRect, gHov, gSel);
            GUI.Label(gRect, Loc.T("general"), gSel || gHov ? _goldCenter : _textCenter);
            // An invisible button over the slot takes the click; the slot and label only draw.
            if (GUI.Button(gRect, GUIContent.none, GUIStyle.none)) _selected = null;
            y += 48f;

            // Tab counts only include entries that match the current search, so each count equals
            // what that tab would list.
            var tabs = Tabs();
            // If the current tab is not in the tab list, the view falls back to All.
            if (!HasTab(tabs, _tab)) _tab = TrophyGroup.All;

            // tabs in two columns
            float tw = (r.width - 8f) * 0.5f;
            for (int i = 0; i < tabs.Count; i++)
            {
                // Tabs fill two per row, with i % 2 picking the column and i / 2 the row, rows 36
                // units apart; tab 3 lands in the right column of the second row.
                var rr = new Rect(r.x + (i % 2) * (tw + 8f), y + (i / 2) * 36f, tw, 30f);
                bool sel = tabs[i].Key == _tab;
                bool hov = rr.Contains(ev.mousePosition);
                ModHub.HubUI.Slot(rr, hov, sel);
                GUI.Label(new Rect(rr.x + 4f, rr.y, rr.width - 8f, rr.height),
                    Loc.T(TrophyCatalog.GroupKey(tabs[i].Key)) + " (" + tabs[i].Value + ")",
                    sel || hov ? _tabTextOn : _tabText);
                if (GUI.Button(rr, GUIContent.none, GUIStyle.none))
                {
                    _tab = tabs[i].Key;
                    // Switching tabs resets the list scroll so the new list starts at the top.
                    _listScroll = Vector2.zero;
                }
            }
            // Rounds the tab count up to whole rows, so 5 tabs take 3 rows, which is 108 units
            // plus 4.
            y += ((tabs.Count + 1) / 2) * 36f + 4f;

            var sRect = new Rect(r.x, y, r.width, 32f);
            var before = _search ?? "";
            // Coalescing on both sides keeps _search non-null for the Length check below.
            _search = ModHub.HubUI.TextField(sRect, before) ?? "";
            // A changed query resets the scroll, because the old offset may lie beyond the end of
            // a shorter list.
            if (_search != before) _listScroll = Vector2.zero;
            // Placeholder text drawn over the field while it is empty.
            if (_search.Length == 0)
                GUI.Label(new Rect(sRect.x + 10f, sRect.y, sRect.width - 20f, sRect.height),
                    Loc.T("search"), ModHub.HubUI.LabelDimStyle);
            y += 40f;

            var list = new Rect(r.x, y, r.width, r.yMax - y);
            var filtered = Filtered();
            if (filtered.Count == 0)
            {
                GUI.Label(new Rect(list.x, list.y + 10f, list.width, 30f), Loc.T("empty"), ModHub.HubUI.LabelCenterStyle);
                // Returns before the scroll view begins, so no scroll bar is drawn and
                // Begin/EndScrollView stay paired.
                return;
            }

            // 30 trophies, for example, give 30 * 50 = 1500 units of content.
            float contentH = filtered.Count * (RowH + RowGap);
            bool scroll = contentH > list.height;
            // When scrolling is needed, rows get 10 units narrower to leave room for the 3-unit
            // bar that ScrollBar draws at the right edge.
            var content = new Rect(0f, 0f, list.width - (scroll ? 10f : 0f), contentH);
            // GUIStyle.none for both bars hides Unity's own scroll bars; ScrollBar draws a thin
            // one instead.
            _listScroll = GUI.BeginScrollView(list, _listScroll, content, false, false, GUIStyle.none, GUIStyle.none);

            // Read after BeginScrollView, so the mouse position is in scroll-content coordinates
            // like the row rects.
            var mouse = Event.current.mousePosition;
            for (int i = 0; i < filtered.Count; i++)
            {
                var rrow = new Rect(0f, i * (RowH + RowGap), content.width, RowH);
                // Rows wholly outside the visible band, with a 2-unit margin, are skipped, so only
                // about list.height / 50 rows are drawn each pass.
                if (rrow.yMax < _listScroll.y - 2f || rrow.y > _listScroll.y + list.height + 2f)
                    continue;

                var e = filtered[i];
                bool sel = _selected == e.Prefab;
                bool hov = rrow.Contains(mouse);
                ModHub.HubUI.Slot(rrow, hov, sel);
                if (e.Icon != null)
                    ModHub.HubUI.DrawSprite(new Rect(rrow.x + 6f, rrow.y + 5f, 36f, 36f), e.Icon);
                GUI.Label(new Rect(rrow.x + 50f, rrow.y, rrow.width - 50f - 92f, rrow.height),
                    e.Name, sel || hov ? _goldLabel : _rowName);
                bool ov = _draft.Overrides.ContainsKey(e.Prefab);
                // The chance text turns gold when the draft holds an own-chance override for this
                // trophy.
                GUI.Label(new Rect(rrow.xMax - 96f, rrow.y, 88f, rrow.height),
                    ChanceText(e, _draft, 1), ov ? _rowValueGold : _rowValue);
                if (GUI.Button(rrow, GUIContent.none, GUIStyle.none)) _selected = e.Prefab;
            }

            GUI.EndScrollView();
            // Drawn after EndScrollView, in the list's own coordinates rather than scrolled ones.
            ScrollBar(list, _listScroll.y, contentH);
        }

        // ---- right column -------------------------------------------------
        static void DrawRight(Rect r, bool canEdit)
        {
            // without a selected trophy the right column shows the general
            // settings, otherwise the trophy's own settings
            bool scroll = _rightContentH > r.height;
            // The content height comes from the previous pass, because the true height is known
            // only after drawing; the first pass assumes 400. Content is never shorter than the
            // view.
            var content = new Rect(0f, 0f, r.width - (scroll ? 12f : 0f), Mathf.Max(_rightContentH, r.height));
            _rightScroll = GUI.BeginScrollView(r, _rightScroll, content, false, false, GUIStyle.none, GUIStyle.none);

            float y = 0f;
            float w = content.width;

            if (!canEdit)
            {
                // The read-only note takes precedence; the no-mod warning only shows when editing
                // is allowed.
                y = Hint(Loc.T("readonly"), 0f, y, w, _warn) + 8f;
            }
            else if (TrophyTweaksPlugin.ServerWithoutMod)
            {
                // joined server runs without this mod, so these edits would change nothing
                y = Hint(Loc.T("server_nomod"), 0f, y, w, _warn) + 8f;
            }

            // Greys out the following controls when editing is not allowed; the draw methods below
            // set it back to canEdit after changing it.
            GUI.enabled = canEdit;
            var t = _selected != null ? Find(_selected) : null;
            if (t == null)
            {
                // A selection that is not in the catalog is dropped, and the general settings are
                // shown instead.
                _selected = null;
                y = DrawGeneral(w, y, canEdit);
            }
            else
            {
                y = DrawTrophy(t, w, y, canEdit);
            }
            GUI.enabled = true;

            GUI.EndScrollView();
            // Stores this pass's height plus a 10-unit margin, which sizes the scroll view on the
            // next pass.
            _rightContentH = y + 10f;
            ScrollBar(r, _rightScroll.y, _rightContentH);
        }

        // ---- all trophies: global settings ---------------------------------
        static float DrawGeneral(float w, float y, bool canEdit)
        {
            // Each control reads from and writes straight into _draft and moves y down by its
            // height; the returned y becomes the column's content height.
            ModHub.HubUI.Header(new Rect(0f, y, w, 30f), Loc.T("general"));
            y += 38f;

            _draft.Enabled = ModHub.HubUI.Toggle(new Rect(0f, y, w, 30f), _draft.Enabled, Loc.T("enabled"));
            y += 38f;
            if (!_draft.Enabled)
            {
                y = Hint(Loc.T("disabled_note"), 0f, y, w, _hint) + 6f;
            }

            Divider(w, ref y);
            ModHub.HubUI.Header(new Rect(0f, y, w, 30f), Loc.T("how"));
            y += 36f;
            float bw = (w - 10f) * 0.5f;
            // Segment returns true only for a click on the inactive choice, so clicking the
            // current mode assigns nothing.
            if (Segment(new Rect(0f, y, bw, 38f), Loc.T("mode_mult"), _draft.Mode == ChanceMode.Multiply))
                _draft.Mode = ChanceMode.Multiply;
            if (Segment(new Rect(bw + 10f, y, bw, 38f), Loc.T("mode_fixed"), _draft.Mode == ChanceMode.Fixed))
                _draft.Mode = ChanceMode.Fixed;
            y += 50f;

            // Only the slider for the chosen mode is shown; the other mode's value stays in the
            // draft unchanged.
            if (_draft.Mode == ChanceMode.Multiply)
            {
                // Multiplier runs from 0 to 10, with buttons stepping 0.5 and the slider snapped
                // to 0.1; a value of 2 shows as ×2.0.
                _draft.Multiplier = SliderRow(new Rect(0f, y, w, 34f), Loc.T("multiplier"),
                    _draft.Multiplier, 0f, 10f, 0.5f, 0.1f,
                    v => "×" + v.ToString("0.0", Inv), 230f);
                y += 42f;
                y = Hint(Loc.T("hint_mult"), 0f, y, w, _hint) + 6f;
            }
            else
            {
                // Fixed chance is in percent from 0 to 100, with buttons stepping 1 and the slider
                // snapped to 0.5.
                _draft.FixedChance = SliderRow(new Rect(0f, y, w, 34f), Loc.T("chance"),
                    _draft.FixedChance, 0f, 100f, 1f, 0.5f, v => Pct(v), 230f);
                y += 42f;
                y = Hint(Loc.T("hint_fixed"), 0f, y, w, _hint) + 6f;
            }

            Divider(w, ref y);
            ModHub.HubUI.Header(new Rect(0f, y, w, 30f), Loc.T("extra"));
            y += 36f;
            // Star bonus runs from 0 to 100 percent, with buttons stepping 5 and whole-percent
            // snapping, and shows as +20% for 20.
            _draft.StarBonus = SliderRow(new Rect(0f, y, w, 34f), Loc.T("star_bonus"),
                _draft.StarBonus, 0f, 100f, 5f, 1f,
                v => "+" + v.ToString("0", Inv) + "%", 230f);
            y += 44f;

            _draft.FirstGuaranteed = ModHub.HubUI.Toggle(new Rect(0f, y, w, 30f), _draft.FirstGuaranteed, Loc.T("first"));
            y += 36f;
            _draft.AffectBosses = ModHub.HubUI.Toggle(new Rect(0f, y, w, 30f), _draft.AffectBosses, Loc.T("bosses"));
            y += 42f;
            // Re-enables the GUI so the hints below draw at full strength in read-only mode too;
            // DrawRight resets GUI.enabled afterwards.
            GUI.enabled = true;

            y = Hint(Loc.T("hint_own"), 0f, y, w, _hint) + 4f;
            y = Hint(Loc.T("hint_first"), 0f, y, w, _hint) + 4f;
            y = Hint(Loc.T("hint_pity"), 0f, y, w, _hint);
            return y;
        }

        // ---- one trophy: what it is, where it drops, its own chance --------
        static float DrawTrophy(TrophyEntry e, float w, float y, bool canEdit)
        {
            // The header block takes 76 units: a 64-unit icon slot with the name and the prefab
            // and group line beside it.
            var ic = new Rect(0f, y, 64f, 64f);
            ModHub.HubUI.Slot(ic, false, true);
            if (e.Icon != null) ModHub.HubUI.DrawSprite(new Rect(ic.x + 6f, ic.y + 6f, 52f, 52f), e.Icon);
            GUI.Label(new Rect(78f, y + 2f, w - 78f, 34f), e.Name, _bigHeader);
            GUI.Label(new Rect(78f, y + 36f, w - 78f, 24f),
                e.Prefab + "  ·  " + Loc.T(TrophyCatalog.GroupKey(e.Group)), ModHub.HubUI.LabelDimStyle);
            y += 76f;

            Divider(w, ref y);
            ModHub.HubUI.Header(new Rect(0f, y, w, 30f), Loc.T("dropped_by"));
            y += 34f;

            foreach (var s in e.Sources)
            {
                // Each source is computed from the draft at level 1 with the last argument false,
                // unlike the own-chance seed below, which passes true.
                float now = _draft.Compute(e.Prefab, s.BaseChance, 1, s.Boss, false);
                GUI.Label(new Rect(0f, y, w * 0.45f, 26f), s.CreatureName, ModHub.HubUI.LabelStyle);
                // Shows base and computed chance in percent; the value turns gold when they differ
                // by more than 0.0001, which is 0.01 percentage points.
                GUI.Label(new Rect(w * 0.45f, y, w * 0.55f, 26f),
                    Loc.F("vanilla_now", Pct(s.BaseChance * 100f), Pct(now * 100f)),
                    Mathf.Abs(now - s.BaseChance) > 0.0001f ? _rowValueGold : _rowValue);
                y += 28f;
            }

            // star bonus preview at the highest base chance
            if (_draft.StarBonus > 0f && _draft.Enabled && (!e.Boss || _draft.AffectBosses))
            {
                // The 2 and 3 below are the level argument, evaluated at the trophy's highest base
                // chance. The line only shows when a bonus is set, the settings are enabled, and
                // bosses are included if this is a boss trophy.
                float hi = e.MaxBase;
                string b2 = Pct(_draft.Compute(e.Prefab, hi, 2, e.Boss, false) * 100f);
                string b3 = Pct(_draft.Compute(e.Prefab, hi, 3, e.Boss, false) * 100f);
                GUI.Label(new Rect(0f, y, w, 24f), Loc.F("stars", b2, b3), ModHub.HubUI.LabelDimStyle);
                y += 28f;
            }
            y += 4f;

            Divider(w, ref y);
            // own chance
            bool has = _draft.Overrides.TryGetValue(e.Prefab, out float pct);
            // TryGetValue leaves pct at 0 when the draft has no override for this trophy.
            bool take = ModHub.HubUI.Toggle(new Rect(0f, y, w, 30f), has, Loc.T("own_chance"));
            // Switching the toggle on seeds the override with the computed level-1 chance at the
            // highest base, in percent snapped to 0.5; 0.0437 becomes 4.37 and then 4.5.
            if (take && !has)
            {
                pct = Snap(_draft.Compute(e.Prefab, e.MaxBase, 1, e.Boss, true) * 100f, 0.5f);
                _draft.Overrides[e.Prefab] = pct;
                has = true;
            }
            else if (!take && has)
            {
                // Switching it off removes the override, so the trophy goes back to the general
                // settings.
                _draft.Overrides.Remove(e.Prefab);
                has = false;
            }
            y += 38f;

            // The slider is greyed out while there is no override.
            GUI.enabled = canEdit && has;
            // Without an override the slider previews the computed chance, and its result is not
            // stored, so dragging it changes nothing.
            float shown = has ? pct : (_draft.Compute(e.Prefab, e.MaxBase, 1, e.Boss, true) * 100f);
            float nv = SliderRow(new Rect(0f, y, w, 34f), Loc.T("chance"),
                shown, 0f, 100f, 1f, 0.5f, v => Pct(v), 230f);
            // The slider value is written back only when an override exists.
            if (has) _draft.Overrides[e.Prefab] = nv;
            y += RowH;
            GUI.enabled = true;

            if (e.Boss && !_draft.AffectBosses) y = Hint(Loc.T("boss_note"), 0f, y, w, _warn) + 4f;
            if (!_draft.Enabled) y = Hint(Loc.T("disabled_note"), 0f, y, w, _hint) + 4f;

            // Leaves GUI.enabled where DrawRight set it before calling this method.
            GUI.enabled = canEdit;
            return y;
        }

        // ---- bottom bar: default / cancel / apply ---------------------------
        static void DrawBottom(Rect win, bool canEdit)
        {
            // Worked out once before the buttons; a click in this pass changes _draft, but the
            // buttons and status line use the earlier state until the next pass.
            bool dirty = !_draft.SameAs(_base);
            float bw = 230f, bh = 42f, gap = 16f;
            float rowW = bw * 3f + gap * 2f;
            // Three 230-unit buttons with 16-unit gaps span 722 units, centred horizontally 92
            // units above the window's bottom edge.
            float bx = win.center.x - rowW * 0.5f;
            float by = win.yMax - 92f;

            GUI.enabled = canEdit;
            if (ModHub.HubUI.Button(new Rect(bx, by, bw, bh), Loc.T("vanilla")))
                _draft = TrophySettings.Vanilla();
            // Cancel and Apply are active only when editing is allowed and the draft differs from
            // the base.
            GUI.enabled = canEdit && dirty;
            if (ModHub.HubUI.Button(new Rect(bx + bw + gap, by, bw, bh), Loc.T("cancel")))
                _draft = _base.Clone();
            if (ModHub.HubUI.Button(new Rect(bx + (bw + gap) * 2f, by, bw, bh), Loc.T("apply")))
                Apply();
            GUI.enabled = true;

            string line;
            GUIStyle st = ModHub.HubUI.LabelCenterStyle;
            // The line shows a status message that has not yet timed out first, then the unsaved
            // note, then the hint naming the hub key.
            if (_status != null && Time.unscaledTime < _statusUntil)
            {
                line = _status;
                st = _goldCenter;
            }
            else if (dirty && canEdit)
                line = Loc.T("unsaved");
            else
                line = Loc.F("close_hint", ModHub.ModHubAPI.HubKey);
            GUI.Label(new Rect(win.x + 24f, win.yMax - 44f, win.width - 48f, 22f), line, st);
        }

        static void Apply()
        {
            // What is saved or sent is a clone of the draft, not the draft object that the
            // controls keep editing.
            var s = _draft.Clone();
            // On the server the settings are saved locally and then broadcast, and the saved
            // status is shown.
            if (Net.IsServer)
            {
                TrophyTweaksPlugin.SaveLocal(s);
                Net.Broadcast();
                SetStatus(Loc.T("saved"));
            }
            else if (Net.ServerSettings != null)
            {
                // A client with server settings sends them to the server instead of saving
                // locally. The status shows whether the send call succeeded; a failed send keeps
                // the draft unsaved.
                bool sent = Net.SendToServer(s);
                SetStatus(sent ? Loc.T("sent") : Loc.T("send_fail"));
                if (!sent) return;
            }
            else
            {
                // no server settings: save locally
                TrophyTweaksPlugin.SaveLocal(s);
                SetStatus(Loc.T("saved"));
            }
            // _base is set after a save or a send that went out, so the draft counts as unchanged
            // afterwards.
            _base = s.Clone();
        }

        static void SetStatus(string text)
        {
            _status = text;
            // Messages stay up for three seconds of unscaled time.
            _statusUntil = Time.unscaledTime + 3f;
        }

        // ---- drawing helpers ----------------------------------------------
        // wrapped text that reports its own height; hints can have 1 or 2 lines
        static float Hint(string text, float x, float y, float w, GUIStyle style)
        {
            // CalcHeight at the given width returns the wrapped height, so the next y lands just
            // below the last line.
            float h = style.CalcHeight(new GUIContent(text), w);
            GUI.Label(new Rect(x, y, w, h), text, style);
            return y + h;
        }

        static void Divider(float w, ref float y)
        {
            // Advances y by 22 units: 8 above the 1-unit line and 14 from its top to the next
            // control.
            y += 8f;
            var c = ModHub.HubUI.GoldDim;
            Fill(new Rect(0f, y, w, 1f), new Color(c.r, c.g, c.b, 0.7f));
            y += 14f;
        }

        /// <summary>Draws a filled rect in the given colour, using a white pixel tinted by GUI.color.</summary>
        static void Fill(Rect r, Color c)
        {
            if (_px == null)
            {
                _px = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                _px.SetPixel(0, 0, Color.white);
                _px.Apply();
                // HideAndDontSave keeps the texture out of saves and from being unloaded as an
                // unused asset.
                _px.hideFlags = HideFlags.HideAndDontSave;
            }
            var old = GUI.color;
            // Multiplies by the current GUI alpha so fills fade with the rest of the GUI, then
            // restores GUI.color.
            GUI.color = new Color(c.r, c.g, c.b, c.a * old.a);
            GUI.DrawTexture(r, _px);
            GUI.color = old;
        }

        static void ScrollBar(Rect area, float scroll, float contentH)
        {
            if (contentH <= area.height) return;
            // The thumb height is the visible share of the track with a 30-unit minimum; a
            // 400-high area over 1600 units of content gives a 100-unit thumb.
            float barH = Mathf.Max(30f, area.height * area.height / contentH);
            // t is the scroll position as a fraction of the scrollable range, and the thumb
            // travels over the track minus its own height.
            float t = Mathf.Clamp01(scroll / (contentH - area.height));
            Fill(new Rect(area.xMax - 3f, area.y, 3f, area.height), new Color(0f, 0f, 0f, 0.35f));
            var cc = ModHub.HubUI.Gold;
            Fill(new Rect(area.xMax - 3f, area.y + t * (area.height - barH), 3f, barH),
                new Color(cc.r, cc.g, cc.b, 0.8f));
        }

        static bool Segment(Rect r, string text, bool active)
        {
            // Hover counts only while the GUI is enabled, so disabled segments don't light up.
            bool hov = GUI.enabled && r.Contains(Event.current.mousePosition);
            ModHub.HubUI.Slot(r, hov, active);
            GUI.Label(r, text, active ? _goldCenter : hov ? _tabTextOn : _textCenter);
            // A click on the already active segment returns false.
            return GUI.Button(r, GUIContent.none, GUIStyle.none) && !active;
        }

        // label, then on the right: [-] value [+] and a slider between them
        static float SliderRow(Rect r, string label, float value, float min, float max,
            float buttonStep, float snap, Func<float, string> format, float labelW)
        {
            // Fill colours use 0.45 alpha when the GUI is disabled, so the drawn track dims with
            // the other controls.
            float a = GUI.enabled ? 1f : 0.45f;
            GUI.Label(new Rect(r.x, r.y, labelW, r.height), label, ModHub.HubUI.LabelStyle);

            // The layout runs from the right: a 92-wide value box at the right edge, the + button
            // 12 units left of it, the - button just after the label, and the track between the
            // buttons with 16 units of padding.
            var bm = new Rect(r.x + labelW, r.y + (r.height - 30f) * 0.5f, 30f, 30f);
            var bv = new Rect(r.xMax - 92f, r.y + (r.height - 32f) * 0.5f, 92f, 32f);
            var bp = new Rect(bv.x - 12f - 30f, bm.y, 30f, 30f);
            // Button steps are applied before the slider, and the final clamp keeps them in range:
            // 9.8 plus 0.5 gives 10.3, which snaps to 10.3 and clamps to 10.
            if (ModHub.HubUI.Button(bm, "-")) value -= buttonStep;
            if (ModHub.HubUI.Button(bp, "+")) value += buttonStep;

            float left = bm.xMax + 16f, right = bp.x - 16f;
            var track = new Rect(left, r.y + r.height * 0.5f - 3f, right - left, 6f);
            // InverseLerp gives the fill fraction, clamped to 0..1; a value of 25 over 0..100
            // fills a quarter of the track.
            float t = Mathf.InverseLerp(min, max, value);
            var c = ModHub.HubUI.Gold;
            Fill(track, new Color(0f, 0f, 0f, 0.6f * a));
            Fill(new Rect(track.x, track.y, track.width * t, track.height),
                new Color(c.r, c.g, c.b, a));

            var sr = new Rect(track.x, r.y + (r.height - 18f) * 0.5f, track.width, 18f);
            // The slider has no track style, so the fill drawn above is the visible track.
            value = GUI.HorizontalSlider(sr, value, min, max, GUIStyle.none, ModHub.HubUI.ThumbStyle);
            // Snaps before clamping: with a snap of 0.5, a drag to 37.26 becomes 37.5.
            value = Mathf.Clamp(Snap(value, snap), min, max);

            ModHub.HubUI.Slot(bv, false, GUI.enabled);
            GUI.Label(bv, format(value), GUI.enabled ? _valueBox : _valueBoxOff);
            return value;
        }

        /// <summary>
        /// Rounds to the nearest multiple of step, so Snap(0.27, 0.1) gives 0.3.
        /// </summary>
        static float Snap(float v, float step) => Mathf.Round(v / step) * step;
        /// <summary>
        /// Below 10 percent one decimal shows when it is non-zero, so 4.5 gives 4.5% and 4 gives
        /// 4%; from 10 up, only whole numbers show, so 42.3 gives 42%.
        /// </summary>
        static string Pct(float percent)
            => percent.ToString(percent < 10f ? "0.#" : "0", Inv) + "%";
        /// <summary>
        /// Invariant culture keeps a dot as the decimal mark whatever the player's locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Chance of a row: min/max over all sources at the given level. Text only.</summary>
        static string ChanceText(TrophyEntry e, TrophySettings s, int level)
        {
            // min starts at 1 and max at 0, so for chances in 0..1 the first source sets both.
            float min = 1f, max = 0f;
            foreach (var src in e.Sources)
            {
                float c = s.Compute(e.Prefab, src.BaseChance, level, src.Boss, false);
                if (c < min) min = c;
                if (c > max) max = c;
            }
            // An entry with no sources shows a dash instead of the untouched start values.
            if (e.Sources.Count == 0) return "-";
            // Shows a single value when all sources agree within 0.0001, otherwise a range such as
            // 2%–5%.
            return Mathf.Abs(max - min) < 0.0001f
                ? Pct(max * 100f)
                : Pct(min * 100f) + "–" + Pct(max * 100f);
        }

        // ---- list / tabs / search -------------------------------------------
        static TrophyEntry Find(string prefab)
        {
            // Linear scan by prefab name; the first match wins.
            foreach (var e in _catalog)
                if (e.Prefab == prefab) return e;
            return null;
        }

        static bool Matches(TrophyEntry e)
        {
            // An empty or whitespace-only query matches every entry.
            if (string.IsNullOrEmpty(_search)) return true;
            string q = _search.Trim();
            if (q.Length == 0) return true;
            // Display and creature names are compared culture-aware and the prefab name ordinally,
            // all ignoring case; the query may match anywhere inside any of them.
            if (e.Name != null && e.Name.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
            if (e.Prefab.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            foreach (var s in e.Sources)
                if (s.CreatureName != null && s.CreatureName.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    return true;
            return false;
        }

        static List<TrophyEntry> Filtered()
        {
            var r = new List<TrophyEntry>();
            foreach (var e in _catalog)
                if ((_tab == TrophyGroup.All || e.Group == _tab) && Matches(e)) r.Add(e);
            return r;
        }

        static List<KeyValuePair<TrophyGroup, int>> Tabs()
        {
            // One counter per TrophyGroup member, indexed by each group's int value.
            var counts = new int[Enum.GetValues(typeof(TrophyGroup)).Length];
            foreach (var e in _catalog)
            {
                if (!Matches(e)) continue;
                counts[(int)e.Group]++;
                // Each matching entry counts toward its own group and toward All.
                counts[(int)TrophyGroup.All]++;
            }
            var list = new List<KeyValuePair<TrophyGroup, int>>();
            for (int i = 0; i < counts.Length; i++)
            {
                var g = (TrophyGroup)i;
                // Empty groups are left out, except All and the current tab, so the selected tab
                // stays visible when a search empties it.
                if (g != TrophyGroup.All && counts[i] <= 0 && g != _tab) continue;
                list.Add(new KeyValuePair<TrophyGroup, int>(g, counts[i]));
            }
            return list;
        }

        static bool HasTab(List<KeyValuePair<TrophyGroup, int>> tabs, TrophyGroup g)
        {
            foreach (var p in tabs) if (p.Key == g) return true;
            return false;
        }
    }
}
