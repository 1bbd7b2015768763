/*
 * Builds a fixed catalogue of the game and library members the mod relies on. Each entry names an
 * assembly, a type, an optional member, the kind of member, a source note and, for fields,
 * properties and methods, a value or return type name. The static constructor fills a private list
 * through four small helpers, one per member kind, and Entries hands that same list out, in the
 * order the constructor added the entries. Only the method helper returns its entry. The
 * constructor uses that to attach prefix, postfix and finalizer handler names and the Harmony
 * argument names each handler takes, so type, field and property entries never carry handlers.
 */
using System.Collections.Generic;

namespace SBGItems
{
    /// <summary>
    /// Holds only static state. Reading a const such as GameVersion or GA does not run the static
    /// constructor, because C# copies const values into the code that reads them. The list is
    /// filled on the first access to Entries or another non-const static member.
    /// </summary>
    public static class HookTable
    {
        /// <summary>
        /// Version text of the game build these entries describe. Nothing in this class compares it
        /// with anything; it is only exposed.
        /// </summary>
        public const string GameVersion = "Super Battle Golf 1.4.1-823";

        /// <summary>
        /// Assembly aliases, passed as the first argument of every entry. GA holds the game's own
        /// types. EOS holds the BEos lobby wrapper types, while EPIC is the SDK assembly whose
        /// ProductUserId those wrappers use as member keys. MIR and FMOD hold the networking and
        /// audio library types.
        /// </summary>
        public const string GA = "GameAssembly";
        public const string EOS = "EOS";
        public const string MIR = "Mirror";
        public const string EPIC = "com.Epic.OnlineServices";
        public const string FMOD = "FMODUnity";
        /// <summary>
        /// SA is used once, for the SingletonBehaviour`1 entry in The World section.
        /// </summary>
        public const string SA = "SharedAssembly";
        /// <summary>
        /// URP and CORE are separate assemblies. Volume, VolumeProfile, RenderGraph and Blitter are
        /// listed under CORE; ColorAdjustments, UniversalRenderer and UniversalResourceData are
        /// listed under URP.
        /// </summary>
        public const string URP = "Unity.RenderPipelines.Universal.Runtime";
        public const string CORE = "Unity.RenderPipelines.Core.Runtime";

        /// <summary>
        /// Backing store, written only by the four helpers while the static constructor runs.
        /// Nothing in the class removes or reorders entries, so once the constructor finishes, the
        /// contents and order are fixed for the rest of the process.
        /// </summary>
        private static readonly List<HookEntry> list = new List<HookEntry>();
        /// <summary>
        /// Shared empty array for methods that take no parameters and for handlers that take no
        /// arguments. It is distinct from null, which T, F and P pass as the parameter list and
        /// which the VolumeProfile.Add entry passes for both parameters and return type.
        /// </summary>
        private static readonly string[] None = new string[0];
        /// <summary>
        /// Returns the list object itself, not a copy, typed so that the interface offers indexing
        /// and Count but no Add. The first read triggers the static constructor, so a caller always
        /// sees the complete table.
        /// </summary>
        public static IReadOnlyList<HookEntry> Entries => list;

        /// <summary>
        /// Records a bare type: member, value type and parameter slots are all null, and nothing is
        /// returned, so no handler can be attached.
        /// </summary>
        private static void T(string asm, string type, string src)
        {
            list.Add(new HookEntry(asm, type, null, HookKind.Type, src, null, null));
        }

        /// <summary>
        /// Records a field. valueType is the short CLR type name, so generics appear with their
        /// arity, e.g. SyncList`1 for one type argument or Dictionary`2 for two.
        /// </summary>
        private static void F(string asm, string type, string member, string valueType, string src)
        {
            list.Add(new HookEntry(asm, type, member, HookKind.Field, src, valueType, null));
        }

        /// <summary>
        /// Same shape as F but marked as a property. The property's accessors are not listed
        /// separately, except where one is also entered as a method, as the private set_Velocity
        /// setter is.
        /// </summary>
        private static void P(string asm, string type, string member, string valueType, string src)
        {
            list.Add(new HookEntry(asm, type, member, HookKind.Property, src, valueType, null));
        }

        /// <summary>
        /// Records a method by parameter names and return type name, not parameter types, and
        /// returns the new entry so the caller can set handlers and handler argument lists on it.
        /// Overloads are separated only by these names. For example, the
        /// CourseManager.ServerSpawnItem entry lists nine names, against the eight of the static
        /// overload its note mentions.
        /// </summary>
        private static HookEntry M(string asm, string type, string member, string[] ps, string ret, string src)
        {
            var e = new HookEntry(asm, type, member, HookKind.Method, src, ret, ps);
            list.Add(e);
            return e;
        }

        /// <summary>
        /// Runs once per process. The section markers group entries by the mod feature whose
        /// handlers they name. Every handler name has the form Class.Method, e.g.
        /// Give.Post_GetRandomItemFor, and the class does not always match the section:
        /// Use.Pre_PlayItemUseLocalOnly sits under Gum.
        /// </summary>
        static HookTable()
        {
            // A member may appear more than once. PlayerInventory.TryUseItem has three entries,
            // one for each handler set (Use, Skate, Pistol), and
            // Hittable.ApplyDefaultKnockbackReduction has two (BrianJr, Pistol). Some properties
            // are also listed twice: PlayerMovement.Velocity, IsGrounded and IsRespawning, and
            // Entity.Rigidbody. The variable h is reused, so the handler fields set after each M
            // call belong to that call's entry; another M in between would attach them to a
            // different member.
            HookEntry h;
            // ---- Give ----
            M(GA, "GameVersionLabel", "GetVersion", new[] { "shorten" }, "String",
                "GameVersionLabel.cs:12");
            // Type-only entries: they record that these types must exist in the game assembly,
            // with no member and no handler.
            T(GA, "ItemType", "ItemType.cs:1");
            T(GA, "KnockoutType", "KnockoutType.cs:1");
            T(GA, "ElectromagnetShieldHitBlockType", "ElectromagnetShieldHitBlockType.cs:1");
            T(GA, "KnockOutVfxColor", "KnockOutVfxColor.cs:1");
            T(GA, "InventorySlot", "InventorySlot.cs:3");
            // validationSeed is kept next to GetUsageValidationHash further down. That slot method
            // takes forUses and returns a UInt64 hash.
            F(GA, "InventorySlot", "itemType", "ItemType", "InventorySlot.cs:5");
            F(GA, "InventorySlot", "remainingUses", "Int32", "InventorySlot.cs:7");
            F(GA, "InventorySlot", "validationSeed", "Int32", "InventorySlot.cs:9");
            T(GA, "ItemUseId", "ItemUseId.cs:3");
            // A field whose type is its own declaring type, i.e. a static ItemUseId value held on
            // ItemUseId itself.
            F(GA, "ItemUseId", "Invalid", "ItemUseId", "ItemUseId.cs:11");

            // Postfix on the item roll. Through __result the postfix sees the ItemType chosen for
            // player, and in Harmony it may replace it before the spawner hands the roll on to
            // ServerTryAddItem.
            var give = M(GA, "ItemSpawnerSettings", "GetRandomItemFor", new[] { "player" }, "ItemType",
                "ItemSpawnerSettings.cs:134 (only caller ItemSpawner.cs:277, then ServerTryAddItem :283)");
            give.Postfix = "Give.Post_GetRandomItemFor";
            give.PostfixParams = new[] { "player", "__result" };
            // The prefix and postfix share __state, which Harmony uses to carry one value from the
            // prefix of a call to the postfix of that same call; this needs both handlers in one
            // class, here Give. The postfix also receives itemToAdd, remainingUses and __result,
            // so it knows what was offered and whether the inventory took it.
            h = M(GA, "PlayerInventory", "ServerTryAddItem", new string[] { "itemToAdd", "remainingUses" }, "Boolean",
              "PlayerInventory.cs:1238");
            h.Prefix = "Give.Pre_ServerTryAddItem";
            h.PrefixParams = new string[] { "__instance", "__state" };
            h.Postfix = "Give.Post_ServerTryAddItem";
            h.PostfixParams = new string[] { "__instance", "itemToAdd", "remainingUses", "__state", "__result" };
            // Entries marked call in their note have no handler; they name members invoked or read
            // directly. The private ones, such as the two slot-use methods here, need reflection
            // or a similar accessor to reach.
            M(GA, "PlayerInventory", "HasSpaceForItem", new string[] { "firstClearIndex" }, "Boolean", "PlayerInventory.cs:588 (call)");
            M(GA, "PlayerInventory", "ServerAddValidItemUsesForSlot", new string[] { "slot" }, "Void", "PlayerInventory.cs:1271 (private, call)");
            M(GA, "PlayerInventory", "ServerRemoveValidItemUsesForSlot", new string[] { "slot" }, "Void", "PlayerInventory.cs:1280 (private, call)");
            // slots is a Mirror SyncList, so changes made to it on the server are what clients
            // receive.
            F(GA, "PlayerInventory", "slots", "SyncList`1", "PlayerInventory.cs:30");
            P(GA, "PlayerInventory", "EquippedItemIndex", "Int32", "PlayerInventory.cs:156");
            P(GA, "PlayerInventory", "PlayerInfo", "PlayerInfo", "PlayerInventory.cs:136");
            // GetEffectiveSlot takes an index and returns a whole InventorySlot, which bundles the
            // three slot fields listed above.
            M(GA, "PlayerInventory", "GetEffectiveSlot", new string[] { "index" }, "InventorySlot",
              "PlayerInventory.cs:4299 (private, call)");
            M(GA, "InventorySlot", "GetUsageValidationHash", new[] { "forUses" }, "UInt64",
                "InventorySlot.cs:21 (call)");

            // ---- Drop ----
            h = M(GA, "PlayerInventory", "UserCode_CmdDropItemAt__Int32__Vector3__Vector3__ItemUseId",
              new string[] { "index", "playerVelocity", "playerLocalAngularVelocity", "itemUseId" }, "Void",
              "PlayerInventory.cs:4952 (reads slots[index] :4958, empties it :4959, CourseManager.ServerSpawnItem :4982)");
            // This is the body Mirror runs on the server when the CmdDropItemAt command arrives;
            // the name carries the parameter types. The prefix runs while slots[index] still holds
            // the item, before the body empties the slot, and the postfix runs after the item has
            // been spawned.
            h.Prefix = "Drop.Pre_CmdDropItemAt";
            h.PrefixParams = new string[] { "__instance", "index" };
            h.Postfix = "Drop.Post_CmdDropItemAt";
            h.PostfixParams = None;
            // Postfix on the nine-parameter private overload. It receives spawner and the returned
            // PhysicalItem, so during a drop it runs between Drop.Pre_CmdDropItemAt and
            // Drop.Post_CmdDropItemAt, because the drop body calls this spawn.
            h = M(GA, "CourseManager", "ServerSpawnItem",
              new string[] { "item", "remainingUses", "position", "rotation", "velocity", "angularVelocity", "spawner", "itemUseId", "networkSpawn" }, "PhysicalItem",
              "CourseManager.cs:3716 (private instance; the public static one at :1971 has 8 parameters)");
            h.Postfix = "Drop.Post_ServerSpawnItem";
            h.PostfixParams = new string[] { "spawner", "__result" };
            // Pickup path on the server. The prefix sees the PhysicalItem as __instance and the
            // player picking it up, before the inventory check and the destroy.
            h = M(GA, "PhysicalItem", "UserCode_CmdGiveToPlayer__PlayerInventory__NetworkConnectionToClient", new string[] { "player", "sender" }, "Void",
              "PhysicalItem.cs:323 (pickup; the guard is :325: ServerTryAddItem(itemType, RemainingUses) :325, then NetworkServer.Destroy)");
            h.Prefix = "Drop.Pre_CmdGiveToPlayer";
            h.PrefixParams = new string[] { "__instance", "player" };
            h.Postfix = "Drop.Post_CmdGiveToPlayer";
            // The postfix takes no arguments at all, so it cannot tell from its parameters which
            // item or player was involved.
            h.PostfixParams = None;
            P(GA, "PhysicalItem", "ItemType", "ItemType", "PhysicalItem.cs:37");
            P(GA, "PlayerInfo", "PlayerId", "PlayerId", "PlayerInfo.cs:233");
            P(GA, "PlayerId", "PlayerNameNoRichText", "String", "PlayerId.cs:48 (the name the name tags show)");
            // OwnerId is typed with the SDK's ProductUserId, the same type listed under EPIC
            // further down.
            P(EOS, "BEosLobby", "OwnerId", "ProductUserId", "EOS/BEosLobby.cs:38 (the host's EOS user id)");

            // ---- Use ----
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842");
            // First of three entries for PlayerInventory.TryUseItem; the Skate and Pistol sections
            // add the others, each with its own handlers. M never checks for an existing entry, so
            // the table holds all three.
            h.Prefix = "Use.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            // The postfix receives the hash and the boolean result, so it runs after the server
            // has decided whether the use was valid and consumed.
            h = M(GA, "PlayerInventory", "ServerValidateAndConsumeItemUse", new string[] { "itemUseHash" }, "Boolean",
              "PlayerInventory.cs:1294 (called by UserCode_CmdValidateAndConsumeItemUse :4937)");
            h.Postfix = "Use.Post_ServerValidateAndConsumeItemUse";
            h.PostfixParams = new string[] { "__instance", "itemUseHash", "__result" };
            // A prefix with no arguments. It receives neither the PlayerMovement nor anything
            // else, so it cannot tell from its parameters whose coffee it is.
            h = M(GA, "PlayerMovement", "InformDrankCoffee", None, "Void",
              "PlayerMovement.cs:4173 (from DrinkCoffeeRoutine PlayerInventory.cs:1853)");
            h.Prefix = "Use.Pre_InformDrankCoffee";
            h.PrefixParams = None;
            // Like the coffee hook, this prefix takes no arguments, although the method itself has
            // an itemUseId parameter.
            h = M(GA, "PlayerInfo", "LocalPlayerActivateJumboBurgerGiantForm", new string[] { "itemUseId" }, "Void",
              "PlayerInfo.cs:2527 (from EatJumboBurgerRoutine PlayerInventory.cs:3019)");
            h.Prefix = "Use.Pre_ActivateJumboBurger";
            h.PrefixParams = None;
            // The postfix sees both the previous and the current equipped item, so it can act on a
            // change from one specific item to another, not only on the new state.
            h = M(GA, "PlayerAnimatorIo", "OnNetworkedEquippedItemChanged",
              new string[] { "previousEquippedItem", "currentEquippedItem" }, "Void",
              "PlayerAnimatorIo.cs:835 (the burger item has no use-only controller, so the reset after eating relies on the giant form hook :879)");
            h.Postfix = "Use.Post_EquippedItemChanged";
            h.PostfixParams = new string[] { "__instance", "previousEquippedItem", "currentEquippedItem" };
            // Private, with no handler: an animator reset invoked directly.
            M(GA, "PlayerAnimatorIo", "UpdateDefaultAnimatorController", None, "Void", "PlayerAnimatorIo.cs:884 (private, call)");

            // ---- Headphones ----
            h = M(GA, "PlayerMovement", "CanBeKnockedOutBy", new string[] { "player", "electromagnetShieldHitBlockType", "suppressTeammateProtection", "suppressKnockoutImmunity", "playBlockedEffects", "blockedByTeamProtection" }, "Boolean",
              "PlayerMovement.cs:1614 (private; callers :1558 TryKnockOut, :1659 CanBeFrozenBy)");
            // suppressKnockoutImmunity is passed along with __result, so the postfix knows whether
            // the caller asked for knockout immunity to be ignored.
            h.Postfix = "Headphones.Post_CanBeKnockedOutBy";
            h.PostfixParams = new string[] { "__instance", "__result", "suppressKnockoutImmunity" };
            // The RPC body as it runs on each receiving client. The prefix receives the PlayerInfo
            // that got the airhorn message, not the blower.
            h = M(GA, "PlayerInfo", "UserCode_RpcInformOfBlownAirhorn__PlayerInventory", new string[] { "airhornBlower" }, "Void",
              "PlayerInfo.cs:4373");
            h.Prefix = "Headphones.Pre_RpcInformOfBlownAirhorn";
            h.PrefixParams = new string[] { "__instance" };
            // Private and listed for a direct call. forcedColor is its only parameter.
            M(GA, "PlayerMovement", "PlayKnockoutBlockedEffectForAllClients", new string[] { "forcedColor" }, "Void",
              "PlayerMovement.cs:1662 (private, call)");
            P(GA, "PlayerMovement", "IsKnockedOutOrRecovering", "Boolean", "PlayerMovement.cs:403");
            // Listed with all twelve parameter names in declaration order, since a direct call
            // must pass every one of them.
            M(GA, "PlayerMovement", "TryKnockOut",
              new string[] { "responsiblePlayer", "knockoutType", "isLegSweep", "localOrigin", "distance", "incomingVelocityChange", "electromagnetShieldHitBlockType", "itemUseId", "fromSpecialState", "canFallbackToUnground", "isNewKnockout", "blockedByTeamProtection" }, "Boolean",
              "PlayerMovement.cs:1527 (call)");
            // The getter is readable as a property. Writing needs the setter method entered
            // separately below, because the setter is private.
            P(GA, "PlayerMovement", "Velocity", "Vector3", "PlayerMovement.cs:445 (setter is private)");
            M(GA, "PlayerMovement", "CanMove", None, "Boolean", "PlayerMovement.cs:4733 (private, call; gates ApplyMovement :2716)");
            // set_Velocity is the CLR name of the Velocity property's setter. Listing it as a
            // method lets the private setter be invoked like any other method.
            M(GA, "PlayerMovement", "set_Velocity", new[] { "value" }, "Void",
                "PlayerMovement.cs:451 (private setter, call)");
            P(GA, "PlayerInfo", "Movement", "PlayerMovement", "PlayerInfo.cs:235");
            P(GA, "PlayerInfo", "Inventory", "PlayerInventory", "PlayerInfo.cs:243");
            P(GA, "PlayerInfo", "HeadBone", "Transform", "PlayerInfo.cs:198");
            P(GA, "GameManager", "LocalPlayerInfo", "PlayerInfo", "GameManager.cs:505");
            P(GA, "GameManager", "LocalPlayerInventory", "PlayerInventory", "GameManager.cs:553");
            P(GA, "GameManager", "AudioSettings", "AudioSettings", "GameManager.cs:419");
            // EventReference values from the game's AudioSettings. They are the kind of value
            // FMOD's RuntimeManager.PlayOneShot below takes with a position.
            P(GA, "AudioSettings", "SmokeBombExplosionEvent", "EventReference", "AudioSettings.cs:247 (curry, once; PlayerAudio.cs:1260)");
            P(GA, "AudioSettings", "ElectromagnetShieldExplosionEvent", "EventReference", "AudioSettings.cs:163");
            // Library type written with its namespace, unlike the game's types, which are listed
            // without one.
            M(FMOD, "FMODUnity.RuntimeManager", "PlayOneShot", new[] { "eventReference", "position" }, "Void",
                "PlayerInfo.cs:2777 (usage)");

            // ---- Hud ----
            // The item HUD: the hotkey data and the slot icon.
            h = M(GA, "Hotkeys", "SetInventoryHotkeyData", new string[] { "hotkey", "inventory", "inventorySlotIndex" }, "Void", "Hotkeys.cs:923");
            h.Postfix = "Hud.Post_SetInventoryHotkeyData";
            h.PostfixParams = new string[] { "hotkey", "inventory", "inventorySlotIndex" };
            // Private Image field. It is the target SetIcon writes, read here by reflection.
            F(GA, "HotkeyUi", "icon", "Image", "HotkeyUi.cs:15 (private, read by reflection)");
            // Static, so there is no instance. It returns a boolean and takes the VfxType to look
            // up plus a particle system parameter.
            M(GA, "VfxPersistentData", "TryGetPooledVfx", new[] { "vfxType", "particleSystem" }, "Boolean",
                "VfxPersistentData.cs:104 (static; curry smoke copies SmokeBombActivation, PlayerInventory.cs:2608)");
            F(GA, "VfxType", "SmokeBombActivation", "VfxType", "VfxType.cs:239");
            M(GA, "PoolableParticleSystem", "ReturnToPool", None, "Void", "PoolableParticleSystem.cs:129");
            // Static property; the note ties it to hiding the headset.
            P(GA, "CameraModuleController", "CurrentModuleType", "CameraModuleType", "CameraModuleController.cs:99 (static; hides the own headset in first person)");
            // The postfix gets the Hotkeys instance after selection has finished, so the selected
            // slot's name label has already been set when it runs.
            var select = M(GA, "Hotkeys", "SelectInternal", new[] { "index", "uiOnly", "forced", "animate" }, "Boolean",
                "Hotkeys.cs:540 (sets the selected slot's name label :645)");
            select.Postfix = "Hud.Post_SelectInternal";
            select.PostfixParams = new[] { "__instance" };
            // Private fields of HotkeyUi and Hotkeys, read by reflection: the per-slot name label,
            // the array of slot widgets, the selected index and the current mode.
            F(GA, "HotkeyUi", "nameLocalizeStringEvent", "LocalizeStringEvent", "HotkeyUi.cs:33 (private, read by reflection)");
            F(GA, "Hotkeys", "hotkeyUis", "HotkeyUi[]", "Hotkeys.cs:16 (private)");
            F(GA, "Hotkeys", "selectedIndex", "Int32", "Hotkeys.cs:67 (private)");
            F(GA, "Hotkeys", "currentMode", "HotkeyMode", "Hotkeys.cs:71 (private)");
            // Spectator path: when the local player is spectating, TargetPlayer is the PlayerInfo
            // being watched.
            P(GA, "GameManager", "LocalPlayerAsSpectator", "PlayerSpectator", "GameManager.cs:588");
            P(GA, "PlayerSpectator", "TargetPlayer", "PlayerInfo", "PlayerSpectator.cs:29");

            // ---- Odds ----
            var odds = M(GA, "PauseMenu", "UpdateItemProbabilites", None, "Void", "PauseMenu.cs:232");
            odds.Postfix = "Odds.Post_UpdateItemProbabilites";
            odds.PostfixParams = new[] { "__instance" };
            F(GA, "PauseMenu", "itemProbabilityTemplate", "GameObject", "PauseMenu.cs:100");
            F(GA, "PauseMenu", "itemProbabilityTooltip", "UiTooltip", "PauseMenu.cs:102");
            M(GA, "UiTooltip", "RegisterTooltip", new string[] { "rectTransform", "message", "secondaryMessage" }, "Void", "UiTooltip.cs:67");

            // ---- Lobby and networking ----
            F(EOS, "BEosLobbyManager", "CurrentLobby", "BEosLobby", "EOS/BEosLobbyManager.cs:53");
            // Lobby members read from the EOS wrapper. Members and each member's Attributes are
            // dictionaries, and attribute values are read as strings through StringValue.
            M(EOS, "BEosLobby", "IsValid", None, "Boolean", "EOS/BEosLobby.cs:97");
            P(EOS, "BEosLobby", "Id", "String", "EOS/BEosLobby.cs:36");
            P(EOS, "BEosLobby", "Members", "Dictionary`2", "EOS/BEosLobby.cs:50");
            // Listed for a direct call with a single attribute argument.
            M(EOS, "BEosLobby", "SetOwnMemberAttribute", new[] { "attribute" }, "Void",
                "EOS/BEosLobby.cs:220 (never called by the game: risk R1)");
            P(EOS, "BEosLobbyMember", "Attributes", "Dictionary`2", "EOS/BEosLobbyMember.cs:10");
            P(EOS, "BEosAttribute", "StringValue", "String", "EOS/BEosAttribute.cs:16");
            // .ctor is the CLR name for a constructor, so the return type is recorded as Void.
            // Three parameter names are listed: key, value and visibility.
            M(EOS, "BEosAttribute", ".ctor", new[] { "key", "value", "visibility" }, "Void",
                "EOS/BEosAttribute.cs:38 (string overload)");
            // Full SDK type name with namespace, in the EPIC assembly rather than the game's EOS
            // wrappers.
            T(EPIC, "Epic.OnlineServices.ProductUserId", "EOS SDK (BEosLobby.Members key)");
            // BNetworkManager.singleton is a property here, and LobbyMode is both that manager's
            // property and a type listed on its own.
            P(GA, "BNetworkManager", "singleton", "BNetworkManager", "BNetworkManager.cs:159");
            P(GA, "BNetworkManager", "LobbyMode", "LobbyMode", "BNetworkManager.cs:177");
            T(GA, "LobbyMode", "LobbyMode.cs:1");
            // Two parameters, connection and id. The boolean result says whether an id was
            // obtained, and per the note it is false on a non-EOS transport.
            M(GA, "BNetworkManager", "ServerTryGetEosPlayerProductUserId", new string[] { "connection", "id" }, "Boolean",
              "BNetworkManager.cs:777 (false on a non-EOS transport)");
            // Mirror server state: connections is a dictionary, and localConnection and active are
            // properties.
            F(MIR, "Mirror.NetworkServer", "connections", "Dictionary`2", "Mirror/NetworkServer.cs:25");
            P(MIR, "Mirror.NetworkServer", "localConnection", "LocalConnectionToClient", "Mirror/NetworkServer.cs:103");
            P(MIR, "Mirror.NetworkServer", "active", "Boolean", "Mirror/NetworkServer.cs:118");
            // Mirror's RegisterHandler is generic over the message type. Only the parameter names
            // handler and requireAuthentication are recorded, not the type argument.
            M(MIR, "Mirror.NetworkServer", "RegisterHandler", new[] { "handler", "requireAuthentication" }, "Void",
                "Mirror/NetworkServer.cs:744");
            // Client-side counterparts of the server entries: whether the client is active, its
            // connection to the server, the spawned objects dictionary, handler registration and
            // send.
            P(MIR, "Mirror.NetworkClient", "active", "Boolean", "Mirror/NetworkClient.cs:101");
            P(MIR, "Mirror.NetworkClient", "connection", "NetworkConnectionToServer", "Mirror/NetworkClient.cs:97");
            F(MIR, "Mirror.NetworkClient", "spawned", "Dictionary`2", "Mirror/NetworkClient.cs:19");
            M(MIR, "Mirror.NetworkClient", "RegisterHandler", new[] { "handler", "requireAuthentication" }, "Void",
                "Mirror/NetworkClient.cs:400");
            M(MIR, "Mirror.NetworkClient", "Send", new[] { "message", "channelId" }, "Void",
                "Mirror/NetworkClient.cs:335");
            // Send on a connection, used to reach one peer. The NetworkClient.Send above goes from
            // the client to the server.
            M(MIR, "Mirror.NetworkConnection", "Send", new[] { "message", "channelId" }, "Void",
                "Mirror/NetworkConnection.cs:43");
            // A field, not a property, on NetworkConnection.
            F(MIR, "Mirror.NetworkConnection", "isAuthenticated", "Boolean", "Mirror/NetworkConnection.cs:12");
            // Mirror's synced network time as a Double, alongside an object's netId and its
            // isLocalPlayer flag.
            P(MIR, "Mirror.NetworkTime", "time", "Double", "Mirror/NetworkTime.cs:33");
            P(MIR, "Mirror.NetworkBehaviour", "netId", "UInt32", "Mirror/NetworkBehaviour.cs:88");
            P(MIR, "Mirror.NetworkConnection", "identity", "NetworkIdentity", "Mirror/NetworkConnection.cs:24");
            P(MIR, "Mirror.NetworkBehaviour", "isLocalPlayer", "Boolean", "Mirror/NetworkBehaviour.cs:56");
            // Mirror keeps one serializer delegate per type in these static generic fields.
            // Writer<T>.write and Reader<T>.read are where a custom type's write and read
            // functions are stored.
            F(MIR, "Mirror.Writer`1", "write", "Action`2", "Mirror/Writer.cs:7");
            F(MIR, "Mirror.Reader`1", "read", "Func`2", "Mirror/Reader.cs:7");
            // WriteBytesAndSize writes a length followed by the bytes, and ReadBytesAndSize reads
            // that length and returns the bytes, so a byte payload round-trips through the pair.
            M(MIR, "Mirror.NetworkWriterExtensions", "WriteBytesAndSize", new[] { "writer", "buffer" }, "Void",
                "Mirror/NetworkWriterExtensions.cs:186");
            M(MIR, "Mirror.NetworkReaderExtensions", "ReadBytesAndSize", new[] { "reader" }, "Byte[]",
                "Mirror/NetworkReaderExtensions.cs:201");

            // ---- Gum ----
            var sp = M(GA, "PlayerInventory", "UserCode_CmdSpawnLandmine__Vector3__Quaternion__Vector3__Vector3__LandmineArmType__ItemUseId__UInt64__NetworkConnectionToClient",
                new[] { "position", "rotation", "velocity", "angularVelocity", "armType", "itemUseId", "itemUseHash", "sender" }, "Void",
                "PlayerInventory.cs:5122 (validates the hash :5124, then CourseManager.ServerSpawnLandmine :5126)");
            // Server body of CmdSpawnLandmine. The prefix sees the use hash before the body
            // validates it and spawns the mine. The finalizer takes no arguments, and Harmony runs
            // it after the body on every exit, including a throw.
            sp.Prefix = "Gum.Pre_CmdSpawnLandmine";
            sp.PrefixParams = new[] { "__instance", "itemUseHash" };
            sp.Finalizer = "Gum.Fin_CmdSpawnLandmine";
            sp.FinalizerParams = None;
            // Per the note, ServerInitialize runs before NetworkServer.Spawn. Anything
            // Gum.Post_ServerInitialize sets on the Landmine is therefore in its state when Mirror
            // first sends it to clients.
            h = M(GA, "Landmine", "ServerInitialize", new string[] { "armType", "owner", "itemUseId" }, "Void",
              "Landmine.cs:257 (called by CourseManager.ServerSpawnLandmineInternal :3774, before NetworkServer.Spawn :3775)");
            h.Postfix = "Gum.Post_ServerInitialize";
            h.PostfixParams = new string[] { "__instance" };
            // Private, with no handler: called through reflection.
            M(GA, "Landmine", "ServerCancelArming", None, "Void",
              "Landmine.cs:377 (private, call by reflection: a gum is armed at once)");
            // The Network-prefixed property is the SyncVar setter. Writing through it, rather than
            // the backing field, is what marks the value for sync and runs the SyncVar hook.
            P(GA, "Landmine", "NetworkarmingState", "LandmineArmState", "Landmine.cs:109 (SyncVar setter; hook OnArmingStateChanged registers it with LandmineManager)");
            T(GA, "LandmineArmState", "LandmineArmState.cs:1");
            P(GA, "Landmine", "Owner", "PlayerInventory", "Landmine.cs:78");
            // Entity.AsItem returns the PhysicalItem side of an entity, which
            // SetIsPickupSuppressed below is called on.
            P(GA, "Entity", "AsItem", "PhysicalItem", "Entity.cs:43");
            // The parameter name issuppressed is recorded exactly as the game spells it.
            M(GA, "PhysicalItem", "SetIsPickupSuppressed", new string[] { "issuppressed" }, "Void",
              "PhysicalItem.cs:169 (call; checked by the pickup command :325 and IsInteractionEnabled :41)");

            // ---- Skate ----
            h = M(GA, "PlayerInventory", "PlaceGolfCartRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2264 (GetItemUseRoutine case GolfCart :912; spawns the cart with the use hash)");
            // Prefix on an IEnumerator method, with __result. In Harmony such a prefix can hand
            // the caller a different enumerator and skip the original, and the coroutine body
            // itself runs only when the caller iterates the enumerator.
            h.Prefix = "Skate.Pre_PlaceGolfCartRoutine";
            h.PrefixParams = new string[] { "__instance", "__result" };
            // Item-use steps with no handlers, listed for direct calls. GetEquippedItemUseHash
            // returns a UInt64, and CmdValidateAndConsumeItemUse takes an itemUseHash.
            M(GA, "PlayerInventory", "SetCurrentItemUse", new string[] { "itemUse" }, "Void", "PlayerInventory.cs:1674");
            M(GA, "PlayerInventory", "GetEquippedItemUseHash", None, "UInt64", "PlayerInventory.cs:4316");
            M(GA, "PlayerInventory", "DecrementUseFromSlotAt", new string[] { "index" }, "Void", "PlayerInventory.cs:3628");
            M(GA, "PlayerInventory", "CmdValidateAndConsumeItemUse", new string[] { "itemUseHash" }, "Void",
              "PlayerInventory.cs:1338 (host: ServerValidateAndConsumeItemUse)");
            // Two parameters: the slot index and whether the removal is due to a finished item
            // use.
            M(GA, "PlayerInventory", "RemoveIfOutOfUses", new string[] { "index", "dueToFinishedItemUse" }, "Void",
              "PlayerInventory.cs:3647");
            // Second TryUseItem entry. Per the note, its prefix runs even when the hand is empty.
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842 (every item key press of the local player, also with an empty hand)");
            h.Prefix = "Skate.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            // The rider: ground drag is set per physics step here.
            h = M(GA, "PlayerMovement", "UpdatePhysicsParameters", None, "Void",
              "PlayerMovement.cs:3356 (sets horizontalDrag each physics step :1197)");
            // The postfix runs right after the game has written horizontalDrag for this physics
            // step. Through the private field, injected with Harmony's three-underscore name, a
            // change holds until the next step's call recomputes it.
            h.Postfix = "Skate.Post_UpdatePhysicsParameters";
            h.PostfixParams = new string[] { "__instance", "___horizontalDrag" };
            F(GA, "PlayerMovement", "horizontalDrag", "Single", "PlayerMovement.cs (UpdatePhysicsParameters :3358)");
            // The rider: the heading is eased towards the stick here.
            h = M(GA, "PlayerMovement", "UpdateTargetYaw", None, "Void",
              "PlayerMovement.cs:2594 (each physics step via UpdateRotationParameters :1196; sets targetYaw from the stick)");
            // Same pattern as the drag hook. The postfix sees targetYaw after the game has set it
            // from the stick, and before ApplyRotation turns Yaw towards it.
            h.Postfix = "Skate.Post_UpdateTargetYaw";
            h.PostfixParams = new string[] { "__instance", "___targetYaw" };
            F(GA, "PlayerMovement", "targetYaw", "Single", "PlayerMovement.cs:123 (ApplyRotation turns Yaw towards it :2667)");
            // Transform that the game scales only when the scale changes, per its note, so other
            // writes to it are not overwritten every frame.
            P(GA, "PlayerInfo", "BonesParent", "Transform",
              "PlayerInfo.cs:183 (scaled by the game, PlayerMovement.cs:5006, only when the scale changes; the rider's pose turns it, Juice squashes it)");
            // SyncVar setter, so a value written through it reaches the other peers.
            P(GA, "PlayerAnimatorIo", "NetworkrawMovementInputMagnitude", "Single", "PlayerAnimatorIo.cs:231 (SyncVar: a kick shows on every peer)");
            P(GA, "PlayerMovement", "IsGrounded", "Boolean", "PlayerMovement.cs:397");
            // The rider's drive: the input acceleration is added here.
            h = M(GA, "PlayerMovement", "ApplyMovement", None, "Void",
              "PlayerMovement.cs:2713 (input acceleration each physics step :1213)");
            // The prefix sees the private worldMoveVector3d before this step's input acceleration
            // reads it. Per the note, the vector is zero when movement is suppressed.
            h.Prefix = "Skate.Pre_ApplyMovement";
            h.PrefixParams = new string[] { "__instance", "___worldMoveVector3d" };
            F(GA, "PlayerMovement", "worldMoveVector3d", "Vector3",
              "PlayerMovement.cs:81 (zeroed in ProcessMovementInput when movement is suppressed :2505)");
            // Ground data and state flags read each step. IsGrounded and IsRespawning also appear
            // in other sections, and M, F and P never skip a repeat.
            P(GA, "PlayerMovement", "GroundData", "PlayerGroundData", "PlayerMovement.cs:341");
            P(GA, "PlayerMovement", "IsGrounded", "Boolean", "PlayerMovement.cs:397");
            P(GA, "PlayerMovement", "IsRespawning", "Boolean", "PlayerMovement.cs:377");
            P(GA, "PlayerMovementSettings", "DefaultMoveSpeed", "Single", "PlayerMovementSettings.cs:8");
            // The prefix receives all three inputs before they reach the local animator floats and
            // the networked magnitude and yaw.
            h = M(GA, "PlayerAnimatorIo", "SetLocalPlayerMovementInput", new string[] { "rawMagnitude", "localSmoothed", "rawLocalInput" }, "Void",
              "PlayerAnimatorIo.cs:504 (local animator floats, networked magnitude and yaw)");
            h.Prefix = "Skate.Pre_SetLocalPlayerMovementInput";
            h.PrefixParams = new string[] { "__instance", "rawMagnitude", "localSmoothed", "rawLocalInput" };
            // Static access to the input actions. Gameplay then leads to the Jump InputAction.
            P(GA, "PlayerInput", "Controls", "GameControls", "PlayerInput.cs:32 (static; the jump action PlayerInput buffers :118)");
            P(GA, "GameControls", "Gameplay", "GameplayActions", "GameControls.cs:1568");
            // Nested type written with +, the CLR separator between an outer and a nested type
            // name.
            P(GA, "GameControls+GameplayActions", "Jump", "InputAction", "GameControls.cs:16");
            // Private dive entry point. type takes a DiveType such as Regular, listed next, and
            // forcedVector gives the dive direction.
            M(GA, "PlayerMovement", "TryDiveInternal", new string[] { "type", "forcedVector" }, "Boolean",
              "PlayerMovement.cs:1377 (private, call: CanDive, dive state, animation; ApplyRegularDive faces and moves along forcedVector :1437)");
            F(GA, "DiveType", "Regular", "DiveType", "DiveType.cs:3");
            P(GA, "PlayerMovement", "Velocity", "Vector3", "PlayerMovement.cs:445");
            // Members the notes tie to the golf cart collision: knockback reduction, knockout
            // effects, the shield hit and the shield state and collider.
            M(GA, "Hittable", "ApplyVehicleHitKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2396 (the golf cart collision :1015)");
            M(GA, "PlayerMovement", "PlayCollisionKnockoutEffectsForAllClients", new string[] { "localPosition" }, "Void",
              "PlayerMovement.cs:4809 (the golf cart collision :1018)");
            M(GA, "PlayerInfo", "PlayElectromagnetShieldHitForAllClients", new string[] { "worldDirection", "isExplosion" }, "Void",
              "PlayerInfo.cs:2721 (the golf cart collision :1022)");
            P(GA, "PlayerInfo", "IsElectromagnetShieldActive", "Boolean", "PlayerInfo.cs:289");
            P(GA, "PlayerInfo", "ElectromagnetShieldCollider", "SphereCollider", "PlayerInfo.cs:231");
            P(GA, "GameManager", "GolfCartSettings", "GolfCartSettings", "GameManager.cs:310");
            // Adds six GolfCartSettings properties, all Single and all with the same note, in
            // array order: minimum then maximum for relative speed, horizontal knockback and
            // vertical knockback.
            foreach (var setting in new[] { "RunOverPlayerKnockoutMinRelativeSpeed", "RunOverPlayerKnockoutMaxRelativeSpeed", "RunOverPlayerKnockoutMinHorizontalKnockback", "RunOverPlayerKnockoutMaxHorizontalKnockback", "RunOverPlayerKnockoutMinVerticalKnockback", "RunOverPlayerKnockoutMaxVerticalKnockback" })
            {
                P(GA, "GolfCartSettings", setting, "Single", "GolfCartSettings.cs:20-38 (the golf cart collision :977)");
            }
            F(GA, "KnockoutType", "GolfCart", "KnockoutType", "KnockoutType.cs:9");
            // Static, with eight parameters, returning the pooled particle system it plays.
            M(GA, "VfxManager", "PlayPooledVfxLocalOnly",
                new[] { "vfxType", "position", "rotation", "localScale", "parentNetId", "localSpace", "delay", "additionalVfxCallback" }, "PoolableParticleSystem",
                "VfxManager.cs:71 (static)");
            // Adds twelve VfxType fields in array order, each with the bare file as its note.
            // SmokeBombActivation and DuelingPistolImpact are listed elsewhere.
            foreach (var vfx in new[] { "ItemBoxAcquire", "ElectromagnetShieldBreak", "JumpPadActivation", "JumboBurgerGrow", "FreezeBombImpact", "IceFrozenEntityBreak", "GolfCartJumpEnd", "DirectionalPoofMesh", "SpringBootsLaunch", "SpringBootsLanding", "BasicBallHit", "FreezeBombFlourish" })
            {
                F(GA, "VfxType", vfx, "VfxType", "VfxType.cs");
            }

            // ---- Insight ----
            h = M(GA, "PlayerGolfer", "UpdateSwingNormalizedPower", new string[] { "forSwingRelease", "isForcedFumble" }, "Void",
              "PlayerGolfer.cs:2358 (local meter each frame while charging :608)");
            // The same prefix and finalizer also go on the release-power method below. Each takes
            // __instance, the PlayerGolfer, and the finalizer runs on every exit, including a
            // throw. Either call is thus bracketed, so any charge computed within it falls between
            // the owner-aware prefix and the finalizer.
            h.Prefix = "Insight.Pre_ChargeOwner";
            h.PrefixParams = new string[] { "__instance" };
            h.Finalizer = "Insight.Fin_ChargeOwner";
            h.FinalizerParams = None;
            // Returns a Single. Per the note it is reached both from the hitter's swing hit and
            // from the server's copy of it.
            h = M(GA, "PlayerGolfer", "CalculateSwingReleaseNormalizedPower", new string[] { "swingType", "isForcedFumble" }, "Single",
              "PlayerGolfer.cs:2347 (Hittable.HitWithGolfSwing :831 and the server copy :2840)");
            h.Prefix = "Insight.Pre_ChargeOwner";
            h.PrefixParams = new string[] { "__instance" };
            h.Finalizer = "Insight.Fin_ChargeOwner";
            h.FinalizerParams = None;
            // Static, so no __instance is available. The method name is recorded exactly as the
            // game spells it.
            h = M(GA, "PlayerGolfer", "CaluclateSwingNormalizedCharge", new string[] { "swingPowerTimestamp", "currentTime", "swingType", "forSwingRelease", "isForcedFumble" }, "Single",
              "PlayerGolfer.cs:2317 (static; charge from the time since swingPowerTimestamp)");
            // The prefix receives only the two times the charge is derived from. Harmony lets a
            // prefix take them by ref, which would shift the elapsed time: moving
            // swingPowerTimestamp 0.2 s later yields the charge of a swing held 0.2 s less.
            h.Prefix = "Insight.Pre_CaluclateSwingNormalizedCharge";
            h.PrefixParams = new string[] { "swingPowerTimestamp", "currentTime" };

            // ---- Gum ----
            h = M(GA, "Landmine", "OnCollisionEnter", new string[] { "collision" }, "Void",
              "Landmine.cs:249 (server: explodes only on bodies with a rigidbody; the ground is none)");
            // The postfix receives the Landmine and the Collision. It runs after the body, which
            // per the note explodes only on bodies with a rigidbody.
            h.Postfix = "Gum.Post_OnCollisionEnter";
            h.PostfixParams = new string[] { "__instance", "collision" };
            P(GA, "Landmine", "IsPlanted", "Boolean", "Landmine.cs:82");
            // The prefix receives the MineVfx and skipArmingEffects before the blink, vfx and
            // sound start. A ref parameter would let it change that flag.
            h = M(GA, "MineVfx", "Arm", new string[] { "skipArmingEffects" }, "Void",
              "MineVfx.cs:103 (arming blink, vfx and LandmineArmEvent unless skipped; called from Landmine.OnArmingStateChanged :768)");
            h.Prefix = "Gum.Pre_Arm";
            h.PrefixParams = new string[] { "__instance", "skipArmingEffects" };
            // The prefix receives the private blinkTimestamp. Per the note, OnBUpdate repeats the
            // beep once that time is one period old, so the timestamp controls when the next beep
            // comes.
            h = M(GA, "MineVfx", "PlayArmedBlink", new string[] { "soundOnly", "normalizedSoundPitch" }, "Void",
              "MineVfx.cs:136 (LandmineArmedBeepEvent; OnBUpdate repeats it once blinkTimestamp is a period old)");
            h.Prefix = "Gum.Pre_PlayArmedBlink";
            h.PrefixParams = new string[] { "__instance", "___blinkTimestamp" };
            F(GA, "MineVfx", "blinkTimestamp", "Double", "MineVfx.cs:35");
            // Chosen when aim is not held; the toss routine below is chosen otherwise. The prefix
            // gets __result for this IEnumerator method, as the golf cart hook does.
            h = M(GA, "PlayerInventory", "PlantLandmineRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2384 (private; chosen when aim is not held, :914)");
            h.Prefix = "Gum.Pre_PlantLandmineRoutine";
            h.PrefixParams = new string[] { "__instance", "__result" };
            // Private and listed for a delegate call, with no handler.
            M(GA, "PlayerInventory", "TossLandmineRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2444 (private, call by delegate: the vanilla toss with the use hash)");
            h = M(GA, "Hittable", "HitWithSwingProjectile", new string[] { "localHitPosition", "worldHitDirection", "normalizedHitSpeed", "hitter", "wasHoming", "swingType", "responsiblePlayer" }, "Void",
              "Hittable.cs:974 (the projectile's hit on what it touched, from ParseCollision :476 on the host, before HitAsSwingProjectile :479)");
            // The prefix receives the struck Hittable and the hitter item before the game applies
            // the hit.
            h.Prefix = "Gum.Pre_HitWithSwingProjectile";
            h.PrefixParams = new string[] { "__instance", "hitter" };
            // State of an item in flight as a projectile; it becomes None once the item stops
            // being one.
            P(GA, "Hittable", "SwingProjectileState", "SwingProjectileState", "Hittable.cs:139 (None once a hit item stops being a projectile, :608)");
            F(GA, "SwingProjectileState", "None", "SwingProjectileState", "SwingProjectileState.cs:3");
            // SyncVar, so a remote player's aiming state is readable on every peer.
            P(GA, "PlayerInfo", "NetworkedIsAimingItem", "Boolean", "PlayerInfo.cs:277 (SyncVar: a remote player's aim, for the held gumball)");
            T(GA, "SwingTrajectoryPreview", "SwingTrajectoryPreview.cs:3 (its LineRenderer's material styles the gum's aim lines)");
            h = M(GA, "PlayerAudio", "PlayItemUseLocalOnly", new string[] { "itemType" }, "Void",
              "PlayerAudio.cs:851 (JumboBurgerEatEvent at the bite, every peer: PlayerInventory.PlayJumboBurgerEatEffectsInternal :3058)");
            // The handler class is Use although the entry sits under Gum. ___playerInfo is
            // PlayerAudio's private field, also listed as a field entry under Pistol.
            h.Prefix = "Use.Pre_PlayItemUseLocalOnly";
            h.PrefixParams = new string[] { "___playerInfo", "itemType" };
            h = M(GA, "Landmine", "OnIsPlantedChanged", new string[] { "wasPlanted", "isPlanted" }, "Void",
              "Landmine.cs:777 (SyncVar hook; resets pickup suppression to isPlanted)");
            // The postfix runs after the game has reset pickup suppression from isPlanted, so a
            // suppression set by the postfix is the one that stays.
            h.Postfix = "Gum.Post_OnIsPlantedChanged";
            h.PostfixParams = new string[] { "__instance" };
            h = M(GA, "Landmine", "ServerExplode", None, "Void",
              "Landmine.cs:490 (private; callers :253 collision, :426/:433 proximity, :589/:652/:664 hits and delay; guards in local function CanExplode)");
            // Prefix on the private explode method. Per the note it has several callers, so the
            // prefix runs for collisions, proximity, hits and delays alike.
            h.Prefix = "Gum.Pre_ServerExplode";
            h.PrefixParams = new string[] { "__instance" };
            // Entity accessors used to move between one object's views: as an item, a player, a
            // hittable or a golf ball. The flags tell whether the entity is destroyed or a player.
            P(GA, "Landmine", "AsEntity", "Entity", "Landmine.cs:76");
            T(GA, "Entity", "Entity.cs:1");
            P(GA, "Entity", "IsDestroyed", "Boolean", "Entity.cs:49");
            P(GA, "Entity", "IsPlayer", "Boolean", "Entity.cs:63");
            P(GA, "Entity", "PlayerInfo", "PlayerInfo", "Entity.cs:33");
            P(GA, "Entity", "AsHittable", "Hittable", "Entity.cs:25");
            // Listed for a direct call, with no handler.
            M(GA, "Entity", "DestroyEntity", None, "Void",
              "Entity.cs:363 (call; what Landmine.ServerExplode ends with, Landmine.cs:536)");
            P(GA, "Hittable", "AsEntity", "Entity", "Hittable.cs:137");
            P(GA, "Hittable", "FrozenState", "FrozenState", "Hittable.cs:145");
            T(GA, "FrozenState", "FrozenState.cs:1");
            // Called directly, with a jump velocity, to launch a hittable the way the jump pad
            // does.
            M(GA, "Hittable", "HitWithJumpPadLocalOnly", new string[] { "jumpVelocity" }, "Void",
              "Hittable.cs:2138 (call; the jump pad path, JumpPad.cs:150)");
            P(GA, "PlayerInfo", "AsHittable", "Hittable", "PlayerInfo.cs:263");
            // The seat may be invalid, so it comes with an IsValid method to check before use.
            P(GA, "PlayerInfo", "ActiveGolfCartSeat", "GolfCartSeat", "PlayerInfo.cs:305");
            M(GA, "GolfCartSeat", "IsValid", None, "Boolean", "GolfCartSeat.cs:15 (call)");
            P(GA, "PlayerMovement", "IsRespawning", "Boolean", "PlayerMovement.cs:377");
            P(GA, "PlayerMovement", "IsVisible", "Boolean",
              "PlayerMovement.cs:417 (the ice block is shown only for a visible player: Hittable.ShouldShowIceBlock :2450)");
            P(GA, "AudioSettings", "JumpPadTriggeredEvent", "EventReference", "AudioSettings.cs:458");
            F(MIR, "Mirror.NetworkServer", "spawned", "Dictionary`2", "Mirror/NetworkServer.cs:29");

            // ---- Swing ----
            var swingHit = M(GA, "Hittable", "HitWithGolfSwingInternal",
                new[] { "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable", "calledLocally" }, "Void",
                "Hittable.cs:876 (private; runs on the hitter :832, the host UserCode_CmdHitWithGolfSwing and every observer UserCode_RpcHitWithGolfSwing)");
            // Prefix with eleven arguments: the Hittable plus all ten parameters, in order. Per
            // the note, the method runs on the hitter, on the host and on every observer, so the
            // prefix runs once on each of those peers for a single swing.
            swingHit.Prefix = "SwingPatch.Pre_HitWithGolfSwingInternal";
            swingHit.PrefixParams = new[] { "__instance", "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable", "calledLocally" };
            T(GA, "SwingType", "SwingType.cs:1");
            T(GA, "PlayerGolfer", "PlayerGolfer.cs:1");
            P(GA, "PlayerGolfer", "PlayerInfo", "PlayerInfo", "PlayerGolfer.cs:205");

            // ---- BrianJr ----
            h = M(GA, "Hittable", "ApplyDefaultKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2387 (every player item and swing hit goes through it, e.g. :934 :1038 :1266 :1454)");
            // BrianJr's postfix on this method. The Pistol section adds another postfix on the
            // same method, and both receive __result. Harmony chains postfixes, so if one writes
            // __result by ref, the other sees the changed vector.
            h.Postfix = "BrianJr.Post_ApplyDefaultKnockbackReduction";
            h.PostfixParams = new string[] { "__instance", "__result" };
            // The postfix sees the target and the validity result. Per the note, this result feeds
            // the swing lock-on picker and the rocket launcher.
            var lockOn = M(GA, "LockOnTarget", "IsValidForLocalPlayer", new[] { "ignoreKnockoutImmunity" }, "Boolean",
                "LockOnTarget.cs:35 (swing picker PlayerGolfer.cs:1880-1957 and rocket launcher PlayerInventory.cs:512)");
            lockOn.Postfix = "BrianJr.Post_IsValidForLocalPlayer";
            lockOn.PostfixParams = new[] { "__instance", "__result" };
            P(GA, "LockOnTarget", "AsEntity", "Entity", "LockOnTarget.cs:5");
            // SyncVar setter for the character scale, so a written scale reaches all peers.
            P(GA, "PlayerMovement", "NetworkcharacterScale", "Single", "PlayerMovement.cs:569 (SyncVar, the owner writes it like AnimateJumboBurgerGiantModeScale :2390)");
            // Private, with no handler: invoked directly with a duration, on the owner only.
            M(GA, "PlayerMovement", "AddSpeedBoost", new string[] { "duration" }, "Void",
              "PlayerMovement.cs:4183 (private, call; owner only)");
            P(GA, "Hittable", "NetworkhomingTargetHittable", "Hittable", "Hittable.cs:208");
            // Private and host-only: clears a hittable's homing target. The
            // NetworkhomingTargetHittable SyncVar above holds that target.
            M(GA, "Hittable", "ServerClearHomingTarget", new string[] { "dueToTargetInvisibility" }, "Void", "Hittable.cs:2167 (private, call; host only)");
            P(GA, "AudioSettings", "JumboBurgerSecondGrowEvent", "EventReference", "AudioSettings.cs:319");

            // ---- The World ----
            h = M(GA, "GolfBall", "UpdatePhysics", None, "Void",
              "GolfBall.cs:1227 (private; callers :1804 OnIsHiddenChanged, :1897 OnOutOfBoundsReturnStateChanged; also our restore call)");
            // Postfix on the private UpdatePhysics. Per the note, it runs after both game callers
            // and after a direct call from the mod as well.
            h.Postfix = "TheWorld.Post_UpdatePhysics";
            h.PostfixParams = new string[] { "__instance" };
            // The prefix runs before each fixed update of each GolfBall.
            h = M(GA, "GolfBall", "OnFixedBUpdate", None, "Void",
              "GolfBall.cs:448 (IFixedBUpdateCallback, called by BUpdate.cs:281)");
            h.Prefix = "TheWorld.Pre_OnFixedBUpdate";
            h.PrefixParams = new string[] { "__instance" };
            // A Mirror TargetRpc, so the first parameter is the connection of the single peer it
            // is sent to. Ten parameters are listed.
            M(GA, "Hittable", "RpcHitWithGolfSwing",
                new[] { "connection", "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable" }, "Void",
                "Hittable.cs:860 (private TargetRpc, call; the host sends the held swing to every remote peer, as UserCode_CmdHitWithGolfSwing :2834 does)");
            // SyncVar setter written by the host. Its hook is where the ice block is created or
            // removed.
            P(GA, "Hittable", "NetworkfrozenState", "FrozenState", "Hittable.cs:195 (SyncVar, host writes it; hook OnFrozenStateChanged :2615)");
            // FrozenState values used as field entries of the enum type itself.
            F(GA, "FrozenState", "None", "FrozenState", "FrozenState.cs:3 (0)");
            F(GA, "FrozenState", "Chilled", "FrozenState", "FrozenState.cs:4 (1, giants)");
            F(GA, "FrozenState", "Frozen", "FrozenState", "FrozenState.cs:5 (2)");
            P(GA, "GolfBall", "AsEntity", "Entity", "GolfBall.cs:102");
            P(GA, "GolfBall", "IsHidden", "Boolean", "GolfBall.cs:116");
            P(GA, "Hittable", "IceBlock", "FreezeBombIceBlock",
              "Hittable.cs:151 (set by UpdateIceBlock :2438 from the frozen state hook :2615)");
            // Per the notes, RemoveIceBlock plays the break vfx before returning the block to the
            // pool. For one block, Pre_IceBreakVfx therefore runs before Pre_IceReturned.
            h = M(GA, "FreezeBombIceBlock", "InformWillBeReturnedToPool", None, "Void",
              "FreezeBombIceBlock.cs:100 (FreezeBombManager.ReturnIceBlock, from Hittable.RemoveIceBlock :2344)");
            h.Prefix = "TheWorld.Pre_IceReturned";
            h.PrefixParams = new string[] { "__instance" };
            // Both prefixes take only the FreezeBombIceBlock.
            h = M(GA, "FreezeBombIceBlock", "PlayBreakVfxLocalOnly", None, "Void",
              "FreezeBombIceBlock.cs:108 (Hittable.RemoveIceBlock :2341, before the block goes back to the pool)");
            h.Prefix = "TheWorld.Pre_IceBreakVfx";
            h.PrefixParams = new string[] { "__instance" };
            // The prefix sees the PlayerAnimatorIo and the new isFrozen value before the animator
            // trigger and bool are set.
            h = M(GA, "PlayerAnimatorIo", "SetIsFrozen", new string[] { "isFrozen" }, "Void",
              "PlayerAnimatorIo.cs:707 (network trigger + bool; from PlayerMovement.OnLocalPlayerFrozenStateChanged :5338)");
            h.Prefix = "TheWorld.Pre_SetIsFrozen";
            h.PrefixParams = new string[] { "__instance", "isFrozen" };
            // The animator field has no access note.
            F(GA, "PlayerAnimatorIo", "animator", "Animator", "PlayerAnimatorIo.cs:13");
            P(GA, "PlayerInfo", "AnimatorIo", "PlayerAnimatorIo", "PlayerInfo.cs:249");
            // Private, with no handler: invoked directly to reapply the special-state physics.
            M(GA, "PlayerMovement", "UpdateSpecialStatePhysics", None, "Void",
              "PlayerMovement.cs:3435 (private, call: constraints and materials for the frozen state; our release)");
            P(GA, "Entity", "Rigidbody", "Rigidbody", "Entity.cs:19");
            P(GA, "Entity", "AsGolfBall", "GolfBall", "Entity.cs:37");
            // Type only; its values are given in the note.
            T(GA, "MatchState", "MatchState.cs:1 (TeeOff 2, Ongoing 3, CountingDownToEnd 4, Overtime 5)");
            // Per the note, this reads Initializing when there is no CourseManager, e.g. during a
            // scene change.
            P(GA, "CourseManager", "MatchState", "MatchState", "CourseManager.cs:1110 (Initializing when there is no CourseManager: scene change)");
            P(GA, "CourseManager", "CurrentHoleGlobalIndex", "Int32", "CourseManager.cs:1098");
            P(GA, "CourseManager", "CurrentHoleCourseIndex", "Int32", "CourseManager.cs:1086 (holes already played: ServerPersistentCourseData.nextHoleIndex - 1 :1410, -1 on the driving range)");
            // Landmine toss settings: rotation, speed and the squared speed below which a tossed
            // mine arms.
            P(GA, "ItemSettings", "LandmineTossingDirectionLocalRotation", "Quaternion", "ItemSettings.cs:937");
            P(GA, "ItemSettings", "LandmineTossingSpeed", "Single", "ItemSettings.cs:198");
            P(GA, "ItemSettings", "LandmineTossingMaxArmSpeedSquared", "Single",
              "ItemSettings.cs:943 (a tossed mine arms only below this speed, Landmine.ServerArmWhenStationary; a flying gum ignores balls)");
            // Aim state that decides between the toss and plant routines listed in the Gum
            // sections.
            P(GA, "PlayerInventory", "IsAimingItem", "Boolean", "PlayerInventory.cs:152 (toss when aim is held, :914)");
            P(GA, "PlayerInfo", "Rigidbody", "Rigidbody", "PlayerInfo.cs:267 (the gum reticle adds the thrower's velocity, like TossLandmineRoutine)");
            // Hand equipment switchers; the right hand's transform is where a toss starts.
            P(GA, "PlayerInfo", "RightHandEquipmentSwitcher", "EquipmentSwitcher", "PlayerInfo.cs:219 (the toss starts at its transform :2457)");
            P(GA, "EquipmentSwitcher", "CurrentEquipment", "Equipment", "EquipmentSwitcher.cs:20 (set and activated at :110; held models and the club hidden while riding)");
            // Static property giving the main hole.
            P(GA, "GolfHoleManager", "MainHole", "GolfHole", "GolfHoleManager.cs:11 (static; Insight focuses the mark nearest it)");
            // Listed again as a type. Its ItemType and AsEntity properties are separate entries.
            T(GA, "PhysicalItem", "PhysicalItem.cs:11 (dropped items and thrown landmines; Mirror rigidbody sync, kinematic on clients)");
            P(GA, "Entity", "Rigidbody", "Rigidbody", "Entity.cs:19");
            P(GA, "PhysicalItem", "AsEntity", "Entity", "PhysicalItem.cs:31");
            // Static set of active thrown-away used items. Their rigidbodies are reached through
            // the Rigidbody property.
            F(GA, "ThrownUsedItem", "ActiveInstances", "HashSet`1", "ThrownUsedItem.cs:8 (static; thrown-away used items, local physics)");
            P(GA, "ThrownUsedItem", "Rigidbody", "Rigidbody", "ThrownUsedItem.cs:33");
            // Four projectile kinds get the same shape: a TheWorld prefix on their fixed update,
            // taking only the projectile. This one is the freeze bomb.
            h = M(GA, "FreezeBomb", "OnFixedBUpdate", None, "Void",
              "FreezeBomb.cs:140 (host: hit check and range; predicted body on every peer)");
            h.Prefix = "TheWorld.Pre_FreezeBombFixed";
            h.PrefixParams = new string[] { "__instance" };
            // Rocket: the prefix runs before the host hit check and the homing update.
            h = M(GA, "Rocket", "OnFixedBUpdate", None, "Void",
              "Rocket.cs:215 (host: hit check and range; homing on every peer; predicted body)");
            h.Prefix = "TheWorld.Pre_RocketFixed";
            h.PrefixParams = new string[] { "__instance" };
            // Type listed so its singleton can be checked.
            T(GA, "DrivingRangeManager", "DrivingRangeManager.cs:4 (a SingletonBehaviour; The World treats the range as live, like PlayerMovement.CanMove)");
            // Declared on the open generic type. Each closed type, e.g.
            // SingletonBehaviour<DrivingRangeManager>, has its own static, so the check must go
            // through that closed type.
            P(SA, "SingletonBehaviour`1", "HasInstance", "Boolean", "SharedAssembly/SingletonBehaviour.cs:8 (static)");
            P(GA, "PlayerInfo", "IsInJumboBurgerGiantForm", "Boolean", "PlayerInfo.cs:297");
            P(GA, "AudioSettings", "ThunderstormUseEvent", "EventReference", "AudioSettings.cs:277");
            P(GA, "AudioSettings", "FreezeBombUnfreezeEvent", "EventReference", "AudioSettings.cs:232");

            // ---- Swing power and flight ----
            h = M(GA, "PlayerGolfer", "ReleaseSwingChargeInternal", new string[] { "isForcedFumble" }, "Void",
              "PlayerGolfer.cs:1374 (private; callers :1049 forced fumble, :1371 ReleaseSwingCharge; SwingRoutine starts :1383)");
            // The postfix receives the PlayerGolfer after the charge has been released. Per the
            // note, the swing routine has already been started by then.
            h.Postfix = "Insight.Post_ReleaseSwingChargeInternal";
            h.PostfixParams = new string[] { "__instance" };
            P(GA, "PlayerInfo", "AsGolfer", "PlayerGolfer", "PlayerInfo.cs:237");
            P(GA, "PlayerGolfer", "OwnBall", "GolfBall", "PlayerGolfer.cs:209");
            // Both are valid only on the owner, per their notes.
            P(GA, "PlayerGolfer", "SwingNormalizedPower", "Single", "PlayerGolfer.cs:219 (owner only)");
            P(GA, "PlayerGolfer", "SwingPitch", "Single", "PlayerGolfer.cs:223 (owner only)");
            P(GA, "PlayerGolfer", "IsAimingSwing", "Boolean", "PlayerGolfer.cs:227");
            P(GA, "PlayerGolfer", "IsChargingSwing", "Boolean", "PlayerGolfer.cs:229");
            // IsSwinging is set before the swing routine's first yield, so it is already true when
            // Insight.Post_ReleaseSwingChargeInternal runs.
            P(GA, "PlayerGolfer", "IsSwinging", "Boolean", "PlayerGolfer.cs:231 (set by SwingRoutine :1393 before its first yield)");
            // Private, called directly to get the current SwingType.
            M(GA, "PlayerGolfer", "GetSwingType", None, "SwingType",
                "PlayerGolfer.cs:1792 (private, call; Regular, RocketDriver or JumboBurgerGiant)");
            // Private and static. The second parameter name, SwingNormalizedCharge, is recorded as
            // the game spells it.
            M(GA, "PlayerGolfer", "CalculateSwingNormalizedPower",
              new string[] { "swingType", "SwingNormalizedCharge" }, "Single", "PlayerGolfer.cs:2337 (private static, call)");
            // Private, called directly with putt flag, swing type and power.
            M(GA, "Hittable", "GetSwingHitSpeed", new string[] { "isPutt", "swingType", "power" }, "Single",
              "Hittable.cs:2362 (private, call; times Rule.SwingPower at :883)");
            // Private settings field, read by reflection to reach the wind factors below.
            F(GA, "Hittable", "settings", "HittableSettings",
              "Hittable.cs:29 (private, read by reflection; ApplyAirDamping reads settings.Wind :720)");
            P(GA, "HittableSettings", "Wind", "WindHittableSettings", "HittableSettings.cs:22");
            P(GA, "WindHittableSettings", "WindFactor", "Single", "WindHittableSettings.cs:11");
            P(GA, "WindHittableSettings", "CrossWindFactor", "Single", "WindHittableSettings.cs:15");
            // Static wind vector.
            P(GA, "WindManager", "Wind", "Vector3", "WindManager.cs:69 (static; Hittable.ApplyAirDamping :718)");
            P(GA, "GameManager", "GolfBallSettings", "GolfBallSettings", "GameManager.cs:215");
            // Three linear air drag factors for golf balls: regular, rocket driver swing and jumbo
            // burger giant swing.
            P(GA, "GolfBallSettings", "LinearAirDragFactor", "Single", "GolfBallSettings.cs:43 (GolfBall.ApplyLinearDamping :882)");
            P(GA, "GolfBallSettings", "RocketDriverSwingLinearAirDragFactor", "Single", "GolfBallSettings.cs:46");
            P(GA, "GolfBallSettings", "JumboBurgerGiantSwingLinearAirDragFactor", "Single", "GolfBallSettings.cs:49");
            P(GA, "GameManager", "LayerSettings", "LayerSettings", "GameManager.cs:179");
            // Layer index for the headset, taken from the game's LayerSettings.
            P(GA, "LayerSettings", "PlayerLayer", "Int32", "LayerSettings.cs:29 (headset layer, as PlayerCosmeticsSwitcher.cs:1497)");
            // The headset: the player's cosmetics and head.
            P(GA, "PlayerInfo", "Cosmetics", "PlayerCosmetics", "PlayerInfo.cs:255");
            P(GA, "PlayerCosmetics", "Switcher", "PlayerCosmeticsSwitcher", "PlayerCosmetics.cs:438");
            // Private cosmetic fields: the head transform and the head renderer.
            F(GA, "PlayerCosmeticsSwitcher", "headRoot", "Transform", "PlayerCosmeticsSwitcher.cs:250 (hats parent here, :1042)");
            F(GA, "PlayerCosmeticsSwitcher", "headRenderer", "SkinnedMeshRenderer", "PlayerCosmeticsSwitcher.cs:254");
            // Applies the current render features to a parent's children; equipment passes through
            // it too.
            M(GA, "PlayerCosmeticsSwitcher", "ApplyActiveRenderFeaturesToChildren", new[] { "parent" }, "Void",
                "PlayerCosmeticsSwitcher.cs:449 (hidden: forceRenderingOff :479, stealth dither :505; equipment gets it at EquipmentSwitcher.cs:124)");
            P(GA, "LayerSettings", "BallGroundableMask", "LayerMask", "LayerSettings.cs:169");
            // Layer masks for the ground of balls and of players.
            P(GA, "LayerSettings", "PlayerGroundableMask", "LayerMask",
              "LayerSettings.cs:88 (the skateboard deck follows this ground, as PlayerMovement's grounding cast :3021)");
            P(GA, "GameManager", "GolfSettings", "GolfSettings", "GameManager.cs:203");
            // Upper bound of the swing pitch.
            P(GA, "GolfSettings", "MaxSwingPitch", "Single", "GolfSettings.cs:74 (PlayerGolfer.SetPitchInternal :1991)");
            // List of remote players, read from GameManager.
            P(GA, "GameManager", "RemotePlayers", "List`1", "GameManager.cs:589");
            // Static lookup of a match rule value. Rule is a nested type, hence the + in its name,
            // and SwingPower is one of its values.
            M(GA, "MatchSetupRules", "GetValue", new string[] { "rule" }, "Single",
              "MatchSetupRules.cs:1695 (static, call)");
            T(GA, "MatchSetupRules+Rule", "MatchSetupRules.cs:33");
            F(GA, "MatchSetupRules+Rule", "SwingPower", "Rule", "MatchSetupRules.cs:40");

            // ---- Post-process volume ----
            P(CORE, "UnityEngine.Rendering.Volume", "isGlobal", "Boolean", "DLL only");
            // priority, weight and sharedProfile are fields while isGlobal is a property, as the
            // choice of helper records.
            F(CORE, "UnityEngine.Rendering.Volume", "priority", "Single", "DLL only");
            F(CORE, "UnityEngine.Rendering.Volume", "weight", "Single", "DLL only");
            F(CORE, "UnityEngine.Rendering.Volume", "sharedProfile", "VolumeProfile", "DLL only");
            // Generic Add<T>. Both the parameter list and the return type are null, not None, so
            // this entry carries no signature.
            M(CORE, "UnityEngine.Rendering.VolumeProfile", "Add", null, null, "DLL only (generic Add<T>(bool overrides))");
            // Saturation field of ColorAdjustments in the URP assembly.
            F(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", "saturation", "ClampedFloatParameter", "DLL only");

            // ---- Pistol ----
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842 (StartCoroutine(GetItemUseRoutine()) :866 runs ShootDuelingPistolRoutine's Shoot() :1946 synchronously)");
            // Third TryUseItem entry. StartCoroutine runs a coroutine up to its first yield
            // immediately, so per the note the pistol's Shoot happens inside TryUseItem. It runs
            // after Pistol.Pre_TryUseItem and before Pistol.Fin_TryUseItem, which runs on every
            // exit.
            h.Prefix = "Pistol.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            h.Finalizer = "Pistol.Fin_TryUseItem";
            h.FinalizerParams = None;
            // Landmine detection range and the dueling pistol's maximum inaccuracy angle; the
            // latter's setter is private.
            P(GA, "ItemSettings", "LandmineDetectionRange", "Single", "ItemSettings.cs:225 (gum victim radius floor)");
            P(GA, "ItemSettings", "DuelingPistolMaxInaccuracyAngle", "Single", "ItemSettings.cs:54 (private set; RandomlyRotatedDeg in Shoot() PlayerInventory.cs:1954)");
            h = M(GA, "Hittable", "HitWithItem",
              new string[] { "itemType", "itemUseId", "hitLocalPosition", "direction", "localOrigin", "distance", "itemUser", "isReflected", "isInSpecialState", "canHitWithNoUser", "hitTimestamp", "itemUseHash" }, "Void",
              "Hittable.cs:1291 (passes distance to HitWithItemInternal and CmdHitWithItem unchanged)");
            // No __instance is taken. Per the note, distance goes unchanged into both the internal
            // hit and the command, so a prefix that changes it by ref changes both.
            h.Prefix = "Pistol.Pre_HitWithItem";
            h.PrefixParams = new string[] { "itemType", "distance", "isReflected" };
            h = M(GA, "Hittable", "HitWithItemInternal",
              new string[] { "itemType", "itemUseId", "hitLocalPosition", "direction", "localOrigin", "distance", "itemUser", "isReflected", "isInSpecialState", "canHitWithNoUser", "hitTimestamp", "calledLocally" }, "Void",
              "Hittable.cs:1347 (DuelingPistol knockback from distance :1382; server copy :3028, client copy :3046)");
            // Prefix and finalizer share __state, which carries a value from the prefix to the
            // finalizer of the same call. Both are in Pistol. The knockback reduction called
            // inside the body runs Pistol.Post_ApplyDefaultKnockbackReduction between them.
            h.Prefix = "Pistol.Pre_HitWithItemInternal";
            h.PrefixParams = new string[] { "__instance", "itemType", "distance", "itemUser", "__state" };
            h.Finalizer = "Pistol.Fin_HitWithItemInternal";
            h.FinalizerParams = new string[] { "__state" };
            // Second entry for this method. This postfix takes only __result and no instance, so
            // it sees the vector but not which Hittable produced it.
            h = M(GA, "Hittable", "ApplyDefaultKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2387 (called once in HitWithItemInternal :934 area)");
            h.Postfix = "Pistol.Post_ApplyDefaultKnockbackReduction";
            h.PostfixParams = new string[] { "__result" };
            // Four InfoFeed prefixes, each taking the two player arguments. The knockout and
            // elimination ones leave out the third parameter, the type or reason.
            h = M(GA, "InfoFeed", "ShowKnockoutMessage", new string[] { "responsiblePlayer", "knockedOutPlayer", "knockoutType" }, "Void",
              "InfoFeed.cs:336 (server, from CourseManager.InformPlayerKnockedOutInternal :2876)");
            h.Prefix = "Pistol.Pre_ShowKnockoutMessage";
            h.PrefixParams = new string[] { "responsiblePlayer", "knockedOutPlayer" };
            h = M(GA, "InfoFeed", "ShowDominationMessage", new string[] { "dominatingPlayer", "dominatedPlayer" }, "Void",
              "InfoFeed.cs:368 (CourseManager.cs:2924)");
            h.Prefix = "Pistol.Pre_ShowDominationMessage";
            h.PrefixParams = new string[] { "dominatingPlayer", "dominatedPlayer" };
            // Parameter names keep the game's order, so the previously dominated player comes
            // first.
            h = M(GA, "InfoFeed", "ShowRevengeMessage", new string[] { "previouslyDominatedPlayer", "previouslyDominatingPlayer" }, "Void",
              "InfoFeed.cs:376 (CourseManager.cs:2930, responsible player first)");
            h.Prefix = "Pistol.Pre_ShowRevengeMessage";
            h.PrefixParams = new string[] { "previouslyDominatedPlayer", "previouslyDominatingPlayer" };
            h = M(GA, "InfoFeed", "ShowEliminationMessage",
              new string[] { "responsiblePlayer", "eliminatedPlayer", "eliminationReason" }, "Void",
              "InfoFeed.cs:352 (CourseManager.cs:3098)");
            h.Prefix = "Pistol.Pre_ShowEliminationMessage";
            h.PrefixParams = new string[] { "responsiblePlayer", "eliminatedPlayer" };
            // The prefix takes only PlayerAudio's private playerInfo field, so it knows who is
            // shooting. Per the note, it runs on every peer.
            h = M(GA, "PlayerAudio", "PlayPistolShotInternal", None, "Void",
              "PlayerAudio.cs:517 (every peer: local call :492, server :2045, target rpc)");
            h.Prefix = "Pistol.Pre_PlayPistolShotInternal";
            h.PrefixParams = new string[] { "___playerInfo" };
            F(GA, "PlayerAudio", "playerInfo", "PlayerInfo", "PlayerAudio.cs:11");
            // The hit prefix receives the shooter and the hit data; the miss prefix receives only
            // the shooter, not the direction.
            var pistolHitVfx = M(GA, "VfxManager", "PlayDuelingPistolHitInternal", new[] { "shootingPlayer", "hitData" }, "Void",
                "VfxManager.cs:300 (muzzle + tracer + impact, every peer)");
            pistolHitVfx.Prefix = "Pistol.Pre_PlayDuelingPistolHitInternal";
            pistolHitVfx.PrefixParams = new[] { "shootingPlayer", "hitData" };
            var pistolMissVfx = M(GA, "VfxManager", "PlayDuelingPistolMissInternal", new[] { "shootingPlayer", "direction" }, "Void",
                "VfxManager.cs (muzzle + tracer)");
            pistolMissVfx.Prefix = "Pistol.Pre_PlayDuelingPistolMissInternal";
            pistolMissVfx.PrefixParams = new[] { "shootingPlayer" };
            F(GA, "VfxType", "DuelingPistolImpact", "VfxType", "VfxType.cs");
            // Per the note, the body poses the pistol and then calls ThrownUsedItem.Initialize.
            // One throw therefore runs Pistol.Pre_ThrowUsedItemInternal, then
            // Pistol.Post_Initialize, then Pistol.Fin_ThrowUsedItemInternal.
            h = M(GA, "PlayerInventory", "ThrowUsedItemInternal",
              new string[] { "thrownItemType", "forcePlayerPosition", "forcedPlayerPosition", "altThrow" }, "Void",
              "PlayerInventory.cs:3111 (LeftHandEquipmentSwitcher pose for the pistol, then ThrownUsedItem.Initialize :3202)");
            h.Prefix = "Pistol.Pre_ThrowUsedItemInternal";
            h.PrefixParams = new string[] { "__instance", "thrownItemType" };
            h.Finalizer = "Pistol.Fin_ThrowUsedItemInternal";
            h.FinalizerParams = None;
            // ThrownUsedItem is pooled, so Initialize and its postfix run again on each reuse of
            // the same object.
            var thrownInit = M(GA, "ThrownUsedItem", "Initialize", new[] { "position", "rotation", "velocity", "angularVelocity", "owningTeam" }, "Void",
                "ThrownUsedItem.cs:99 (pooled: ThrownUsedItemManager.GetUnusedThrownItem)");
            thrownInit.Postfix = "Pistol.Post_Initialize";
            thrownInit.PostfixParams = new[] { "__instance" };
            // Type of the thrown used item, and the pistol barrel end position, read directly.
            P(GA, "ThrownUsedItem", "Type", "ThrownUsedItemType", "ThrownUsedItem.cs:31");
            M(GA, "PlayerInventory", "GetDuelingPistolBarrelEndPosition", None, "Vector3", "PlayerInventory.cs:1527");
            // Pistol hand equipment switcher.
            P(GA, "PlayerInfo", "LeftHandEquipmentSwitcher", "EquipmentSwitcher", "PlayerInfo.cs:222 (pistol hand, PlayerInventory.cs:3990)");
            // Static, so the prefix receives only the requested reticle. The ElephantGun and
            // DuelingPistol values are listed just below.
            h = M(GA, "ReticleManager", "SetReticle", new string[] { "reticle" }, "Void",
              "ReticleManager.cs:73 (static; PlayerInventory.LocalPlayerUpdateAimingReticle :4048 sets DuelingPistol)");
            h.Prefix = "Pistol.Pre_SetReticle";
            h.PrefixParams = new string[] { "reticle" };
            F(GA, "ReticleType", "ElephantGun", "ReticleType", "ReticleType.cs");
            F(GA, "ReticleType", "DuelingPistol", "ReticleType", "ReticleType.cs");

            // ---- Rendering and camera ----
            T(URP, "UnityEngine.Rendering.Universal.UniversalRenderer", "DLL only (CreateRenderGraphTexture)");
            // Render pipeline types named as types only: the resource data, render graph and
            // blitter.
            T(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", "DLL only");
            T(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", "DLL only (AddRasterRenderPass)");
            T(CORE, "UnityEngine.Rendering.Blitter", "DLL only");
            // The main camera from GameManager.
            P(GA, "GameManager", "Camera", "Camera", "GameManager.cs:480 (Juice.cs: the local camera's offset, applied in beginCameraRendering and removed in endCameraRendering)");
            // Public, with no handler: returns the character's effective scale as a Single.
            M(GA, "PlayerMovement", "GetEffectiveCharacterScale", None, "Single", "PlayerMovement.cs:5021 (public)");
        }
    }
}
