// The example host: does BepInEx's part (the plug-in on a GameObject with its logger, config file
// and location) and the game's part (a private EOS lobby match with the local player as host), then
// runs frames from commands typed on standard input.
using System;
using System.Linq;
using BepInEx;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        string dir = "host-config";
        // Each flag takes the next word as its value, so a flag given last with nothing after it
        // is ignored, and when a flag repeats the later value wins.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--config") dir = args[i + 1];
            if (args[i] == "--game-version") GameVersionLabel.Version = args[i + 1];
        }
        // This must run before AddComponent: the BaseUnityPlugin constructor reads the pending
        // directory and location to place the plug-in's config file and fill Info, and without
        // them it falls back to the working directory.
        BaseUnityPlugin.Load(dir, typeof(SBGItems.Plugin).Assembly.Location);
        var plugin = new GameObject("BepInEx_Manager").AddComponent<SBGItems.Plugin>();
        var me = Match.Host();
        Engine.Frame();
        Console.WriteLine("host: match started, local player " + me.netId + "; type help");
        // This is the player that every command acts on; it starts as the host, changes with "as",
        // and falls back to the host when that player leaves.
        var who = me;
        string line;
        // End of input ends the host as quit does, with exit code 0.
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so repeated spaces make no empty words and a blank line
            // is skipped.
            var w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            // Arguments are read with int.Parse, float.Parse and Enum.Parse without checks, so a
            // missing or malformed one throws out of Main; float.Parse follows the current
            // culture.
            switch (w[0])
            {
                case "frames": Frames(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                // The key name is matched ignoring case, so "key f7" presses KeyCode.F7; one frame
                // then runs so the press is seen.
                case "key": Engine.Press(Enum.Parse<KeyCode>(w[1], true)); Frames(1); break;
                case "box": Console.WriteLine("host: item box " + (Match.Box.ServerGiveItem(who) ? "gave an item" : "gave nothing")); Frames(1); Slots(who); break;
                case "slot": who.Inventory.EquippedItemIndex = int.Parse(w[1]); Frames(1); break;
                case "use": who.Inventory.TryUseItem(false, true); Frames(1); Slots(who); break;
                // Toggles aiming on the inventory and the golfer together, and runs no frame.
                case "aim": who.Inventory.IsAimingItem = !who.Inventory.IsAimingItem; who.AsGolfer.IsAimingSwing = who.Inventory.IsAimingItem; break;
                case "drop": who.Inventory.CmdDropItemAt(who.Inventory.EquippedItemIndex); Frames(1); Slots(who); break;
                // The charge lasts the given number of frames, or 45 when none is given, before
                // the release.
                case "swing": who.AsGolfer.StartSwingCharge(); Frames(w.Length > 1 ? int.Parse(w[1]) : 45); who.AsGolfer.ReleaseSwing(); Frames(1); break;
                case "pause": Match.OpenPause(); Frames(1); Odds(); break;
                case "pickup":
                    // Finds the nearest item on the ground by squared distance, which orders items
                    // the same way distance does; the result is null when there are none.
                    var near = UnityEngine.Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None).OrderBy(it => (it.transform.position - who.transform.position).sqrMagnitude).FirstOrDefault();
                    if (near == null) Console.WriteLine("host: nothing on the ground"); else near.CmdGiveToPlayer(who.Inventory);
                    Frames(1); Slots(who); break;
                case "join":
                    string tag = w.Length < 2 ? null : w[1];
                    // "same" copies the SBGITEMS attribute from the lobby owner's member entry;
                    // when that attribute is missing, the tag stays null.
                    if (tag == "same") tag = BEosLobbyManager.CurrentLobby.Members[BEosLobbyManager.CurrentLobby.OwnerId].Attributes.TryGetValue("SBGITEMS", out var own) ? own.StringValue : null;
                    // A word after join can only end up null through "same", so this prints only
                    // when the owner has no tag.
                    if (w.Length > 1 && tag == null) Console.WriteLine("host: the host has no SBGITEMS tag (the plug-in is idle), so the player joins with none");
                    // The number shown is the count of remote players after the join, so the first
                    // joiner is shown as 1.
                    var p = Match.Join(tag); Console.WriteLine("host: " + p.PlayerId.PlayerNameNoRichText + " joined as player " + GameManager.RemotePlayers.Count); Frames(2); break;
                case "leave":
                    // N indexes GameManager.AllPlayers in its order; an index past the end throws.
                    var gone = GameManager.AllPlayers().ElementAt(int.Parse(w[1]));
                    if (gone == me) { Console.WriteLine("host: the host does not leave; quit ends the match"); break; }
                    Match.Leave(gone); if (who == gone) who = me;
                    Console.WriteLine("host: " + gone.PlayerId.PlayerNameNoRichText + " left"); Frames(2); break;
                case "as": who = GameManager.AllPlayers().ElementAt(int.Parse(w[1])); Console.WriteLine("host: commands act as " + who.PlayerId.PlayerNameNoRichText); break;
                case "move": who.transform.position = new Vector3(float.Parse(w[1]), 0f, float.Parse(w[2])); Frames(1); break;
                // This only sets the input, which keeps acting during the frames that later
                // commands run.
                case "walk": who.Movement.MoveInput = new Vector3(float.Parse(w[1]), 0f, float.Parse(w[2])); break;
                case "slots": Slots(who); break;
                // An item whose rigidbody is kinematic is shown as held.
                case "state": foreach (var q in GameManager.AllPlayers()) State(q); foreach (var it in UnityEngine.Object.FindObjectsByType<PhysicalItem>(FindObjectsSortMode.None)) Console.WriteLine("state: " + it.name + " at " + it.transform.position + (it.AsEntity.Rigidbody.isKinematic ? " held" : ""));
                    // The cast to Component lets the rocket and freeze bomb arrays join into one
                    // sequence.
                    foreach (var f in UnityEngine.Object.FindObjectsByType<Rocket>(FindObjectsSortMode.None).Cast<Component>().Concat(UnityEngine.Object.FindObjectsByType<FreezeBomb>(FindObjectsSortMode.None))) Console.WriteLine("state: " + f.name + " in flight at " + f.transform.position);
                    break;
                case "set":
                    // Entries are matched by key alone, so the first entry with that key in any
                    // section is the one set.
                    var entry = plugin.Config.Values.FirstOrDefault(e => e.Key == w[1]);
                    if (entry == null) { Console.WriteLine("host: no setting " + w[1]); break; }
                    // A value that fails to parse as the entry's type is reported, and the entry
                    // keeps its old value, which the next line prints; with an acceptable range, a
                    // value outside it is clamped.
                    try { entry.SetSerializedValue(w[2]); } catch (FormatException) { Console.WriteLine("host: " + w[2] + " is no " + entry.BoxedValue.GetType().Name); }
                    Console.WriteLine("host: " + entry.Section + "." + entry.Key + " = " + entry.BoxedValue); break;
                case "quit": return 0;
                default: Console.WriteLine("commands: frames N, key F7, box, slot N, use, aim, drop, pickup, swing [frames], pause, join [tag|same], leave N, as N, set KEY VALUE, move X Z, walk X Z, slots, state, quit"); break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Clears the HUD record before each frame so that only the last frame's HUD is printed, then
    /// prints and clears what hits, explosions, the feed and game audio recorded.
    /// </summary>
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            GUI.Drawn.Clear();
            Match.Refresh();
            Engine.Frame();
            if (i == n - 1 && GUI.Drawn.Count > 0) Console.WriteLine("hud: " + string.Join(" | ", GUI.Drawn));
        }
        foreach (var h in Hittable.Hits) Console.WriteLine("game: " + h);
        Hittable.Hits.Clear();
        foreach (var x in Landmine.Explosions) Console.WriteLine("game: " + x);
        Landmine.Explosions.Clear();
        foreach (var m in InfoFeed.Messages) Console.WriteLine("feed: " + m);
        InfoFeed.Messages.Clear();
        foreach (var s in PlayerAudio.Played) Console.WriteLine("sound: game " + s);
        PlayerAudio.Played.Clear();
        // FMOD's play list is not cleared, because a channel's handle is its index in that list,
        // so heard counts how many entries have already been printed.
        for (; heard < FMOD.System.Played.Count; heard++) Console.WriteLine("sound: fmod sound " + FMOD.System.Played[heard].Sound + " at volume " + FMOD.System.Played[heard].Volume.ToString("0.000"));
    }

    static int heard;

    /// <summary>
    /// Prints each slot as index=item type, then x, then its remaining uses.
    /// </summary>
    static void Slots(PlayerInfo p)
        => Console.WriteLine("host: slots " + string.Join(", ", p.Inventory.slots.Select((s, i) => i + "=" + s.itemType + "x" + s.remainingUses)));

    static void State(PlayerInfo p)
    {
        var ball = p.AsGolfer.OwnBall;
        // The ice note appears only while the player has an ice block, and tells whether its
        // renderer is enabled.
        Console.WriteLine("state: " + p.PlayerId.PlayerNameNoRichText + " at " + p.transform.position + " scale " + p.Movement.NetworkcharacterScale
            + (p.Movement.IsKnockedOutOrRecovering ? " knocked out" : "") + " " + p.AsHittable.FrozenState + " input " + p.AnimatorIo.NetworkrawMovementInputMagnitude.ToString("0.00")
            + (p.AsHittable.IceBlock == null ? "" : p.AsHittable.IceBlock.GetComponent<Renderer>().enabled ? " (ice shown)" : " (ice hidden)")
            + "; ball at " + ball.transform.position + (ball.AsEntity.Rigidbody.isKinematic ? " held" : ""));
    }

    static void Odds()
    {
        // Tips whose key object is destroyed or inactive are skipped, and newlines become " / " so
        // each tip stays on one line.
        foreach (var kv in Match.Pause.itemProbabilityTooltip.Tips.Where(kv => kv.Key != null && kv.Key.gameObject.activeInHierarchy)) Console.WriteLine("odds: " + kv.Key.gameObject.name + ": " + kv.Value.Replace("\n", " / "));
    }
}
