using System.Collections.Generic;
using GameplayEntities;
using JumboBurger;
using Mirror;
using SharedAssembly;
using TMPro;
using UnityEngine;

namespace SBGItems;

internal static class Hud
{
    private const string LabelName = "SBGItemsLabel";
    private static float toastUntil;
    private static GUIStyle style, small;
    private static Shader shader;
    private static bool shaderSearched;

    /// <summary>
    /// Seeds are never removed, so this set grows for the whole session.
    /// </summary>
    private static readonly HashSet<int> toasted = new HashSet<int>();
    private static readonly Dictionary<uint, Material> mats = new Dictionary<uint, Material>();
    private static string toast = "";

    public static void Toast(string text)
    {
        toast = text;
        // Unscaled time, so a paused or slowed game does not stretch the 3 s display.
        toastUntil = Time.unscaledTime + 3f;
    }

    // Post on HotkeyUi.SetInventoryHotkeyData: the game redraws the icon here, so the item's look is
    // applied after it.
    private static void Post_SetInventoryHotkeyData(HotkeyUi hotkey, PlayerInventory inventory,
                                                    int inventorySlotIndex)
    {
        if (Rt.Dead || Safe.Off("Hud.Post_SetInventoryHotkeyData")) return;
        try
        {
            if (hotkey == null || inventory == null || inventorySlotIndex < 0 || inventorySlotIndex >= inventory.slots.Count) return;
            var slot = Game.EffectiveSlot(inventory, inventorySlotIndex);
            // Show the item, or clear it when the game has already switched the slot to what it really holds.
            var item = Marker.Decode(slot.validationSeed, Rt.GateOn);
            // A marker whose item's base type differs from the slot's real type is stale, so the
            // slot shows as plain.
            if (item != ModItem.None && ItemDefs.Get(item).BaseType != (int)slot.itemType) item = ModItem.None;

            var icon = Game.HotkeyIcon(hotkey);
            if (icon == null) return;

            var color = icon.color;
            var def = ItemDefs.Get(item);
            var look = item == ModItem.None ? null : Looks.Icon(item);
            if (look != null)
            {
                icon.sprite = look;
                // Only the colour is reset to white so the custom sprite shows unmodulated; alpha
                // is kept.
                color.r = color.g = color.b = 1f;
                icon.color = color;
            }
            else
            {
                // Tint is packed as 0xRRGGBB; for example 0x33CC66 gives r = 0x33 / 255 = 0.2.
                color.r = item == ModItem.None ? 1f : (def.Tint >> 16 & 255) / 255f;
                color.g = item == ModItem.None ? 1f : (def.Tint >> 8 & 255) / 255f;
                color.b = item == ModItem.None ? 1f : (def.Tint & 255) / 255f;
                icon.color = color;
            }

            var parent = icon.transform.parent;
            var lbl = parent.Find(LabelName);
            if (item == ModItem.None || look != null)
            {
                if (lbl != null) lbl.gameObject.SetActive(false);
                // Toasts are keyed by validation seed, so each item announces itself once, and
                // only for the local player's own inventory.
                if (item != ModItem.None && inventory == GameManager.LocalPlayerInventory && toasted.Add(slot.validationSeed))
                    Toast(def.Toast);
                return;
            }
            if (lbl == null) lbl = NewLabel(parent);
            lbl.gameObject.SetActive(true);
            lbl.GetComponent<TextMeshProUGUI>().text = def.Label;
            if (inventory == GameManager.LocalPlayerInventory && toasted.Add(slot.validationSeed))
                Toast(def.Toast);
        }
        catch (System.Exception e) { Safe.FailSoft("Hud.Post_SetInventoryHotkeyData", e); }
    }

    // The selected row gets the item's name, every other row loses its own overlay.
    private static void Post_SelectInternal(Hotkeys __instance)
    {
        if (Rt.Dead || Safe.Off("Hud.Post_SelectInternal")) return;
        try
        {
            HotkeyUi[] uis = Game.HotkeyUis(__instance);
            int sel = Game.HotkeySelected(__instance);
            HotkeyMode mode = Game.HotkeyModeOf(__instance);
            if (uis == null || sel < 0 || sel >= uis.Length) return;
            HotkeyUi chosen = uis[sel];
            PlayerInventory where = mode == HotkeyMode.Spectator
                ? (GameManager.LocalPlayerAsSpectator != null && GameManager.LocalPlayerAsSpectator.TargetPlayer != null
                      ? GameManager.LocalPlayerAsSpectator.TargetPlayer.Inventory : null)
                : GameManager.LocalPlayerInventory;
            ModItem item = ModItem.None;
            // Hotkey row 0 has no inventory slot, so row sel maps to slot sel - 1.
            if (Rt.GateOn && sel > 0 && where != null && (mode == HotkeyMode.Normal || mode == HotkeyMode.Spectator)
                && sel - 1 < where.slots.Count)
            {
                var held = Game.EffectiveSlot(where, sel - 1);
                item = Marker.Decode(held.validationSeed, true);
                if (item != ModItem.None && ItemDefs.Get(item).BaseType != (int)held.itemType) item = ModItem.None;
            }
            // Iterates a copy because SetName removes entries from renamed.
            foreach (var hk in new List<HotkeyUi>(renamed))
                if (hk != chosen) SetName(hk, null);
            SetName(chosen, item == ModItem.None ? null : ItemDefs.Get(item).Name);
        }
        catch (System.Exception e) { if (Safe.FailSoft("Hud.Post_SelectInternal", e)) try { foreach (var hk in new List<HotkeyUi>(renamed)) SetName(hk, null); } catch (System.Exception) { } }
    }

    // Put `text` on a hotkey's name via its own TMP, hiding the game's name element meanwhile and
    // enabling it again when the name is cleared.
    private static readonly HashSet<HotkeyUi> renamed = new HashSet<HotkeyUi>();

    private static void SetName(HotkeyUi hk, string text)
    {
        Behaviour element = hk == null ? null : Game.HotkeyName(hk);
        // A destroyed hotkey or missing name element is dropped from the set so nothing later
        // tries to re-enable it.
        if (element == null) { renamed.Remove(hk); return; }
        if (text == null)
        {
            // Re-enables only an element this class disabled, so one the game hid itself stays
            // hidden.
            if (renamed.Remove(hk)) element.enabled = true;
            return;
        }
        element.enabled = false;
        var tmp = element.GetComponent<TMP_Text>();
        if (tmp != null) tmp.text = text;
        renamed.Add(hk);
    }

    // One overlay label per slot, sized as the bottom third and raycast off so it cannot eat clicks aimed at
    // the icon.
    private static Transform NewLabel(Transform parent)
    {
        var go = new GameObject(LabelName, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchorMin = new Vector2(0f, 0f);
        // Anchored to the bottom 35% of the slot.
        rt.anchorMax = new Vector2(1f, 0.35f);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        var tmp = go.AddComponent<TextMeshProUGUI>();
        tmp.fontSize = 14f;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.raycastTarget = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        tmp.color = Color.white;
        tmp.fontStyle = FontStyles.Bold;
        return rt;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void OnGui()
    {
        if ((Rt.Dead && !Rt.GateOn) || Safe.Off("Hud.OnGui")) return;
        // F7 Give command: OnGUI runs on the local machine, so this is F7 on your own keyboard.
        var k = Event.current;
        if (k != null && k.type == EventType.KeyDown && (int)k.keyCode == 288)
            Safe.Run("Give.DebugGive", Give.DebugGive);
        Event e = k;
        // Keys are read on any event, but drawing only happens on Repaint.
        if (e == null || e.type != EventType.Repaint) return;
        // Built lazily because GUI.skin is only usable inside OnGUI.
        if (style == null)
            style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16, fontStyle = FontStyle.Bold, normal = { textColor = Color.white }
            };
        float y = 8f;
        // Prediction HUD first, so a pending line sits under the "aim to see" banner instead of on
        // top of it. Gated the same way as every other active effect line below.
        if (Rt.GateOn) Insight.OnGui();
        if (Time.unscaledTime < toastUntil) Line(ref y, toast);
        if (Rt.GateOn)
        {
            // Each active effect on its own line.
            uint lp = Game.LocalNetId();
            if (Effects.IsActive(lp, ModItem.Headphones)) Line(ref y, ItemDefs.Get(ModItem.Headphones).Name + ": shield up");
            Fx cf = Effects.Find(lp, ModItem.Curry);
            if (cf != null)
            {
                // Remaining time goes negative once the effect expires, and the line then
                // disappears.
                float left = (float)(cf.T0 + cf.Duration - NetworkTime.time);
                if (left > 0f) Line(ref y, ItemDefs.Get(ModItem.Curry).Name + ": " + left.ToString("0.0") + " s");
            }
            Fx bj = Effects.Find(lp, ModItem.BrianJr);
            if (bj != null)
            {
                float left = (float)(bj.T0 + bj.Duration - NetworkTime.time);
                if (left > 0f) Line(ref y, ItemDefs.Get(ModItem.BrianJr).Name + ": " + left.ToString("0.0") + " s");
            }
            Fx ins = Effects.Find(lp, ModItem.Insight);
            if (ins != null)
            {
                float left = (float)(ins.T0 + ins.Duration - NetworkTime.time);
                if (left > 0f) Line(ref y, "Insight: aim to see your shot, " + left.ToString("0") + " s");
            }
            if (TheWorld.Running) Line(ref y, "The World: " + TheWorld.Left().ToString("0.0") + " s");
        }
        Status(y);
    }

    // A persistent line once the mod is not running, because a console warning alone does not tell a
    // player at a glance they are off. Stays quiet on a disabled side, where off is the point.
    private static void Status(float y)
    {
        string text = null;
        if (Rt.GateOn) text = "SBGItems on";
        else if (NetworkServer.active)
        {
            // Only when a client actually joined.
            if (NetworkServer.connections.Count > 1 && Rt.Reason != GateReason.NotEos
                && Rt.Reason != GateReason.Disabled)
                text = "SBGItems off (" + (Rt.ReasonDetail.Length > 0 ? Rt.ReasonDetail : GateLogic.Text(Rt.Reason)) + ")";
        }
        else if (NetworkClient.active && Time.unscaledTime - Rt.ClientSince > 6f)
            text = "SBGItems off (" + GateLogic.Text(Rt.ClientReason) + ")";
        if (text == null) return;
        // Derived from style, which OnGui has always created before calling Status.
        if (small == null)
            small = new GUIStyle(style) { fontSize = 12, fontStyle = FontStyle.Normal, normal = { textColor = new Color(1f, 1f, 1f, 0.6f) } };
        GUI.Label(new Rect(0f, y, Screen.width, 20f), text, small);
    }

    private static void Line(ref float y, string text)
    {
        GUI.Label(new Rect(0f, y, Screen.width, 26f), text, style);
        // Lines step 24 px while each rect is 26 px high, so neighbouring rects overlap by 2 px.
        y += 24f;
    }

    /// <summary>One material per tint, shared by the reticle and the prediction dot.</summary>
    public static Material Mat(Color c)
    {
        // Packs the colour into 0xRRGGBB with alpha ignored, so tints differing only in alpha
        // share one material. Each cast truncates: (1, 0.5, 0) gives 255, 127, 0, which is key
        // 0xFF7F00.
        uint key = (uint)(c.r * 255) << 16 | (uint)(c.g * 255) << 8 | (uint)(c.b * 255);
        if (mats.TryGetValue(key, out var m)) return m;
        // The shader search runs once per session; if it fails, every new tint gets a null
        // material.
        if (!shaderSearched)
        {
            shaderSearched = true;
            foreach (var name in new[] { "Universal Render Pipeline/Unlit", "Sprites/Default", "Unlit/Color" })
                if ((shader = Shader.Find(name)) != null) break;
        }
        // With no shader found, null is cached under the key too, so later calls for that tint
        // return null without searching again.
        m = shader == null ? null : new Material(shader) { color = c };
        mats[key] = m;
        return m;
    }
}
