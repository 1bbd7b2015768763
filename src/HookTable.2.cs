using System;
using System.Collections.Generic;
using System.Linq;

namespace SBGItems
{
    // Every type, field, property and method the plugin reflects at runtime, by name, with the source line it was read from.
    //
    // ASSEMBLY says where the definition lives: GA = GameAssembly, EOS = EOS.dll, MIR = Mirror.dll.
    public static class HookTable
    {
        /// <summary>
        /// These are assembly simple names, without the .dll extension.
        /// </summary>
        public const string GA = "GameAssembly";
        public const string EOS = "EOS";
        public const string MIR = "Mirror";
        // The EOS SDK's .NET wrapper.
        public const string EPIC = "com.Epic.OnlineServices";
        // FMODUnity.dll, for RuntimeManager.PlayOneShot.
        public const string FMOD = "FMODUnity";
        // SharedAssembly.dll.
        public const string SA = "SharedAssembly";
        // The Universal RP runtime.
        public const string URP = "Unity.RenderPipelines.Universal.Runtime";
        // The RP core the URP package is built on (Volume, VolumeProfile, VolumeComponent).
        public const string CORE = "Unity.RenderPipelines.Core.Runtime";
        /// <summary>
        /// The source notes give line numbers in this game build. After an update a member can
        /// still resolve by name while its note points at a different line.
        /// </summary>
        public const string GameVersion = "Super Battle Golf 1.4.1-823";

        // Source line per target, at the game version above.
        private static readonly List<HookEntry> list = new List<HookEntry>();
        /// <summary>
        /// An empty list means a method or handler that takes no arguments. A null list, as on
        /// VolumeProfile.Add, means the parameters are not pinned at all.
        /// </summary>
        private static readonly string[] None = new string[0];

        /// <summary>
        /// This is a read-only view of the list the static constructor fills. Entries keep the
        /// order they were added in.
        /// </summary>
        public static IReadOnlyList<HookEntry> Entries { get { return list; } }

        /// <summary>
        /// A bare type entry has a null member and a null value type, so it records only that the
        /// type exists.
        /// </summary>
        private static void T(string asm, string type, string src)
        {
            list.Add(new HookEntry(asm, type, null, HookKind.Type, src, null, null));
        }
        /// <summary>
        /// vt goes into the same constructor slot that M uses for the return type. The last
        /// argument is null because fields take no parameters.
        /// </summary>
        private static void F(string asm, string type, string m, string vt, string src)
        {
            list.Add(new HookEntry(asm, type, m, HookKind.Field, src, vt, null));
        }
        /// <summary>
        /// Like F, with HookKind.Property. Whether the setter is reachable is recorded only in the
        /// note, as for Velocity.
        /// </summary>
        private static void P(string asm, string type, string m, string vt, string src)
        {
            list.Add(new HookEntry(asm, type, m, HookKind.Property, src, vt, null));
        }
        /// <summary>
        /// Only method entries are returned to the caller, since only they carry Prefix, Postfix
        /// and Finalizer names and their parameter lists.
        /// </summary>
        private static HookEntry M(string asm, string type, string m, string[] ps, string ret, string src)
        {
            HookEntry e = new HookEntry(asm, type, m, HookKind.Method, src, ret, ps);
            list.Add(e);
            return e;
        }

        /// <summary>
        /// This runs once, before the class is first used, so Entries is complete when anyone reads
        /// it. An exception thrown here leaves HookTable unusable for the rest of the process, as a
        /// TypeInitializationException.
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
            M(GA, "GameVersionLabel", "GetVersion", new string[] { "shorten" }, "String", "GameVersionLabel.cs:12");
            T(GA, "ItemType", "ItemType.cs:1");
            T(GA, "KnockoutType", "KnockoutType.cs:1");
            T(GA, "ElectromagnetShieldHitBlockType", "ElectromagnetShieldHitBlockType.cs:1");
            T(GA, "KnockOutVfxColor", "KnockOutVfxColor.cs:1");
            T(GA, "InventorySlot", "InventorySlot.cs:3");
            // Value types are written as Type.Name shows them: Int32 rather than int, Void for no
            // return, HotkeyUi[] for an array.
            F(GA, "InventorySlot", "itemType", "ItemType", "InventorySlot.cs:5");
            F(GA, "InventorySlot", "remainingUses", "Int32", "InventorySlot.cs:7");
            F(GA, "InventorySlot", "validationSeed", "Int32", "InventorySlot.cs:9");
            T(GA, "ItemUseId", "ItemUseId.cs:3");
            F(GA, "ItemUseId", "Invalid", "ItemUseId", "ItemUseId.cs:11");
            // Give: the roll.
            h = M(GA, "ItemSpawnerSettings", "GetRandomItemFor", new string[] { "player" }, "ItemType",
              "ItemSpawnerSettings.cs:134 (only caller ItemSpawner.cs:277, then ServerTryAddItem :283)");
            h.Postfix = "Give.Post_GetRandomItemFor";
            // __result gives the postfix the rolled ItemType. Per the note, that value is what
            // ItemSpawner passes on to ServerTryAddItem.
            h.PostfixParams = new string[] { "player", "__result" };
            // Give: the inventory's write.
            h = M(GA, "PlayerInventory", "ServerTryAddItem", new string[] { "itemToAdd", "remainingUses" }, "Boolean",
              "PlayerInventory.cs:1238");
            h.Prefix = "Give.Pre_ServerTryAddItem";
            // These are HarmonyX parameter names. __instance is the patched object and __result
            // the return value. __state carries a value from a prefix to the postfix or finalizer
            // of the same patch, so Pre_ServerTryAddItem and Post_ServerTryAddItem must agree on
            // its type.
            h.PrefixParams = new string[] { "__instance", "__state" };
            h.Postfix = "Give.Post_ServerTryAddItem";
            // The postfix sees both arguments, the prefix's __state and the Boolean result, so it
            // can tell a refused add from a successful one.
            h.PostfixParams = new string[] { "__instance", "itemToAdd", "remainingUses", "__state", "__result" };
            // Entries whose note says "call" carry no handler. Per their notes, they are invoked
            // rather than patched.
            M(GA, "PlayerInventory", "HasSpaceForItem", new string[] { "firstClearIndex" }, "Boolean", "PlayerInventory.cs:588 (call)");
            M(GA, "PlayerInventory", "ServerAddValidItemUsesForSlot", new string[] { "slot" }, "Void", "PlayerInventory.cs:1271 (private, call)");
            M(GA, "PlayerInventory", "ServerRemoveValidItemUsesForSlot", new string[] { "slot" }, "Void", "PlayerInventory.cs:1280 (private, call)");
            // A generic type is written with a backtick and its arity, as reflection names it:
            // SyncList`1 has one type parameter, Dictionary`2 two.
            F(GA, "PlayerInventory", "slots", "SyncList`1", "PlayerInventory.cs:30");
            P(GA, "PlayerInventory", "EquippedItemIndex", "Int32", "PlayerInventory.cs:156");
            P(GA, "PlayerInventory", "PlayerInfo", "PlayerInfo", "PlayerInventory.cs:136");
            // Private and invoked through reflection; it has no patch of its own.
            M(GA, "PlayerInventory", "GetEffectiveSlot", new string[] { "index" }, "InventorySlot",
              "PlayerInventory.cs:4299 (private, call)");
            M(GA, "InventorySlot", "GetUsageValidationHash", new string[] { "forUses" }, "UInt64",
              "InventorySlot.cs:21 (call)");
            // Drop: the command's body and the spawner it ends in.
            h = M(GA, "PlayerInventory", "UserCode_CmdDropItemAt__Int32__Vector3__Vector3__ItemUseId",
              new string[] { "index", "playerVelocity", "playerLocalAngularVelocity", "itemUseId" }, "Void",
              "PlayerInventory.cs:4952 (reads slots[index] :4958, empties it :4959, CourseManager.ServerSpawnItem :4982)");
            h.Prefix = "Drop.Pre_CmdDropItemAt";
            h.PrefixParams = new string[] { "__instance", "index" };
            h.Postfix = "Drop.Post_CmdDropItemAt";
            // Neither drop handler names __state, so the postfix receives nothing from the prefix
            // through Harmony and takes no arguments of its own.
            h.PostfixParams = None;
            h = M(GA, "CourseManager", "ServerSpawnItem",
              new string[] { "item", "remainingUses", "position", "rotation", "velocity", "angularVelocity", "spawner", "itemUseId", "networkSpawn" }, "PhysicalItem",
              "CourseManager.cs:3716 (private instance; the public static one at :1971 has 8 parameters)");
            h.Postfix = "Drop.Post_ServerSpawnItem";
            h.PostfixParams = new string[] { "spawner", "__result" };
            // Drop: the pickup that undoes the drop.
            h = M(GA, "PhysicalItem", "UserCode_CmdGiveToPlayer__PlayerInventory__NetworkConnectionToClient", new string[] { "player", "sender" }, "Void",
              "PhysicalItem.cs:323 (pickup; the guard is :325: ServerTryAddItem(itemType, RemainingUses) :325, then NetworkServer.Destroy)");
            h.Prefix = "Drop.Pre_CmdGiveToPlayer";
            h.PrefixParams = new string[] { "__instance", "player" };
            h.Postfix = "Drop.Post_CmdGiveToPlayer";
            // As with the drop command, the pickup's postfix takes no arguments and shares no
            // __state with its prefix.
            h.PostfixParams = None;
            P(GA, "PhysicalItem", "ItemType", "ItemType", "PhysicalItem.cs:37");
            P(GA, "PlayerInfo", "PlayerId", "PlayerId", "PlayerInfo.cs:233");
            P(GA, "PlayerId", "PlayerNameNoRichText", "String", "PlayerId.cs:48 (the name the name tags show)");
            P(EOS, "BEosLobby", "OwnerId", "ProductUserId", "EOS/BEosLobby.cs:38 (the host's EOS user id)");
            // Use: the key press, the host's validation, and the two owner only animation triggers.
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842");
            h.Prefix = "Use.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            h = M(GA, "PlayerInventory", "ServerValidateAndConsumeItemUse", new string[] { "itemUseHash" }, "Boolean",
              "PlayerInventory.cs:1294 (called by UserCode_CmdValidateAndConsumeItemUse :4937)");
            h.Postfix = "Use.Post_ServerValidateAndConsumeItemUse";
            h.PostfixParams = new string[] { "__instance", "itemUseHash", "__result" };
            h = M(GA, "PlayerMovement", "InformDrankCoffee", None, "Void",
              "PlayerMovement.cs:4173 (from DrinkCoffeeRoutine PlayerInventory.cs:1853)");
            h.Prefix = "Use.Pre_InformDrankCoffee";
            h.PrefixParams = None;
            // The prefix takes no arguments, so it cannot read itemUseId. The same holds for the
            // coffee prefix.
            h = M(GA, "PlayerInfo", "LocalPlayerActivateJumboBurgerGiantForm", new string[] { "itemUseId" }, "Void",
              "PlayerInfo.cs:2527 (from EatJumboBurgerRoutine PlayerInventory.cs:3019)");
            h.Prefix = "Use.Pre_ActivateJumboBurger";
            h.PrefixParams = None;
            h = M(GA, "PlayerAnimatorIo", "OnNetworkedEquippedItemChanged",
              new string[] { "previousEquippedItem", "currentEquippedItem" }, "Void",
              "PlayerAnimatorIo.cs:835 (the burger item has no use-only controller, so the reset after eating relies on the giant form hook :879)");
            h.Postfix = "Use.Post_EquippedItemChanged";
            h.PostfixParams = new string[] { "__instance", "previousEquippedItem", "currentEquippedItem" };
            M(GA, "PlayerAnimatorIo", "UpdateDefaultAnimatorController", None, "Void", "PlayerAnimatorIo.cs:884 (private, call)");
            // Headphones: the knockout check, the airhorn reaction, and the blocked effect.
            h = M(GA, "PlayerMovement", "CanBeKnockedOutBy", new string[] { "player", "electromagnetShieldHitBlockType", "suppressTeammateProtection", "suppressKnockoutImmunity", "playBlockedEffects", "blockedByTeamProtection" }, "Boolean",
              "PlayerMovement.cs:1614 (private; callers :1558 TryKnockOut, :1659 CanBeFrozenBy)");
            h.Postfix = "Headphones.Post_CanBeKnockedOutBy";
            // suppressKnockoutImmunity is passed along with __result, so the postfix knows whether
            // the caller asked for knockout immunity to be ignored.
            h.PostfixParams = new string[] { "__instance", "__result", "suppressKnockoutImmunity" };
            h = M(GA, "PlayerInfo", "UserCode_RpcInformOfBlownAirhorn__PlayerInventory", new string[] { "airhornBlower" }, "Void",
              "PlayerInfo.cs:4373");
            h.Prefix = "Headphones.Pre_RpcInformOfBlownAirhorn";
            h.PrefixParams = new string[] { "__instance" };
            M(GA, "PlayerMovement", "PlayKnockoutBlockedEffectForAllClients", new string[] { "forcedColor" }, "Void",
              "PlayerMovement.cs:1662 (private, call)");
            P(GA, "PlayerMovement", "IsKnockedOutOrRecovering", "Boolean", "PlayerMovement.cs:403");
            M(GA, "PlayerMovement", "TryKnockOut",
              new string[] { "responsiblePlayer", "knockoutType", "isLegSweep", "localOrigin", "distance", "incomingVelocityChange", "electromagnetShieldHitBlockType", "itemUseId", "fromSpecialState", "canFallbackToUnground", "isNewKnockout", "blockedByTeamProtection" }, "Boolean",
              "PlayerMovement.cs:1527 (call)");
            // Skateboard: the physics the rider changes, and the means it changes them with.
            P(GA, "PlayerMovement", "Velocity", "Vector3", "PlayerMovement.cs:445 (setter is private)");
            M(GA, "PlayerMovement", "CanMove", None, "Boolean", "PlayerMovement.cs:4733 (private, call; gates ApplyMovement :2716)");
            // The Velocity setter is private, so it is listed as a method under set_Velocity, the
            // name C# gives a property's setter. The Velocity property entry covers reading it.
            M(GA, "PlayerMovement", "set_Velocity", new string[] { "value" }, "Void", "PlayerMovement.cs:451 (private setter, call)");
            P(GA, "PlayerInfo", "Movement", "PlayerMovement", "PlayerInfo.cs:235");
            P(GA, "PlayerInfo", "Inventory", "PlayerInventory", "PlayerInfo.cs:243");
            P(GA, "PlayerInfo", "HeadBone", "Transform", "PlayerInfo.cs:198");
            P(GA, "GameManager", "LocalPlayerInfo", "PlayerInfo", "GameManager.cs:505");
            P(GA, "GameManager", "LocalPlayerInventory", "PlayerInventory", "GameManager.cs:553");
            P(GA, "GameManager", "AudioSettings", "AudioSettings", "GameManager.cs:419");
            P(GA, "AudioSettings", "SmokeBombExplosionEvent", "EventReference", "AudioSettings.cs:247 (curry, once; PlayerAudio.cs:1260)");
            P(GA, "AudioSettings", "ElectromagnetShieldExplosionEvent", "EventReference", "AudioSettings.cs:163");
            M(FMOD, "FMODUnity.RuntimeManager", "PlayOneShot", new string[] { "eventReference", "position" }, "Void", "PlayerInfo.cs:2777 (usage)");
            // The item HUD: the hotkey data and the slot icon.
            h = M(GA, "Hotkeys", "SetInventoryHotkeyData", new string[] { "hotkey", "inventory", "inventorySlotIndex" }, "Void", "Hotkeys.cs:923");
            h.Postfix = "Hud.Post_SetInventoryHotkeyData";
            h.PostfixParams = new string[] { "hotkey", "inventory", "inventorySlotIndex" };
            F(GA, "HotkeyUi", "icon", "Image", "HotkeyUi.cs:15 (private, read by reflection)");
            M(GA, "VfxPersistentData", "TryGetPooledVfx", new string[] { "vfxType", "particleSystem" }, "Boolean",
              "VfxPersistentData.cs:104 (static; curry smoke copies SmokeBombActivation, PlayerInventory.cs:2608)");
            F(GA, "VfxType", "SmokeBombActivation", "VfxType", "VfxType.cs:239");
            M(GA, "PoolableParticleSystem", "ReturnToPool", None, "Void", "PoolableParticleSystem.cs:129");
            P(GA, "CameraModuleController", "CurrentModuleType", "CameraModuleType",
              "CameraModuleController.cs:99 (static; hides the own headset in first person)");
            // The HUD's readouts: the slot name labels and the inventory's selection.
            h = M(GA, "Hotkeys", "SelectInternal", new string[] { "index", "uiOnly", "forced", "animate" }, "Boolean",
              "Hotkeys.cs:540 (sets the selected slot's name label :645)");
            h.Postfix = "Hud.Post_SelectInternal";
            h.PostfixParams = new string[] { "__instance" };
            F(GA, "HotkeyUi", "nameLocalizeStringEvent", "LocalizeStringEvent", "HotkeyUi.cs:33 (private, read by reflection)");
            F(GA, "Hotkeys", "hotkeyUis", "HotkeyUi[]", "Hotkeys.cs:16 (private)");
            F(GA, "Hotkeys", "selectedIndex", "Int32", "Hotkeys.cs:67 (private)");
            F(GA, "Hotkeys", "currentMode", "HotkeyMode", "Hotkeys.cs:71 (private)");
            P(GA, "GameManager", "LocalPlayerAsSpectator", "PlayerSpectator", "GameManager.cs:588");
            P(GA, "PlayerSpectator", "TargetPlayer", "PlayerInfo", "PlayerSpectator.cs:29");
            // The odds screen: the item probabilities and their tooltip.
            h = M(GA, "PauseMenu", "UpdateItemProbabilites", None, "Void", "PauseMenu.cs:232");
            h.Postfix = "Odds.Post_UpdateItemProbabilites";
            h.PostfixParams = new string[] { "__instance" };
            F(GA, "PauseMenu", "itemProbabilityTemplate", "GameObject", "PauseMenu.cs:100");
            F(GA, "PauseMenu", "itemProbabilityTooltip", "UiTooltip", "PauseMenu.cs:102");
            M(GA, "UiTooltip", "RegisterTooltip", new string[] { "rectTransform", "message", "secondaryMessage" }, "Void", "UiTooltip.cs:67");
            // The lobby: the current EOS lobby, its members and their attributes.
            F(EOS, "BEosLobbyManager", "CurrentLobby", "BEosLobby", "EOS/BEosLobbyManager.cs:53");
            M(EOS, "BEosLobby", "IsValid", None, "Boolean", "EOS/BEosLobby.cs:97");
            P(EOS, "BEosLobby", "Id", "String", "EOS/BEosLobby.cs:36");
            P(EOS, "BEosLobby", "Members", "Dictionary`2", "EOS/BEosLobby.cs:50");
            // Per the note, the game never calls this itself.
            M(EOS, "BEosLobby", "SetOwnMemberAttribute", new string[] { "attribute" }, "Void", "EOS/BEosLobby.cs:220 (never called by the game: risk R1)");
            P(EOS, "BEosLobbyMember", "Attributes", "Dictionary`2", "EOS/BEosLobbyMember.cs:10");
            P(EOS, "BEosAttribute", "StringValue", "String", "EOS/BEosAttribute.cs:16");
            // ".ctor" is the reflection name of an instance constructor, and its return is listed
            // as Void. The note marks this entry as the string overload.
            M(EOS, "BEosAttribute", ".ctor", new string[] { "key", "value", "visibility" }, "Void", "EOS/BEosAttribute.cs:38 (string overload)");
            // This is listed as a type only, because it is the key type of BEosLobby.Members.
            T(EPIC, "Epic.OnlineServices.ProductUserId", "EOS SDK (BEosLobby.Members key)");
            P(GA, "BNetworkManager", "singleton", "BNetworkManager", "BNetworkManager.cs:159");
            P(GA, "BNetworkManager", "LobbyMode", "LobbyMode", "BNetworkManager.cs:177");
            T(GA, "LobbyMode", "LobbyMode.cs:1");
            // The note says this returns false on a non-EOS transport, so no product user id comes
            // back there.
            M(GA, "BNetworkManager", "ServerTryGetEosPlayerProductUserId", new string[] { "connection", "id" }, "Boolean",
              "BNetworkManager.cs:777 (false on a non-EOS transport)");
            // Mirror.
            F(MIR, "Mirror.NetworkServer", "connections", "Dictionary`2", "Mirror/NetworkServer.cs:25");
            P(MIR, "Mirror.NetworkServer", "localConnection", "LocalConnectionToClient", "Mirror/NetworkServer.cs:103");
            P(MIR, "Mirror.NetworkServer", "active", "Boolean", "Mirror/NetworkServer.cs:118");
            M(MIR, "Mirror.NetworkServer", "RegisterHandler", new string[] { "handler", "requireAuthentication" }, "Void",
              "Mirror/NetworkServer.cs:744");
            P(MIR, "Mirror.NetworkClient", "active", "Boolean", "Mirror/NetworkClient.cs:101");
            P(MIR, "Mirror.NetworkClient", "connection", "NetworkConnectionToServer", "Mirror/NetworkClient.cs:97");
            F(MIR, "Mirror.NetworkClient", "spawned", "Dictionary`2", "Mirror/NetworkClient.cs:19");
            M(MIR, "Mirror.NetworkClient", "RegisterHandler", new string[] { "handler", "requireAuthentication" }, "Void",
              "Mirror/NetworkClient.cs:400");
            M(MIR, "Mirror.NetworkClient", "Send", new string[] { "message", "channelId" }, "Void", "Mirror/NetworkClient.cs:335");
            M(MIR, "Mirror.NetworkConnection", "Send", new string[] { "message", "channelId" }, "Void",
              "Mirror/NetworkConnection.cs:43");
            F(MIR, "Mirror.NetworkConnection", "isAuthenticated", "Boolean", "Mirror/NetworkConnection.cs:12");
            P(MIR, "Mirror.NetworkTime", "time", "Double", "Mirror/NetworkTime.cs:33");
            P(MIR, "Mirror.NetworkBehaviour", "netId", "UInt32", "Mirror/NetworkBehaviour.cs:88");
            P(MIR, "Mirror.NetworkConnection", "identity", "NetworkIdentity", "Mirror/NetworkConnection.cs:24");
            P(MIR, "Mirror.NetworkBehaviour", "isLocalPlayer", "Boolean", "Mirror/NetworkBehaviour.cs:56");
            // The open generic Writer`1 is named with its arity. Here the static write delegate
            // field is read, not an instance member.
            F(MIR, "Mirror.Writer`1", "write", "Action`2", "Mirror/Writer.cs:7");
            F(MIR, "Mirror.Reader`1", "read", "Func`2", "Mirror/Reader.cs:7");
            M(MIR, "Mirror.NetworkWriterExtensions", "WriteBytesAndSize", new string[] { "writer", "buffer" }, "Void",
              "Mirror/NetworkWriterExtensions.cs:186");
            M(MIR, "Mirror.NetworkReaderExtensions", "ReadBytesAndSize", new string[] { "reader" }, "Byte[]",
              "Mirror/NetworkReaderExtensions.cs:201");
            // Gum: the mine's spawn command and its initialization.
            h = M(GA, "PlayerInventory", "UserCode_CmdSpawnLandmine__Vector3__Quaternion__Vector3__Vector3__LandmineArmType__ItemUseId__UInt64__NetworkConnectionToClient",
              new string[] { "position", "rotation", "velocity", "angularVelocity", "armType", "itemUseId", "itemUseHash", "sender" }, "Void",
              "PlayerInventory.cs:5122 (validates the hash :5124, then CourseManager.ServerSpawnLandmine :5126)");
            h.Prefix = "Gum.Pre_CmdSpawnLandmine";
            h.PrefixParams = new string[] { "__instance", "itemUseHash" };
            // The finalizer runs after the command whether it returned or threw. It takes no
            // arguments, so it gets nothing from the prefix through __state.
            h.Finalizer = "Gum.Fin_CmdSpawnLandmine";
            h.FinalizerParams = None;
            h = M(GA, "Landmine", "ServerInitialize", new string[] { "armType", "owner", "itemUseId" }, "Void",
              "Landmine.cs:257 (called by CourseManager.ServerSpawnLandmineInternal :3774, before NetworkServer.Spawn :3775)");
            h.Postfix = "Gum.Post_ServerInitialize";
            h.PostfixParams = new string[] { "__instance" };
            M(GA, "Landmine", "ServerCancelArming", None, "Void",
              "Landmine.cs:377 (private, call by reflection: a gum is armed at once)");
            P(GA, "Landmine", "NetworkarmingState", "LandmineArmState",
              "Landmine.cs:109 (SyncVar setter; hook OnArmingStateChanged registers it with LandmineManager)");
            T(GA, "LandmineArmState", "LandmineArmState.cs:1");
            P(GA, "Landmine", "Owner", "PlayerInventory", "Landmine.cs:78");
            P(GA, "Entity", "AsItem", "PhysicalItem", "Entity.cs:43");
            // The parameter name is lower case in the game's signature and is listed that way.
            M(GA, "PhysicalItem", "SetIsPickupSuppressed", new string[] { "issuppressed" }, "Void",
              "PhysicalItem.cs:169 (call; checked by the pickup command :325 and IsInteractionEnabled :41)");
            h = M(GA, "PlayerInventory", "PlaceGolfCartRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2264 (GetItemUseRoutine case GolfCart :912; spawns the cart with the use hash)");
            h.Prefix = "Skate.Pre_PlaceGolfCartRoutine";
            h.PrefixParams = new string[] { "__instance", "__result" };
            M(GA, "PlayerInventory", "SetCurrentItemUse", new string[] { "itemUse" }, "Void", "PlayerInventory.cs:1674");
            M(GA, "PlayerInventory", "GetEquippedItemUseHash", None, "UInt64", "PlayerInventory.cs:4316");
            M(GA, "PlayerInventory", "DecrementUseFromSlotAt", new string[] { "index" }, "Void", "PlayerInventory.cs:3628");
            M(GA, "PlayerInventory", "CmdValidateAndConsumeItemUse", new string[] { "itemUseHash" }, "Void",
              "PlayerInventory.cs:1338 (host: ServerValidateAndConsumeItemUse)");
            M(GA, "PlayerInventory", "RemoveIfOutOfUses", new string[] { "index", "dueToFinishedItemUse" }, "Void",
              "PlayerInventory.cs:3647");
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842 (every item key press of the local player, also with an empty hand)");
            h.Prefix = "Skate.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            // The rider: ground drag is set per physics step here.
            h = M(GA, "PlayerMovement", "UpdatePhysicsParameters", None, "Void",
              "PlayerMovement.cs:3356 (sets horizontalDrag each physics step :1197)");
            h.Postfix = "Skate.Post_UpdatePhysicsParameters";
            // With three leading underscores, HarmonyX injects the private field of that name,
            // here horizontalDrag. The field also gets its own entry, so its name is checked as
            // well. The same pairing holds for ___targetYaw, ___worldMoveVector3d,
            // ___blinkTimestamp and ___playerInfo.
            h.PostfixParams = new string[] { "__instance", "___horizontalDrag" };
            F(GA, "PlayerMovement", "horizontalDrag", "Single", "PlayerMovement.cs (UpdatePhysicsParameters :3358)");
            // The rider: the heading is eased towards the stick here.
            h = M(GA, "PlayerMovement", "UpdateTargetYaw", None, "Void",
              "PlayerMovement.cs:2594 (each physics step via UpdateRotationParameters :1196; sets targetYaw from the stick)");
            h.Postfix = "Skate.Post_UpdateTargetYaw";
            h.PostfixParams = new string[] { "__instance", "___targetYaw" };
            F(GA, "PlayerMovement", "targetYaw", "Single", "PlayerMovement.cs:123 (ApplyRotation turns Yaw towards it :2667)");
            // The rider: the deck's pose and squash.
            P(GA, "PlayerInfo", "BonesParent", "Transform",
              "PlayerInfo.cs:183 (scaled by the game, PlayerMovement.cs:5006, only when the scale changes; the rider's pose turns it, Juice squashes it)");
            P(GA, "PlayerAnimatorIo", "NetworkrawMovementInputMagnitude", "Single",
              "PlayerAnimatorIo.cs:231 (SyncVar: a kick shows on every peer)");
            P(GA, "PlayerMovement", "IsGrounded", "Boolean", "PlayerMovement.cs:397");
            // The rider's drive: the input acceleration is added here.
            h = M(GA, "PlayerMovement", "ApplyMovement", None, "Void",
              "PlayerMovement.cs:2713 (input acceleration each physics step :1213)");
            h.Prefix = "Skate.Pre_ApplyMovement";
            h.PrefixParams = new string[] { "__instance", "___worldMoveVector3d" };
            F(GA, "PlayerMovement", "worldMoveVector3d", "Vector3",
              "PlayerMovement.cs:81 (zeroed in ProcessMovementInput when movement is suppressed :2505)");
            P(GA, "PlayerMovement", "GroundData", "PlayerGroundData", "PlayerMovement.cs:341");
            P(GA, "PlayerMovement", "IsGrounded", "Boolean", "PlayerMovement.cs:397");
            P(GA, "PlayerMovement", "IsRespawning", "Boolean", "PlayerMovement.cs:377");
            P(GA, "PlayerMovementSettings", "DefaultMoveSpeed", "Single", "PlayerMovementSettings.cs:8");
            // The rider: the local animation state is scaled before the magnitude leaves for the network.
            h = M(GA, "PlayerAnimatorIo", "SetLocalPlayerMovementInput", new string[] { "rawMagnitude", "localSmoothed", "rawLocalInput" }, "Void",
              "PlayerAnimatorIo.cs:504 (local animator floats, networked magnitude and yaw)");
            h.Prefix = "Skate.Pre_SetLocalPlayerMovementInput";
            h.PrefixParams = new string[] { "__instance", "rawMagnitude", "localSmoothed", "rawLocalInput" };
            // The rider's jump.
            P(GA, "PlayerInput", "Controls", "GameControls", "PlayerInput.cs:32 (static; the jump action PlayerInput buffers :118)");
            P(GA, "GameControls", "Gameplay", "GameplayActions", "GameControls.cs:1568");
            // A plus sign joins a nested type to its outer type, as in Type.FullName:
            // GameplayActions is declared inside GameControls.
            P(GA, "GameControls+GameplayActions", "Jump", "InputAction", "GameControls.cs:16");
            M(GA, "PlayerMovement", "TryDiveInternal", new string[] { "type", "forcedVector" }, "Boolean",
              "PlayerMovement.cs:1377 (private, call: CanDive, dive state, animation; ApplyRegularDive faces and moves along forcedVector :1437)");
            F(GA, "DiveType", "Regular", "DiveType", "DiveType.cs:3");
            P(GA, "PlayerMovement", "Velocity", "Vector3", "PlayerMovement.cs:445");
            // The World: the golf cart run-down.
            M(GA, "Hittable", "ApplyVehicleHitKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2396 (the golf cart collision :1015)");
            M(GA, "PlayerMovement", "PlayCollisionKnockoutEffectsForAllClients", new string[] { "localPosition" }, "Void",
              "PlayerMovement.cs:4809 (the golf cart collision :1018)");
            M(GA, "PlayerInfo", "PlayElectromagnetShieldHitForAllClients", new string[] { "worldDirection", "isExplosion" }, "Void",
              "PlayerInfo.cs:2721 (the golf cart collision :1022)");
            P(GA, "PlayerInfo", "IsElectromagnetShieldActive", "Boolean", "PlayerInfo.cs:289");
            P(GA, "PlayerInfo", "ElectromagnetShieldCollider", "SphereCollider", "PlayerInfo.cs:231");
            P(GA, "GameManager", "GolfCartSettings", "GolfCartSettings", "GameManager.cs:310");
            // Six Single properties of GolfCartSettings share one source note. The loop adds a
            // separate property entry for each name.
            foreach (string s in new string[]
            {"RunOverPlayerKnockoutMinRelativeSpeed","RunOverPlayerKnockoutMaxRelativeSpeed","RunOverPlayerKnockoutMinHorizontalKnockback","RunOverPlayerKnockoutMaxHorizontalKnockback","RunOverPlayerKnockoutMinVerticalKnockback","RunOverPlayerKnockoutMaxVerticalKnockback"})
                P(GA, "GolfCartSettings", s, "Single", "GolfCartSettings.cs:20-38 (the golf cart collision :977)");
            F(GA, "KnockoutType", "GolfCart", "KnockoutType", "KnockoutType.cs:9");
            M(GA, "VfxManager", "PlayPooledVfxLocalOnly", new string[] { "vfxType", "position", "rotation", "localScale", "parentNetId", "localSpace", "delay", "additionalVfxCallback" }, "PoolableParticleSystem",
              "VfxManager.cs:71 (static)");
            // Twelve VfxType fields. Their note has no line number, so only the file can be
            // checked.
            foreach (string v in new string[] { "ItemBoxAcquire", "ElectromagnetShieldBreak", "JumpPadActivation", "JumboBurgerGrow", "FreezeBombImpact", "IceFrozenEntityBreak", "GolfCartJumpEnd", "DirectionalPoofMesh", "SpringBootsLaunch", "SpringBootsLanding", "BasicBallHit", "FreezeBombFlourish" })
                F(GA, "VfxType", v, "VfxType", "VfxType.cs");
            // Clearsight: the owner's swing meter.
            h = M(GA, "PlayerGolfer", "UpdateSwingNormalizedPower", new string[] { "forSwingRelease", "isForcedFumble" }, "Void",
              "PlayerGolfer.cs:2358 (local meter each frame while charging :608)");
            h.Prefix = "Insight.Pre_ChargeOwner";
            h.PrefixParams = new string[] { "__instance" };
            // Both swing power methods share the same pair: Insight.Pre_ChargeOwner before, and
            // Insight.Fin_ChargeOwner after, even if the method throws.
            h.Finalizer = "Insight.Fin_ChargeOwner";
            h.FinalizerParams = None;
            h = M(GA, "PlayerGolfer", "CalculateSwingReleaseNormalizedPower", new string[] { "swingType", "isForcedFumble" }, "Single",
              "PlayerGolfer.cs:2347 (Hittable.HitWithGolfSwing :831 and the server copy :2840)");
            // This is the same prefix and finalizer as on UpdateSwingNormalizedPower. The prefix
            // gets only __instance here as well.
            h.Prefix = "Insight.Pre_ChargeOwner";
            h.PrefixParams = new string[] { "__instance" };
            h.Finalizer = "Insight.Fin_ChargeOwner";
            h.FinalizerParams = None;
            // Kept exactly as the game spells it, since members are found by name. The method is
            // static, so its prefix gets the two time arguments and no __instance.
            h = M(GA, "PlayerGolfer", "CaluclateSwingNormalizedCharge", new string[] { "swingPowerTimestamp", "currentTime", "swingType", "forSwingRelease", "isForcedFumble" }, "Single",
              "PlayerGolfer.cs:2317 (static; charge from the time since swingPowerTimestamp)");
            h.Prefix = "Insight.Pre_CaluclateSwingNormalizedCharge";
            // The prefix takes swingPowerTimestamp and currentTime, the two values the charge is
            // computed from.
            h.PrefixParams = new string[] { "swingPowerTimestamp", "currentTime" };
            h = M(GA, "Landmine", "OnCollisionEnter", new string[] { "collision" }, "Void",
              "Landmine.cs:249 (server: explodes only on bodies with a rigidbody; the ground is none)");
            h.Postfix = "Gum.Post_OnCollisionEnter";
            h.PostfixParams = new string[] { "__instance", "collision" };
            P(GA, "Landmine", "IsPlanted", "Boolean", "Landmine.cs:82");
            h = M(GA, "MineVfx", "Arm", new string[] { "skipArmingEffects" }, "Void",
              "MineVfx.cs:103 (arming blink, vfx and LandmineArmEvent unless skipped; called from Landmine.OnArmingStateChanged :768)");
            h.Prefix = "Gum.Pre_Arm";
            h.PrefixParams = new string[] { "__instance", "skipArmingEffects" };
            h = M(GA, "MineVfx", "PlayArmedBlink", new string[] { "soundOnly", "normalizedSoundPitch" }, "Void",
              "MineVfx.cs:136 (LandmineArmedBeepEvent; OnBUpdate repeats it once blinkTimestamp is a period old)");
            h.Prefix = "Gum.Pre_PlayArmedBlink";
            // The prefix receives blinkTimestamp, which OnBUpdate compares against a period before
            // it calls PlayArmedBlink again.
            h.PrefixParams = new string[] { "__instance", "___blinkTimestamp" };
            F(GA, "MineVfx", "blinkTimestamp", "Double", "MineVfx.cs:35");
            h = M(GA, "PlayerInventory", "PlantLandmineRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2384 (private; chosen when aim is not held, :914)");
            h.Prefix = "Gum.Pre_PlantLandmineRoutine";
            h.PrefixParams = new string[] { "__instance", "__result" };
            M(GA, "PlayerInventory", "TossLandmineRoutine", None, "IEnumerator",
              "PlayerInventory.cs:2444 (private, call by delegate: the vanilla toss with the use hash)");
            h = M(GA, "Hittable", "HitWithSwingProjectile", new string[] { "localHitPosition", "worldHitDirection", "normalizedHitSpeed", "hitter", "wasHoming", "swingType", "responsiblePlayer" }, "Void",
              "Hittable.cs:974 (the projectile's hit on what it touched, from ParseCollision :476 on the host, before HitAsSwingProjectile :479)");
            h.Prefix = "Gum.Pre_HitWithSwingProjectile";
            // The prefix receives the hitter. Per the note, this runs on the host before
            // HitAsSwingProjectile.
            h.PrefixParams = new string[] { "__instance", "hitter" };
            P(GA, "Hittable", "SwingProjectileState", "SwingProjectileState", "Hittable.cs:139 (None once a hit item stops being a projectile, :608)");
            F(GA, "SwingProjectileState", "None", "SwingProjectileState", "SwingProjectileState.cs:3");
            P(GA, "PlayerInfo", "NetworkedIsAimingItem", "Boolean", "PlayerInfo.cs:277 (SyncVar: a remote player's aim, for the held gumball)");
            T(GA, "SwingTrajectoryPreview", "SwingTrajectoryPreview.cs:3 (its LineRenderer's material styles the gum's aim lines)");
            h = M(GA, "PlayerAudio", "PlayItemUseLocalOnly", new string[] { "itemType" }, "Void",
              "PlayerAudio.cs:851 (JumboBurgerEatEvent at the bite, every peer: PlayerInventory.PlayJumboBurgerEatEffectsInternal :3058)");
            h.Prefix = "Use.Pre_PlayItemUseLocalOnly";
            // ___playerInfo is PlayerAudio's private playerInfo field, which is also listed with
            // the pistol entries.
            h.PrefixParams = new string[] { "___playerInfo", "itemType" };
            h = M(GA, "Landmine", "OnIsPlantedChanged", new string[] { "wasPlanted", "isPlanted" }, "Void",
              "Landmine.cs:777 (SyncVar hook; resets pickup suppression to isPlanted)");
            h.Postfix = "Gum.Post_OnIsPlantedChanged";
            h.PostfixParams = new string[] { "__instance" };
            h = M(GA, "Landmine", "ServerExplode", None, "Void",
              "Landmine.cs:490 (private; callers :253 collision, :426/:433 proximity, :589/:652/:664 hits and delay; guards in local function CanExplode)");
            h.Prefix = "Gum.Pre_ServerExplode";
            h.PrefixParams = new string[] { "__instance" };
            P(GA, "Landmine", "AsEntity", "Entity", "Landmine.cs:76");
            T(GA, "Entity", "Entity.cs:1");
            P(GA, "Entity", "IsDestroyed", "Boolean", "Entity.cs:49");
            P(GA, "Entity", "IsPlayer", "Boolean", "Entity.cs:63");
            P(GA, "Entity", "PlayerInfo", "PlayerInfo", "Entity.cs:33");
            P(GA, "Entity", "AsHittable", "Hittable", "Entity.cs:25");
            M(GA, "Entity", "DestroyEntity", None, "Void",
              "Entity.cs:363 (call; what Landmine.ServerExplode ends with, Landmine.cs:536)");
            P(GA, "Hittable", "AsEntity", "Entity", "Hittable.cs:137");
            P(GA, "Hittable", "FrozenState", "FrozenState", "Hittable.cs:145");
            T(GA, "FrozenState", "FrozenState.cs:1");
            M(GA, "Hittable", "HitWithJumpPadLocalOnly", new string[] { "jumpVelocity" }, "Void",
              "Hittable.cs:2138 (call; the jump pad path, JumpPad.cs:150)");
            P(GA, "PlayerInfo", "AsHittable", "Hittable", "PlayerInfo.cs:263");
            P(GA, "PlayerInfo", "ActiveGolfCartSeat", "GolfCartSeat", "PlayerInfo.cs:305");
            M(GA, "GolfCartSeat", "IsValid", None, "Boolean", "GolfCartSeat.cs:15 (call)");
            P(GA, "PlayerMovement", "IsRespawning", "Boolean", "PlayerMovement.cs:377");
            P(GA, "PlayerMovement", "IsVisible", "Boolean",
              "PlayerMovement.cs:417 (the ice block is shown only for a visible player: Hittable.ShouldShowIceBlock :2450)");
            P(GA, "AudioSettings", "JumpPadTriggeredEvent", "EventReference", "AudioSettings.cs:458");
            F(MIR, "Mirror.NetworkServer", "spawned", "Dictionary`2", "Mirror/NetworkServer.cs:29");
            // The HUD's swing source: one per hit.
            h = M(GA, "Hittable", "HitWithGolfSwingInternal",
              new string[] { "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable", "calledLocally" }, "Void",
              "Hittable.cs:876 (private; runs on the hitter :832, the host UserCode_CmdHitWithGolfSwing and every observer UserCode_RpcHitWithGolfSwing)");
            h.Prefix = "SwingPatch.Pre_HitWithGolfSwingInternal";
            // The prefix takes all ten of the method's parameters plus __instance. The note says
            // it runs on the hitter, the host and every observer, so it can see one hit several
            // times across peers.
            h.PrefixParams = new string[] { "__instance", "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable", "calledLocally" };
            T(GA, "SwingType", "SwingType.cs:1");
            T(GA, "PlayerGolfer", "PlayerGolfer.cs:1");
            P(GA, "PlayerGolfer", "PlayerInfo", "PlayerInfo", "PlayerGolfer.cs:205");
            // Jumbo Brian Jr.: the shared knockback gate and the targeting gate.
            h = M(GA, "Hittable", "ApplyDefaultKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2387 (every player item and swing hit goes through it, e.g. :934 :1038 :1266 :1454)");
            h.Postfix = "BrianJr.Post_ApplyDefaultKnockbackReduction";
            h.PostfixParams = new string[] { "__instance", "__result" };
            h = M(GA, "LockOnTarget", "IsValidForLocalPlayer", new string[] { "ignoreKnockoutImmunity" }, "Boolean",
              "LockOnTarget.cs:35 (swing picker PlayerGolfer.cs:1880-1957 and rocket launcher PlayerInventory.cs:512)");
            h.Postfix = "BrianJr.Post_IsValidForLocalPlayer";
            h.PostfixParams = new string[] { "__instance", "__result" };
            P(GA, "LockOnTarget", "AsEntity", "Entity", "LockOnTarget.cs:5");
            P(GA, "PlayerMovement", "NetworkcharacterScale", "Single",
              "PlayerMovement.cs:569 (SyncVar, the owner writes it like AnimateJumboBurgerGiantModeScale :2390)");
            M(GA, "PlayerMovement", "AddSpeedBoost", new string[] { "duration" }, "Void",
              "PlayerMovement.cs:4183 (private, call; owner only)");
            P(GA, "Hittable", "NetworkhomingTargetHittable", "Hittable", "Hittable.cs:208");
            M(GA, "Hittable", "ServerClearHomingTarget", new string[] { "dueToTargetInvisibility" }, "Void", "Hittable.cs:2167 (private, call; host only)");
            P(GA, "AudioSettings", "JumboBurgerSecondGrowEvent", "EventReference", "AudioSettings.cs:319");
            h = M(GA, "GolfBall", "UpdatePhysics", None, "Void",
              "GolfBall.cs:1227 (private; callers :1804 OnIsHiddenChanged, :1897 OnOutOfBoundsReturnStateChanged; also our restore call)");
            h.Postfix = "TheWorld.Post_UpdatePhysics";
            h.PostfixParams = new string[] { "__instance" };
            h = M(GA, "GolfBall", "OnFixedBUpdate", None, "Void",
              "GolfBall.cs:448 (IFixedBUpdateCallback, called by BUpdate.cs:281)");
            h.Prefix = "TheWorld.Pre_OnFixedBUpdate";
            h.PrefixParams = new string[] { "__instance" };
            M(GA, "Hittable", "RpcHitWithGolfSwing",
              new string[] { "connection", "localHitPosition", "localOrigin", "worldDirection", "isPutt", "power", "sideSpin", "swingType", "hitter", "homingTargetHittable" }, "Void",
              "Hittable.cs:860 (private TargetRpc, call; the host sends the held swing to every remote peer, as UserCode_CmdHitWithGolfSwing :2834 does)");
            P(GA, "Hittable", "NetworkfrozenState", "FrozenState",
              "Hittable.cs:195 (SyncVar, host writes it; hook OnFrozenStateChanged :2615)");
            // The numbers in the notes are the enum values: None 0, Chilled 1, Frozen 2.
            F(GA, "FrozenState", "None", "FrozenState", "FrozenState.cs:3 (0)");
            F(GA, "FrozenState", "Chilled", "FrozenState", "FrozenState.cs:4 (1, giants)");
            F(GA, "FrozenState", "Frozen", "FrozenState", "FrozenState.cs:5 (2)");
            P(GA, "GolfBall", "AsEntity", "Entity", "GolfBall.cs:102");
            P(GA, "GolfBall", "IsHidden", "Boolean", "GolfBall.cs:116");
            P(GA, "Hittable", "IceBlock", "FreezeBombIceBlock",
              "Hittable.cs:151 (set by UpdateIceBlock :2438 from the frozen state hook :2615)");
            h = M(GA, "FreezeBombIceBlock", "InformWillBeReturnedToPool", None, "Void",
              "FreezeBombIceBlock.cs:100 (FreezeBombManager.ReturnIceBlock, from Hittable.RemoveIceBlock :2344)");
            h.Prefix = "TheWorld.Pre_IceReturned";
            h.PrefixParams = new string[] { "__instance" };
            h = M(GA, "FreezeBombIceBlock", "PlayBreakVfxLocalOnly", None, "Void",
              "FreezeBombIceBlock.cs:108 (Hittable.RemoveIceBlock :2341, before the block goes back to the pool)");
            h.Prefix = "TheWorld.Pre_IceBreakVfx";
            h.PrefixParams = new string[] { "__instance" };
            h = M(GA, "PlayerAnimatorIo", "SetIsFrozen", new string[] { "isFrozen" }, "Void",
              "PlayerAnimatorIo.cs:707 (network trigger + bool; from PlayerMovement.OnLocalPlayerFrozenStateChanged :5338)");
            h.Prefix = "TheWorld.Pre_SetIsFrozen";
            h.PrefixParams = new string[] { "__instance", "isFrozen" };
            F(GA, "PlayerAnimatorIo", "animator", "Animator", "PlayerAnimatorIo.cs:13");
            P(GA, "PlayerInfo", "AnimatorIo", "PlayerAnimatorIo", "PlayerInfo.cs:249");
            // The World: UpdateSpecialStatePhysics imposes the frozen state on a body.
            M(GA, "PlayerMovement", "UpdateSpecialStatePhysics", None, "Void",
              "PlayerMovement.cs:3435 (private, call: constraints and materials for the frozen state; our release)");
            P(GA, "Entity", "Rigidbody", "Rigidbody", "Entity.cs:19");
            P(GA, "Entity", "AsGolfBall", "GolfBall", "Entity.cs:37");
            // The note gives only the states from TeeOff (2) to Overtime (5); the other values of
            // MatchState are not listed.
            T(GA, "MatchState", "MatchState.cs:1 (TeeOff 2, Ongoing 3, CountingDownToEnd 4, Overtime 5)");
            P(GA, "CourseManager", "MatchState", "MatchState", "CourseManager.cs:1110 (Initializing when there is no CourseManager: scene change)");
            P(GA, "CourseManager", "CurrentHoleGlobalIndex", "Int32", "CourseManager.cs:1098");
            // A worked example from the note: CurrentHoleCourseIndex is nextHoleIndex minus 1. So
            // with nextHoleIndex 3 it reads 2, and on the driving range it reads -1.
            P(GA, "CourseManager", "CurrentHoleCourseIndex", "Int32", "CourseManager.cs:1086 (holes already played: ServerPersistentCourseData.nextHoleIndex - 1 :1410, -1 on the driving range)");
            P(GA, "ItemSettings", "LandmineTossingDirectionLocalRotation", "Quaternion", "ItemSettings.cs:937");
            P(GA, "ItemSettings", "LandmineTossingSpeed", "Single", "ItemSettings.cs:198");
            P(GA, "ItemSettings", "LandmineTossingMaxArmSpeedSquared", "Single",
              "ItemSettings.cs:943 (a tossed mine arms only below this speed, Landmine.ServerArmWhenStationary; a flying gum ignores balls)");
            P(GA, "PlayerInventory", "IsAimingItem", "Boolean", "PlayerInventory.cs:152 (toss when aim is held, :914)");
            P(GA, "PlayerInfo", "Rigidbody", "Rigidbody", "PlayerInfo.cs:267 (the gum reticle adds the thrower's velocity, like TossLandmineRoutine)");
            P(GA, "PlayerInfo", "RightHandEquipmentSwitcher", "EquipmentSwitcher", "PlayerInfo.cs:219 (the toss starts at its transform :2457)");
            P(GA, "EquipmentSwitcher", "CurrentEquipment", "Equipment", "EquipmentSwitcher.cs:20 (set and activated at :110; held models and the club hidden while riding)");
            P(GA, "GolfHoleManager", "MainHole", "GolfHole", "GolfHoleManager.cs:11 (static; Insight focuses the mark nearest it)");
            T(GA, "PhysicalItem", "PhysicalItem.cs:11 (dropped items and thrown landmines; Mirror rigidbody sync, kinematic on clients)");
            P(GA, "Entity", "Rigidbody", "Rigidbody", "Entity.cs:19");
            P(GA, "PhysicalItem", "AsEntity", "Entity", "PhysicalItem.cs:31");
            F(GA, "ThrownUsedItem", "ActiveInstances", "HashSet`1", "ThrownUsedItem.cs:8 (static; thrown-away used items, local physics)");
            P(GA, "ThrownUsedItem", "Rigidbody", "Rigidbody", "ThrownUsedItem.cs:33");
            h = M(GA, "FreezeBomb", "OnFixedBUpdate", None, "Void",
              "FreezeBomb.cs:140 (host: hit check and range; predicted body on every peer)");
            h.Prefix = "TheWorld.Pre_FreezeBombFixed";
            h.PrefixParams = new string[] { "__instance" };
            h = M(GA, "Rocket", "OnFixedBUpdate", None, "Void",
              "Rocket.cs:215 (host: hit check and range; homing on every peer; predicted body)");
            h.Prefix = "TheWorld.Pre_RocketFixed";
            h.PrefixParams = new string[] { "__instance" };
            T(GA, "DrivingRangeManager", "DrivingRangeManager.cs:4 (a SingletonBehaviour; The World treats the range as live, like PlayerMovement.CanMove)");
            P(SA, "SingletonBehaviour`1", "HasInstance", "Boolean",
              "SharedAssembly/SingletonBehaviour.cs:8 (static)");
            P(GA, "PlayerInfo", "IsInJumboBurgerGiantForm", "Boolean", "PlayerInfo.cs:297");
            P(GA, "AudioSettings", "ThunderstormUseEvent", "EventReference", "AudioSettings.cs:277");
            P(GA, "AudioSettings", "FreezeBombUnfreezeEvent", "EventReference", "AudioSettings.cs:232");
            // Insight: the owner's swing release and the swing parameters.
            h = M(GA, "PlayerGolfer", "ReleaseSwingChargeInternal", new string[] { "isForcedFumble" }, "Void",
              "PlayerGolfer.cs:1374 (private; callers :1049 forced fumble, :1371 ReleaseSwingCharge; SwingRoutine starts :1383)");
            h.Postfix = "Insight.Post_ReleaseSwingChargeInternal";
            h.PostfixParams = new string[] { "__instance" };
            P(GA, "PlayerInfo", "AsGolfer", "PlayerGolfer", "PlayerInfo.cs:237");
            P(GA, "PlayerGolfer", "OwnBall", "GolfBall", "PlayerGolfer.cs:209");
            P(GA, "PlayerGolfer", "SwingNormalizedPower", "Single", "PlayerGolfer.cs:219 (owner only)");
            P(GA, "PlayerGolfer", "SwingPitch", "Single", "PlayerGolfer.cs:223 (owner only)");
            P(GA, "PlayerGolfer", "IsAimingSwing", "Boolean", "PlayerGolfer.cs:227");
            P(GA, "PlayerGolfer", "IsChargingSwing", "Boolean", "PlayerGolfer.cs:229");
            P(GA, "PlayerGolfer", "IsSwinging", "Boolean", "PlayerGolfer.cs:231 (set by SwingRoutine :1393 before its first yield)");
            M(GA, "PlayerGolfer", "GetSwingType", None, "SwingType", "PlayerGolfer.cs:1792 (private, call; Regular, RocketDriver or JumboBurgerGiant)");
            M(GA, "PlayerGolfer", "CalculateSwingNormalizedPower",
              new string[] { "swingType", "SwingNormalizedCharge" }, "Single", "PlayerGolfer.cs:2337 (private static, call)");
            M(GA, "Hittable", "GetSwingHitSpeed", new string[] { "isPutt", "swingType", "power" }, "Single",
              "Hittable.cs:2362 (private, call; times Rule.SwingPower at :883)");
            F(GA, "Hittable", "settings", "HittableSettings",
              "Hittable.cs:29 (private, read by reflection; ApplyAirDamping reads settings.Wind :720)");
            P(GA, "HittableSettings", "Wind", "WindHittableSettings", "HittableSettings.cs:22");
            P(GA, "WindHittableSettings", "WindFactor", "Single", "WindHittableSettings.cs:11");
            P(GA, "WindHittableSettings", "CrossWindFactor", "Single", "WindHittableSettings.cs:15");
            P(GA, "WindManager", "Wind", "Vector3", "WindManager.cs:69 (static; Hittable.ApplyAirDamping :718)");
            P(GA, "GameManager", "GolfBallSettings", "GolfBallSettings", "GameManager.cs:215");
            P(GA, "GolfBallSettings", "LinearAirDragFactor", "Single",
              "GolfBallSettings.cs:43 (GolfBall.ApplyLinearDamping :882)");
            P(GA, "GolfBallSettings", "RocketDriverSwingLinearAirDragFactor", "Single", "GolfBallSettings.cs:46");
            P(GA, "GolfBallSettings", "JumboBurgerGiantSwingLinearAirDragFactor", "Single", "GolfBallSettings.cs:49");
            P(GA, "GameManager", "LayerSettings", "LayerSettings", "GameManager.cs:179");
            P(GA, "LayerSettings", "PlayerLayer", "Int32", "LayerSettings.cs:29 (headset layer, as PlayerCosmeticsSwitcher.cs:1497)");
            // The headset: the player's cosmetics and head.
            P(GA, "PlayerInfo", "Cosmetics", "PlayerCosmetics", "PlayerInfo.cs:255");
            P(GA, "PlayerCosmetics", "Switcher", "PlayerCosmeticsSwitcher", "PlayerCosmetics.cs:438");
            F(GA, "PlayerCosmeticsSwitcher", "headRoot", "Transform", "PlayerCosmeticsSwitcher.cs:250 (hats parent here, :1042)");
            F(GA, "PlayerCosmeticsSwitcher", "headRenderer", "SkinnedMeshRenderer", "PlayerCosmeticsSwitcher.cs:254");
            M(GA, "PlayerCosmeticsSwitcher", "ApplyActiveRenderFeaturesToChildren", new string[] { "parent" }, "Void",
              "PlayerCosmeticsSwitcher.cs:449 (hidden: forceRenderingOff :479, stealth dither :505; equipment gets it at EquipmentSwitcher.cs:124)");
            P(GA, "LayerSettings", "BallGroundableMask", "LayerMask", "LayerSettings.cs:169");
            P(GA, "LayerSettings", "PlayerGroundableMask", "LayerMask",
              "LayerSettings.cs:88 (the skateboard deck follows this ground, as PlayerMovement's grounding cast :3021)");
            P(GA, "GameManager", "GolfSettings", "GolfSettings", "GameManager.cs:203");
            P(GA, "GolfSettings", "MaxSwingPitch", "Single", "GolfSettings.cs:74 (PlayerGolfer.SetPitchInternal :1991)");
            P(GA, "GameManager", "RemotePlayers", "List`1", "GameManager.cs:589");
            M(GA, "MatchSetupRules", "GetValue", new string[] { "rule" }, "Single",
              "MatchSetupRules.cs:1695 (static, call)");
            // Rule is nested in MatchSetupRules, hence the plus sign.
            T(GA, "MatchSetupRules+Rule", "MatchSetupRules.cs:33");
            F(GA, "MatchSetupRules+Rule", "SwingPower", "Rule", "MatchSetupRules.cs:40");
            // Render pipeline members, from the DLLs only.
            P(CORE, "UnityEngine.Rendering.Volume", "isGlobal", "Boolean", "DLL only");
            F(CORE, "UnityEngine.Rendering.Volume", "priority", "Single", "DLL only");
            F(CORE, "UnityEngine.Rendering.Volume", "weight", "Single", "DLL only");
            F(CORE, "UnityEngine.Rendering.Volume", "sharedProfile", "VolumeProfile", "DLL only");
            // Null parameters and a null return type: Add is the generic Add<T>(bool overrides),
            // so only its name is given.
            M(CORE, "UnityEngine.Rendering.VolumeProfile", "Add", null, null, "DLL only (generic Add<T>(bool overrides))");
            F(URP, "UnityEngine.Rendering.Universal.ColorAdjustments", "saturation", "ClampedFloatParameter", "DLL only");
            // Dueling Pistol: the input hook, the shot's hits and knockback, the kill-feed messages, the shot audio,
            // the hit/miss VFX, the thrown pistol and the reticle.
            h = M(GA, "PlayerInventory", "TryUseItem", new string[] { "isAirhornReaction", "shouldEatInput" }, "Boolean",
              "PlayerInventory.cs:842 (StartCoroutine(GetItemUseRoutine()) :866 runs ShootDuelingPistolRoutine's Shoot() :1946 synchronously)");
            h.Prefix = "Pistol.Pre_TryUseItem";
            h.PrefixParams = new string[] { "__instance" };
            // The note says the dueling pistol's Shoot() runs synchronously inside TryUseItem. So
            // this prefix runs before the shot and this finalizer after it. A HarmonyX finalizer
            // runs even when the method throws, and this one takes no arguments.
            h.Finalizer = "Pistol.Fin_TryUseItem";
            h.FinalizerParams = None;
            P(GA, "ItemSettings", "LandmineDetectionRange", "Single", "ItemSettings.cs:225 (gum victim radius floor)");
            P(GA, "ItemSettings", "DuelingPistolMaxInaccuracyAngle", "Single",
              "ItemSettings.cs:54 (private set; RandomlyRotatedDeg in Shoot() PlayerInventory.cs:1954)");
            h = M(GA, "Hittable", "HitWithItem",
              new string[] { "itemType", "itemUseId", "hitLocalPosition", "direction", "localOrigin", "distance", "itemUser", "isReflected", "isInSpecialState", "canHitWithNoUser", "hitTimestamp", "itemUseHash" }, "Void",
              "Hittable.cs:1291 (passes distance to HitWithItemInternal and CmdHitWithItem unchanged)");
            h.Prefix = "Pistol.Pre_HitWithItem";
            h.PrefixParams = new string[] { "itemType", "distance", "isReflected" };
            h = M(GA, "Hittable", "HitWithItemInternal",
              new string[] { "itemType", "itemUseId", "hitLocalPosition", "direction", "localOrigin", "distance", "itemUser", "isReflected", "isInSpecialState", "canHitWithNoUser", "hitTimestamp", "calledLocally" }, "Void",
              "Hittable.cs:1347 (DuelingPistol knockback from distance :1382; server copy :3028, client copy :3046)");
            h.Prefix = "Pistol.Pre_HitWithItemInternal";
            h.PrefixParams = new string[] { "__instance", "itemType", "distance", "itemUser", "__state" };
            h.Finalizer = "Pistol.Fin_HitWithItemInternal";
            // The finalizer receives the prefix's __state, so whatever Pre_HitWithItemInternal
            // stores there is still available after HitWithItemInternal, whether it returned or
            // threw.
            h.FinalizerParams = new string[] { "__state" };
            h = M(GA, "Hittable", "ApplyDefaultKnockbackReduction", new string[] { "knockbackLinearVelocityChange" }, "Vector3",
              "Hittable.cs:2387 (called once in HitWithItemInternal :934 area)");
            h.Postfix = "Pistol.Post_ApplyDefaultKnockbackReduction";
            // This second entry for ApplyDefaultKnockbackReduction gives its postfix only
            // __result. The BrianJr postfix also gets __instance.
            h.PostfixParams = new string[] { "__result" };
            h = M(GA, "InfoFeed", "ShowKnockoutMessage", new string[] { "responsiblePlayer", "knockedOutPlayer", "knockoutType" }, "Void",
              "InfoFeed.cs:336 (server, from CourseManager.InformPlayerKnockedOutInternal :2876)");
            h.Prefix = "Pistol.Pre_ShowKnockoutMessage";
            h.PrefixParams = new string[] { "responsiblePlayer", "knockedOutPlayer" };
            h = M(GA, "InfoFeed", "ShowDominationMessage", new string[] { "dominatingPlayer", "dominatedPlayer" }, "Void",
              "InfoFeed.cs:368 (CourseManager.cs:2924)");
            h.Prefix = "Pistol.Pre_ShowDominationMessage";
            h.PrefixParams = new string[] { "dominatingPlayer", "dominatedPlayer" };
            h = M(GA, "InfoFeed", "ShowRevengeMessage", new string[] { "previouslyDominatedPlayer", "previouslyDominatingPlayer" }, "Void",
              "InfoFeed.cs:376 (CourseManager.cs:2930, responsible player first)");
            h.Prefix = "Pistol.Pre_ShowRevengeMessage";
            h.PrefixParams = new string[] { "previouslyDominatedPlayer", "previouslyDominatingPlayer" };
            h = M(GA, "InfoFeed", "ShowEliminationMessage",
              new string[] { "responsiblePlayer", "eliminatedPlayer", "eliminationReason" }, "Void",
              "InfoFeed.cs:352 (CourseManager.cs:3098)");
            h.Prefix = "Pistol.Pre_ShowEliminationMessage";
            h.PrefixParams = new string[] { "responsiblePlayer", "eliminatedPlayer" };
            h = M(GA, "PlayerAudio", "PlayPistolShotInternal", None, "Void",
              "PlayerAudio.cs:517 (every peer: local call :492, server :2045, target rpc)");
            h.Prefix = "Pistol.Pre_PlayPistolShotInternal";
            // The same private field is injected here. It is listed right below.
            h.PrefixParams = new string[] { "___playerInfo" };
            F(GA, "PlayerAudio", "playerInfo", "PlayerInfo", "PlayerAudio.cs:11");
            h = M(GA, "VfxManager", "PlayDuelingPistolHitInternal", new string[] { "shootingPlayer", "hitData" }, "Void",
              "VfxManager.cs:300 (muzzle + tracer + impact, every peer)");
            h.Prefix = "Pistol.Pre_PlayDuelingPistolHitInternal";
            h.PrefixParams = new string[] { "shootingPlayer", "hitData" };
            h = M(GA, "VfxManager", "PlayDuelingPistolMissInternal", new string[] { "shootingPlayer", "direction" }, "Void",
              "VfxManager.cs (muzzle + tracer)");
            h.Prefix = "Pistol.Pre_PlayDuelingPistolMissInternal";
            h.PrefixParams = new string[] { "shootingPlayer" };
            F(GA, "VfxType", "DuelingPistolImpact", "VfxType", "VfxType.cs");
            h = M(GA, "PlayerInventory", "ThrowUsedItemInternal",
              new string[] { "thrownItemType", "forcePlayerPosition", "forcedPlayerPosition", "altThrow" }, "Void",
              "PlayerInventory.cs:3111 (LeftHandEquipmentSwitcher pose for the pistol, then ThrownUsedItem.Initialize :3202)");
            h.Prefix = "Pistol.Pre_ThrowUsedItemInternal";
            // The finalizer takes no arguments and runs even if ThrowUsedItemInternal throws.
            h.PrefixParams = new string[] { "__instance", "thrownItemType" };
            h.Finalizer = "Pistol.Fin_ThrowUsedItemInternal";
            h.FinalizerParams = None;
            h = M(GA, "ThrownUsedItem", "Initialize", new string[] { "position", "rotation", "velocity", "angularVelocity", "owningTeam" }, "Void",
              "ThrownUsedItem.cs:99 (pooled: ThrownUsedItemManager.GetUnusedThrownItem)");
            h.Postfix = "Pistol.Post_Initialize";
            h.PostfixParams = new string[] { "__instance" };
            P(GA, "ThrownUsedItem", "Type", "ThrownUsedItemType", "ThrownUsedItem.cs:31");
            M(GA, "PlayerInventory", "GetDuelingPistolBarrelEndPosition", None, "Vector3", "PlayerInventory.cs:1527");
            P(GA, "PlayerInfo", "LeftHandEquipmentSwitcher", "EquipmentSwitcher", "PlayerInfo.cs:222 (pistol hand, PlayerInventory.cs:3990)");
            h = M(GA, "ReticleManager", "SetReticle", new string[] { "reticle" }, "Void",
              "ReticleManager.cs:73 (static; PlayerInventory.LocalPlayerUpdateAimingReticle :4048 sets DuelingPistol)");
            h.Prefix = "Pistol.Pre_SetReticle";
            h.PrefixParams = new string[] { "reticle" };
            F(GA, "ReticleType", "ElephantGun", "ReticleType", "ReticleType.cs");
            F(GA, "ReticleType", "DuelingPistol", "ReticleType", "ReticleType.cs");
            // These are type-only entries from the pipeline assemblies. The note names the member
            // used on each, but the member has no entry of its own.
            T(URP, "UnityEngine.Rendering.Universal.UniversalRenderer", "DLL only (CreateRenderGraphTexture)");
            T(URP, "UnityEngine.Rendering.Universal.UniversalResourceData", "DLL only");
            T(CORE, "UnityEngine.Rendering.RenderGraphModule.RenderGraph", "DLL only (AddRasterRenderPass)");
            T(CORE, "UnityEngine.Rendering.Blitter", "DLL only");
            P(GA, "GameManager", "Camera", "Camera",
              "GameManager.cs:480 (Juice.cs: the local camera's offset, applied in beginCameraRendering and removed in endCameraRendering)");
            M(GA, "PlayerMovement", "GetEffectiveCharacterScale", None, "Single", "PlayerMovement.cs:5021 (public)");
        }
    }
}
