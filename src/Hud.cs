/*
 * Swaps the look of hotkeys whose inventory slot holds a mod item, and draws the mod's on-screen
 * text lines. Pre_SetInventoryHotkeyData decodes the slot's validation seed and stores the hotkey,
 * item, seed and icon in the ctx fields. Within the same pass, Pre_SetIcon swaps in that icon, and
 * Post_SetInventoryHotkeyData then tints the icon or shows an extra label. It also toasts each
 * seed once. Post_SelectInternal shows the item's name on the selected hotkey, and Abort puts back
 * every colour, label and name these touched.
 */
namespace SBGItems;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class Hud
{
  // A second label under each hotkey, for the item in its slot.
  private const string LabelName = "SBGItemsLabel";
  /// <summary>
  /// Per-hotkey cache of the icon Image found through Game.HotkeyIcon, our extra label and its
  /// text, and whether that label is shown, so later passes only write when something changed.
  /// </summary>
  private sealed class Cell { public Image Icon; public Transform Label; public TextMeshProUGUI Text; public bool LabelOn; }
  /// <summary>
  /// Seeds already announced; HashSet.Add returns false for a seed seen before, so each seed toasts
  /// at most once.
  /// </summary>
  private static readonly HashSet<int> toasted = new();
  /// <summary>
  /// Keyed by packed 8-bit RGB (see Mat); alpha is not part of the key.
  /// </summary>
  private static readonly Dictionary<uint, Material> mats = new();
  private static string toast = "";
  /// <summary>
  /// Deadline in unscaled time; OnGui draws the toast only while unscaledTime is below it.
  /// </summary>
  private static float toastUntil;
  /// <summary>
  /// Both styles are built lazily inside OnGui, the only place GUI.skin may be read.
  /// </summary>
  private static GUIStyle style;
  private static GUIStyle small;
  private static readonly Dictionary<HotkeyUi, Cell> cells = new();
  // The hotkeys whose game name is currently replaced.
  private static readonly HashSet<HotkeyUi> renamed = new();
  private static UnityEngine.Shader shader;
  /// <summary>
  /// Set after the first search even when nothing was found, so a missing shader is never searched
  /// for again.
  /// </summary>
  private static bool shaderSearched;

  /// <summary>
  /// Replaces any toast still showing; e.g. a call at unscaledTime 10.0 shows the text until 13.0,
  /// whatever the time scale.
  /// </summary>
  public static void Toast(string text)
  {
    toast = text;
    toastUntil = UnityEngine.Time.unscaledTime + 3f;
  }

  // Whether any hotkey was recoloured or labelled, so the reset below has
  // something to put back.
  private static bool barDirty;
  // The one hotkey the current pass is setting, and what the effect gave it,
  // so the matching SetIcon can put its icon in, in the same pass.
  private static HotkeyUi ctxHk;
  private static Sprite ctxSprite;
  private static ModItem ctxItem;
  private static int ctxSeed;

  private static void Pre_SetInventoryHotkeyData(
    HotkeyUi hotkey,
    PlayerInventory inventory,
    int inventorySlotIndex)
  {
    // Cleared first, so a pass that returns early leaves nothing for Pre_SetIcon or the postfix to
    // act on.
    ctxHk = null; ctxSprite = null;
    if (Rt.Dead || Safe.Off("Hud.Post_SetInventoryHotkeyData")) return;
    try
    {
      // A null hotkey or inventory, or an index outside slots, leaves the hotkey to the game
      // alone.
      if (hotkey == null || inventory == null
          || inventorySlotIndex < 0
          || inventorySlotIndex >= inventory.slots.Count) return;
      InventorySlot slot = Game.EffectiveSlot(inventory, inventorySlotIndex);
      ModItem item = Marker.Decode(slot.validationSeed, Rt.GateOn);
      // The seed can repeat across kinds; the item must still be
      // in this slot's own category, or the hijack is dropped.
      if (item != ModItem.None && ItemDefs.Get(item).BaseType != (int)slot.itemType)
        item = ModItem.None;
      ctxItem = item;
      ctxSeed = slot.validationSeed;
      // Only the effect's own icon, so a plain carry slot is untouched.
      ctxSprite = item == ModItem.None ? null : Looks.Icon(item);
      // Set last, so a throw above leaves ctxHk null and the other two patches do nothing.
      ctxHk = hotkey;
    }
    catch (Exception e) { ctxHk = null; ctxSprite = null; Safe.FailSoft("Hud.Post_SetInventoryHotkeyData", e); }
  }

  // Runs when the game fills the hotkey's icon, still in the pass it draws in.
  private static void Pre_SetIcon(HotkeyUi __instance, ref Sprite icon)
  {
    // Only the hotkey recorded in this pass is changed, and a null incoming icon stays null, so an
    // empty slot stays empty.
    if (ctxSprite == null || icon == null || __instance != ctxHk) return;
    if (Rt.Dead) return;
    try { icon = ctxSprite; }
    catch (Exception e) { Safe.FailSoft("Hud.Post_SetInventoryHotkeyData", e); }
  }

  // The effect's looks for the hotkey the hijack just filled, which only here
  // are known: the icon in its colour, and the label.
  private static void Post_SetInventoryHotkeyData(
    HotkeyUi hotkey,
    PlayerInventory inventory)
  {
    // Copied and cleared at once, so a later call for another hotkey cannot reuse this pass's
    // values.
    HotkeyUi ctx = ctxHk;
    if (ctx == null || ctx != hotkey) return;
    ModItem item = ctxItem;
    Sprite spr = ctxSprite;
    ctxHk = null; ctxSprite = null;
    if (Rt.Dead || Safe.Off("Hud.Post_SetInventoryHotkeyData")) return;
    try
    {
      // A Cell is made on first sight of a hotkey and kept for every later pass.
      if (!cells.TryGetValue(ctx, out Cell cell)) cells[ctx] = cell = new Cell();
      if (cell.Icon == null)
      {
        cell.Icon = Game.HotkeyIcon(ctx);
        if (cell.Icon == null) return; // the game's layout moved; nothing to recolour
      }
      Image img = cell.Icon;
      ItemDef def = ItemDefs.Get(item);
      if (item != ModItem.None)
        barDirty = true;
      // The effect's own icon needs no tint; the tint is the fallback for an
      // item without one.
      bool clean = item == ModItem.None || spr != null;
      // Tint is unpacked as 0xRRGGBB; e.g. 0x73D940 gives r 115/255 ≈ 0.45, g 217/255 ≈ 0.85, b
      // 64/255 ≈ 0.25.
      float r = clean ? 1f : ((def.Tint >> 16) & 255) / 255f;
      float g = clean ? 1f : ((def.Tint >> 8) & 255) / 255f;
      float b = clean ? 1f : (def.Tint & 255) / 255f;
      // Only RGB is compared and written; alpha stays as the game set it.
      Color c = img.color;
      if (c.r != r || c.g != g || c.b != b)
      {
        c.r = r; c.g = g; c.b = b;
        img.color = c;
      }
      // Either a plain slot or an item with its own icon: white icon, no label, but a mod item
      // still gets its toast.
      if (clean)
      {
        // Put back what this pass painted over.
        if (cell.LabelOn)
        {
          cell.LabelOn = false;
          if (cell.Label != null) cell.Label.gameObject.SetActive(false);
        }
        if (item != ModItem.None && inventory == GameManager.LocalPlayerInventory
            && toasted.Add(ctxSeed))
          Toast(def.Toast);
        return;
      }
      // Find reuses a label already under the slot, so a fresh Cell never adds a second one.
      if (cell.Label == null)
      {
        // Find our label per hotkey, or build one in the game's own style,
        // kept apart from it so the reset never deactivates the game's number.
        Transform slotT = img.transform.parent;
        cell.Label = slotT.Find(LabelName) ?? NewLabel(slotT);
        cell.Text = cell.Label.GetComponent<TextMeshProUGUI>();
        cell.LabelOn = false;
      }
      if (!cell.LabelOn)
      {
        cell.LabelOn = true;
        cell.Label.gameObject.SetActive(true);
      }
      // The text is written only when it differs from the item's label.
      if (cell.Text != null && cell.Text.text != def.Label)
        cell.Text.text = def.Label;
      // Only the local player sees a toast for their own item.
      if (inventory == GameManager.LocalPlayerInventory && toasted.Add(ctxSeed))
        Toast(def.Toast);
    }
    catch (Exception e) { if (Safe.FailSoft("Hud.Post_SetInventoryHotkeyData", e)) Abort(); }
  }

  // Put back every hotkey icon and label this class has touched.
  public static void Abort()
  {
    // Clearing ctx here makes any pass already under way do nothing.
    ctxHk = null; ctxSprite = null;
    // barDirty is set only once a mod item was seen; every cached cell, plain ones too, is then
    // reset to white with its label hidden.
    if (barDirty)
    {
      barDirty = false;
      foreach (KeyValuePair<HotkeyUi, Cell> kv in cells)
      {
        // Each cell has its own try, so one destroyed hotkey does not stop the rest from being
        // reset.
        try
        {
          Cell c = kv.Value;
          if (c.Icon != null)
          {
            Color col = c.Icon.color; col.r = col.g = col.b = 1f; c.Icon.color = col;
          }
          if (c.Label != null) c.Label.gameObject.SetActive(false);
          c.LabelOn = false;
        }
        catch (Exception) { }
      }
    }
    if (renamed.Count > 0)
    {
      // Iterates a copy, because SetName removes entries, and changing a HashSet during foreach
      // throws.
      try { foreach (HotkeyUi hk in new List<HotkeyUi>(renamed)) SetName(hk, null); }
      catch (Exception) { }
    }
  }

  // The selected hotkey shows the item's own name when its slot holds one;
  // every other renamed hotkey gets the game's name back.
  private static void Post_SelectInternal(Hotkeys __instance)
  {
    if (Rt.Dead || Safe.Off("Hud.Post_SelectInternal")) return;
    try
    {
      HotkeyUi[] uis = Game.HotkeyUis(__instance);
      int sel = Game.HotkeySelected(__instance);
      HotkeyMode mode = Game.HotkeyModeOf(__instance);
      if (uis == null || sel < 0 || sel >= uis.Length) return;
      HotkeyUi selUi = uis[sel];
      // When spectating, the target player's inventory is read, or none without a target;
      // otherwise the local player's.
      PlayerInventory inv = mode == HotkeyMode.Spectating
        ? (GameManager.LocalPlayerAsSpectator != null
            && GameManager.LocalPlayerAsSpectator.TargetPlayer != null
              ? GameManager.LocalPlayerAsSpectator.TargetPlayer.Inventory : null)
        : GameManager.LocalPlayerInventory;
      ModItem item = ModItem.None;
      // Hotkey 0 is not an inventory slot: hotkey n maps to slot n - 1, e.g. selecting hotkey 3
      // reads slot 2.
      if (Rt.GateOn && sel > 0 && inv != null)
        if (mode == HotkeyMode.SlotSelection || mode == HotkeyMode.Spectating)
          if (sel - 1 < inv.slots.Count)
          {
            InventorySlot slot = Game.EffectiveSlot(inv, sel - 1);
            item = Marker.Decode(slot.validationSeed, true);
            // Only in the category the slot really holds (see Pre_SetInventoryHotkeyData).
            if (item != ModItem.None && ItemDefs.Get(item).BaseType != (int)slot.itemType)
              item = ModItem.None;
          }
      // Every other renamed hotkey is restored first; a copy is iterated because SetName changes
      // the set.
      foreach (HotkeyUi hk in new List<HotkeyUi>(renamed))
        if (hk != selUi) SetName(hk, null);
      // A null name restores the game's own name on the selected hotkey too.
      SetName(selUi, item == ModItem.None ? null : ItemDefs.Get(item).Name);
    }
    catch (Exception e) { if (Safe.FailSoft("Hud.Post_SelectInternal", e)) Abort(); }
  }

  // Hide or show the game's own name for a hotkey. null shows it again and
  // forgets the hotkey; a hotkey whose name is gone is forgotten too.
  private static void SetName(HotkeyUi hk, string text)
  {
    Behaviour t = hk == null ? null : Game.HotkeyName(hk);
    // Without a name component the hotkey is simply forgotten, even when hk is null.
    if (t == null) { renamed.Remove(hk); return; }
    if (text == null)
    {
      // Re-enabled only if this class had disabled it, so a name the game hid itself stays hidden.
      if (renamed.Remove(hk))
        t.enabled = true;
      return;
    }
    t.enabled = false;
    TMP_Text txt = t.GetComponent<TMP_Text>();
    if (txt != null) txt.text = text;
    // Recorded so a later null call or Abort restores it.
    renamed.Add(hk);
  }

  private static Transform NewLabel(Transform parent)
  {
    GameObject go = new(LabelName, typeof(RectTransform));
    RectTransform rt = (RectTransform)go.transform;
    rt.SetParent(parent, false);
    // Spans the slot's full width and its bottom 35%; zero offsets make it fill exactly those
    // anchors.
    rt.anchorMin = new Vector2(0f, 0f);
    rt.anchorMax = new Vector2(1f, 0.35f);
    rt.offsetMin = rt.offsetMax = Vector2.zero;
    TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
    t.fontSize = 14f;
    t.alignment = TextAlignmentOptions.Center;
    // Clicks pass through the label to the hotkey under it.
    t.raycastTarget = false;
    t.textWrappingMode = TextWrappingModes.NoWrap;
    t.color = Color.white;
    t.fontStyle = FontStyles.Bold;
    return rt;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public static void OnGui()
  {
    if (Rt.Dead && !Rt.GateOn || Safe.Off("Hud.OnGui")) return;
    Event e = Event.current;
    // Checked before the Repaint filter, since a key press arrives in its own event pass, never in
    // a repaint.
    if (e != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.F7)
      Safe.Run("Give.DebugGive", Give.DebugGive);
    if (e == null || e.type != EventType.Repaint) return;
    if (style == null)
      style = new GUIStyle(GUI.skin.label)
      {
        fontSize = 16,
        fontStyle = FontStyle.Bold,
        normal = { textColor = Color.white }
      };
    // Lines stack down from y 8 in steps of 24; e.g. a toast and one effect line sit at 8 and 32,
    // and the status line at 56.
    float y = 8f;
    if (Rt.GateOn)
      Insight.OnGui();
    if (UnityEngine.Time.unscaledTime < toastUntil)
      Line(ref y, toast);
    if (Rt.GateOn)
    {
      uint me = Game.LocalNetId();
      if (Effects.IsActive(me, ModItem.Headphones))
        Line(ref y, "Rowan's Headset: shield up");
      Fx curry = Effects.Find(me, ModItem.Curry);
      if (curry != null)
      {
        // Time left is T0 plus Duration minus network time; e.g. 100 + 20 - 112.34 shows 7.7 s,
        // and nothing once it reaches 0.
        float rest = (float)(curry.T0 + curry.Duration - NetworkTime.time);
        if (rest > 0f) Line(ref y, "Tobin's Fish Egg Curry: " + rest.ToString("0.0") + " s");
      }
      Fx brian = Effects.Find(me, ModItem.BrianJr);
      if (brian != null)
      {
        float rest = (float)(brian.T0 + brian.Duration - NetworkTime.time);
        if (rest > 0f) Line(ref y, "Mortimer Jr.: " + rest.ToString("0.0") + " s");
      }
      Fx ins = Effects.Find(me, ModItem.Insight);
      if (ins != null)
      {
        float rest = (float)(ins.T0 + ins.Duration - NetworkTime.time);
        // The "0" format shows whole seconds only.
        if (rest > 0f) Line(ref y, "Insight: aim to see your shot, " + rest.ToString("0") + " s");
      }
      if (TheWorld.Running)
        Line(ref y, "The World: " + TheWorld.Left().ToString("0.0") + " s");
    }
    // The status line always goes below whatever lines were drawn.
    Status(y);
  }

  // One small line: the mod on, or off with the reason.
  private static void Status(float y)
  {
    string word = null;
    if (Rt.GateOn)
    {
      word = "SBGItems on";
    }
    else if (NetworkServer.active)
    {
      // Only once a player has joined, and not for a missing EOS or a
      // switch-off.
      if (NetworkServer.connections.Count > 1
          && Rt.Reason != GateReason.NotEos && Rt.Reason != GateReason.Disabled)
        word = "SBGItems off (" + (Rt.ReasonDetail.Length > 0
          ? Rt.ReasonDetail : GateLogic.Text(Rt.Reason)) + ")";
    }
    else if (NetworkClient.active
             && UnityEngine.Time.unscaledTime - Rt.ClientSince > 6f)
    {
      word = "SBGItems off (" + GateLogic.Text(Rt.ClientReason) + ")";
    }
    if (word == null) return;
    // Derived from style, which OnGui has already built earlier in the same call.
    if (small == null)
      small = new GUIStyle(style)
      {
        fontSize = 12,
        fontStyle = FontStyle.Normal,
        normal = { textColor = new Color(1f, 1f, 1f, 0.6f) }
      };
    GUI.Label(new Rect(0, y, Screen.width, 20), word, small);
  }

  private static void Line(ref float y, string text)
  {
    GUI.Label(new Rect(0, y, Screen.width, 26), text, style);
    // Each line steps 24 pixels though its rect is 26 tall.
    y += 24f;
  }

  // Unlit shaders to try, in order.
  private static readonly string[] Shaders =
  {
    "Universal Render Pipeline/Unlit", "Sprites/Default", "Unlit/Color"
  };

  // One unlit material per colour, made once.
  public static Material Mat(Color c)
  {
    // Channels truncated to 0–255 and packed; e.g. (0.45, 0.85, 0.25) gives 114, 216, 63. Colours
    // differing only in alpha or below 1/255 share one material, with the first one's colour.
    uint key = ((uint)(c.r * 255f) << 16) | ((uint)(c.g * 255f) << 8)
      | (uint)(c.b * 255f);
    if (mats.TryGetValue(key, out Material m)) return m;
    if (!shaderSearched)
    {
      shaderSearched = true;
      foreach (string name in Shaders)
        if ((shader = UnityEngine.Shader.Find(name)) != null) break;
    }
    // A null result is cached too, so without a shader every colour returns null.
    m = shader == null ? null : new Material(shader) { color = c };
    return mats[key] = m;
  }
}
