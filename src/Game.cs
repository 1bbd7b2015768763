/*
 * Wraps non-public game methods and fields in cached delegates and reflection handles so other
 * code can call them as plain static methods. Init has to run before any wrapper is used, because
 * every delegate field starts null and each wrapper calls its field directly. If a bound method is
 * missing, AccessTools yields null and CreateDelegate throws inside Init. The item-use wrappers
 * set the use mode, spend uses, then reset the mode and drop an emptied slot. The sound helpers
 * try a custom clip through Sfx first and fall back to a built-in FMOD event, logging failures
 * instead of throwing.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using static SBGItems.Ids;

namespace SBGItems
{
    internal static class Game
    {
        private static Action<PlayerInventory, InventorySlot> addUses, removeUses;
        private static Func<PlayerInventory, int, InventorySlot> effectiveSlot;
        private static Action<PlayerMovement, KnockOutVfxColor> blockedFx;
        private static Action<PlayerMovement, Vector3> setVelocity;
        private static Func<PlayerMovement, bool> canMove;
        private static Action<PlayerMovement, float> addSpeedBoost;
        private static Action<Hittable, bool> clearHoming;
        private static Action<GolfBall> updateBallPhysics;
        private static Action<PlayerAnimatorIo> defaultAnimator;

        /// <summary>
        /// Parameter order and types must match the private swing methods exactly, with the
        /// Hittable instance first, or CreateDelegate throws in Init.
        /// </summary>
        private delegate void HitInternal(Hittable h, Vector3 localHitPosition, Vector3 localOrigin,
            Vector3 worldDirection, bool isPutt, float power, float sideSpin,
            SwingType swingType, PlayerGolfer hitter, Hittable homing, bool calledLocally);
        private delegate void RpcHit(Hittable h, NetworkConnectionToClient connection, Vector3 localHitPosition,
            Vector3 localOrigin, Vector3 worldDirection, bool isPutt, float power, float sideSpin,
            SwingType swingType, PlayerGolfer hitter, Hittable homing);
        private static HitInternal hitInternal;
        private static RpcHit rpcHit;

        /// <summary>
        /// These FieldInfo handles are read with GetValue on every call, so each value is boxed and
        /// cast at the wrapper below rather than typed like the FieldRef handles.
        /// </summary>
        private static FieldInfo hotkeyIcon, hotkeyName, hotkeyUis, hotkeySelected, hotkeyMode;
        private static Func<Hittable, bool, SwingType, float, float> swingSpeed;
        private static Func<PlayerGolfer, SwingType> swingTypeOf;
        private static Func<SwingType, float, float> normalizedPower;
        private static AccessTools.FieldRef<Hittable, HittableSettings> hittableSettings;
        private static AccessTools.FieldRef<PlayerAnimatorIo, Animator> animatorOf;
        private static Action<PlayerMovement> specialStatePhysics;

        /// <summary>
        /// Fills every cached handle; call once before any wrapper, since none of them checks for
        /// an unbound field.
        /// </summary>
        public static void Init()
        {
            tryDive = Bind<Func<PlayerMovement, DiveType, Vector3, bool>>(typeof(PlayerMovement), "TryDiveInternal");
            setItemUse = Bind<Action<PlayerInventory, ItemUseType>>(typeof(PlayerInventory), "SetCurrentItemUse");
            useHash = Bind<Func<PlayerInventory, ulong>>(typeof(PlayerInventory), "GetEquippedItemUseHash");
            decrementUse = Bind<Action<PlayerInventory, int>>(typeof(PlayerInventory), "DecrementUseFromSlotAt");
            consumeUse = Bind<Action<PlayerInventory, ulong>>(typeof(PlayerInventory), "CmdValidateAndConsumeItemUse");
            removeIfOut = Bind<Action<PlayerInventory, int, bool>>(typeof(PlayerInventory), "RemoveIfOutOfUses");

            addUses = Bind<Action<PlayerInventory, InventorySlot>>(typeof(PlayerInventory), "ServerAddValidItemUsesForSlot");
            removeUses = Bind<Action<PlayerInventory, InventorySlot>>(typeof(PlayerInventory), "ServerRemoveValidItemUsesForSlot");
            effectiveSlot = Bind<Func<PlayerInventory, int, InventorySlot>>(typeof(PlayerInventory), "GetEffectiveSlot");
            blockedFx = Bind<Action<PlayerMovement, KnockOutVfxColor>>(typeof(PlayerMovement), "PlayKnockoutBlockedEffectForAllClients");
            addSpeedBoost = Bind<Action<PlayerMovement, float>>(typeof(PlayerMovement), "AddSpeedBoost");
            clearHoming = Bind<Action<Hittable, bool>>(typeof(Hittable), "ServerClearHomingTarget");
            // Velocity is a property, so its set accessor is fetched as a MethodInfo and bound the
            // same way as an ordinary instance method.
            setVelocity = (Action<PlayerMovement, Vector3>)Delegate.CreateDelegate(typeof(Action<PlayerMovement, Vector3>),
                AccessTools.PropertySetter(typeof(PlayerMovement), "Velocity"));
            canMove = Bind<Func<PlayerMovement, bool>>(typeof(PlayerMovement), "CanMove");
            defaultAnimator = Bind<Action<PlayerAnimatorIo>>(typeof(PlayerAnimatorIo), "UpdateDefaultAnimatorController");

            updateBallPhysics = Bind<Action<GolfBall>>(typeof(GolfBall), "UpdatePhysics");

            hitInternal = Bind<HitInternal>(typeof(Hittable), "HitWithGolfSwingInternal");
            rpcHit = Bind<RpcHit>(typeof(Hittable), "RpcHitWithGolfSwing");

            hotkeyIcon = AccessTools.Field(typeof(HotkeyUi), "icon");
            hotkeyName = AccessTools.Field(typeof(HotkeyUi), "nameLocalizeStringEvent");
            hotkeyUis = AccessTools.Field(typeof(Hotkeys), "hotkeyUis");
            hotkeySelected = AccessTools.Field(typeof(Hotkeys), "selectedIndex");
            hotkeyMode = AccessTools.Field(typeof(Hotkeys), "currentMode");

            swingSpeed = Bind<Func<Hittable, bool, SwingType, float, float>>(typeof(Hittable), "GetSwingHitSpeed");
            swingTypeOf = Bind<Func<PlayerGolfer, SwingType>>(typeof(PlayerGolfer), "GetSwingType");
            normalizedPower = Bind<Func<SwingType, float, float>>(typeof(PlayerGolfer), "CalculateSwingNormalizedPower");
            // FieldRefAccess gives typed read access to the private field without boxing, unlike
            // the FieldInfo handles above.
            hittableSettings = AccessTools.FieldRefAccess<Hittable, HittableSettings>("settings");
            animatorOf = AccessTools.FieldRefAccess<PlayerAnimatorIo, Animator>("animator");
            specialStatePhysics = Bind<Action<PlayerMovement>>(typeof(PlayerMovement), "UpdateSpecialStatePhysics");
        }

        /// <summary>
        /// For instance methods this makes an open delegate whose first parameter receives the
        /// instance, e.g. Action&lt;PlayerMovement, float&gt; for AddSpeedBoost(float). A static
        /// target such as CalculateSwingNormalizedPower maps its parameters one to one, so its Func
        /// has no PlayerGolfer argument.
        /// </summary>
        private static T Bind<T>(Type t, string name) where T : Delegate
            => (T)Delegate.CreateDelegate(typeof(T), AccessTools.Method(t, name));

        public static void AddUses(PlayerInventory inv, InventorySlot s) => addUses(inv, s);
        /// <summary>
        /// Declared after Init but still assigned there; field order has no effect on binding.
        /// </summary>
        private static Func<PlayerMovement, DiveType, Vector3, bool> tryDive;
        private static Action<PlayerInventory, ItemUseType> setItemUse;
        private static Func<PlayerInventory, ulong> useHash;
        private static Action<PlayerInventory, int> decrementUse;
        private static Action<PlayerInventory, ulong> consumeUse;
        /// <summary>
        /// Always requests a forward dive; the returned bool is passed straight back from the game
        /// method.
        /// </summary>
        public static bool TryDive(PlayerMovement m, Vector3 dir) => tryDive(m, DiveType.Forward, dir);
        private static Action<PlayerInventory, int, bool> removeIfOut;

        /// <summary>
        /// The null check runs first because the field ref needs a live AnimatorIo instance;
        /// players without one yield null.
        /// </summary>
        public static Animator AnimatorOf(PlayerInfo p) => p.AnimatorIo == null ? null : animatorOf(p.AnimatorIo);
        public static void SpecialStatePhysics(PlayerMovement m) => specialStatePhysics(m);

        public static void BeginUse(PlayerInventory inv) => setItemUse(inv, ItemUseType.KeepUsing);

        /// <summary>
        /// The hash is read before the slot is decremented, so the command carries the hash of the
        /// use as it stood before spending it. The equipped index is read at call time, so this
        /// acts on whatever slot is equipped then.
        /// </summary>
        public static void ConsumeUse(PlayerInventory inv)
        {
            var hash = useHash(inv);
            decrementUse(inv, inv.EquippedItemIndex);
            consumeUse(inv, hash);
        }

        /// <summary>
        /// Resets the use mode first, then asks the inventory to remove the equipped slot if it has
        /// run out, passing true; a slot with uses left stays.
        /// </summary>
        public static void EndUse(PlayerInventory inv)
        {
            setItemUse(inv, ItemUseType.None);
            removeIfOut(inv, inv.EquippedItemIndex, true);
        }

        public static void RemoveUses(PlayerInventory inv, InventorySlot s) => removeUses(inv, s);
        public static InventorySlot EffectiveSlot(PlayerInventory inv, int index) => effectiveSlot(inv, index);
        /// <summary>
        /// The knockout-blocked effect is always shown in white.
        /// </summary>
        public static void BlockedFx(PlayerMovement m) => blockedFx(m, KnockOutVfxColor.White);
        public static void AddSpeedBoost(PlayerMovement m, float seconds) => addSpeedBoost(m, seconds);
        /// <summary>
        /// Always passes false as the flag to the clear call.
        /// </summary>
        public static void ClearHoming(Hittable h) => clearHoming(h, false);
        public static void SetVelocity(PlayerMovement m, Vector3 v) => setVelocity(m, v);
        public static bool CanMove(PlayerMovement m) => canMove(m);
        public static void DefaultAnimator(PlayerAnimatorIo a) => defaultAnimator(a);
        public static void UpdateBallPhysics(GolfBall b) => updateBallPhysics(b);

        /// <summary>
        /// Applies the recorded hit on this machine with calledLocally set to false, then sends the
        /// hit rpc to each remote connection. Skipping the local connection keeps the host from
        /// applying the same hit a second time.
        /// </summary>
        public static void ReplaySwing(in SwingHit s)
        {
            hitInternal(s.Target, s.LocalHitPosition, s.LocalOrigin, s.WorldDirection, s.IsPutt,
                s.Power, s.SideSpin, s.SwingType, s.Hitter, s.Homing, false);
            // One rpc per connection other than the host's own.
            foreach (var c in NetworkServer.connections.Values)
                if (c != NetworkServer.localConnection)
                    rpcHit(s.Target, c, s.LocalHitPosition, s.LocalOrigin, s.WorldDirection, s.IsPutt,
                        s.Power, s.SideSpin, s.SwingType, s.Hitter, s.Homing);
        }

        /// <summary>
        /// Scales the game's hit speed by the match BallSpeed rule, e.g. a base speed of 20 with a
        /// rule value of 1.5 gives 30. The bool argument is always false.
        /// </summary>
        public static float SwingSpeed(Hittable ball, SwingType type, float power)
            => swingSpeed(ball, false, type, power) * MatchSetupRules.GetValue(MatchSetupRules.Rule.BallSpeed);
        public static SwingType SwingTypeOf(PlayerGolfer g) => swingTypeOf(g);
        /// <summary>
        /// Normalized power for a raw power of 1 with the given swing type.
        /// </summary>
        public static float FullPower(SwingType type) => normalizedPower(type, 1f);
        public static WindHittableSettings WindOf(Hittable ball) => hittableSettings(ball).Wind;

        /// <summary>
        /// The as casts return null if the stored value has another type, while the int and enum
        /// casts below throw instead.
        /// </summary>
        public static Image HotkeyIcon(HotkeyUi h) => hotkeyIcon.GetValue(h) as Image;
        public static Behaviour HotkeyName(HotkeyUi h) => hotkeyName.GetValue(h) as Behaviour;
        public static HotkeyUi[] HotkeyUis(Hotkeys h) => hotkeyUis.GetValue(h) as HotkeyUi[];
        public static int HotkeySelected(Hotkeys h) => (int)hotkeySelected.GetValue(h);
        public static HotkeyMode HotkeyModeOf(Hotkeys h) => (HotkeyMode)hotkeyMode.GetValue(h);

        /// <summary>
        /// Callers get 0 when there is no local player info yet.
        /// </summary>
        public static uint LocalNetId()
        {
            var lp = GameManager.LocalPlayerInfo;
            return lp != null ? lp.netId : 0;
        }

        /// <summary>
        /// Returns null when the netId is not in the client's spawned table or maps to a null
        /// entry. GetComponent may also return null if the object has no PlayerInfo.
        /// </summary>
        public static PlayerInfo PlayerByNetId(uint netId)
        {
            if (!NetworkClient.spawned.TryGetValue(netId, out var id) || id == null) return null;
            return id.GetComponent<PlayerInfo>();
        }
        /// <summary>
        /// Sfx.Play returning true means the custom clip played, so the built-in FMOD event is
        /// skipped. Any exception from the fallback, such as unset audio settings, is logged
        /// verbosely and swallowed.
        /// </summary>
        public static void SmokeSound(Vector3 pos)
        {
            if (Sfx.Play("curry", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.SmokeBombExplosionEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
        public static void ShieldBreakSound(Vector3 pos)
        {
            if (Sfx.Play("headset_break", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.ElectromagnetShieldExplosionEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
        public static void JumpPadSound(Vector3 pos)
        {
            if (Sfx.Play("gum_stretch", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.JumpPadTriggeredEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
        public static void GrowSound(Vector3 pos)
        {
            if (Sfx.Play("brian_grow", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.JumboBurgerSecondGrowEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
        /// <summary>
        /// Falls back to GrowSound, which in turn tries its own custom clip before the FMOD grow
        /// event.
        /// </summary>
        public static void ShrinkSound(Vector3 pos) { if (Sfx.Play("brian_shrink", pos, 1f)) return; GrowSound(pos); }
        /// <summary>
        /// No fallback here, so nothing plays if the custom clip is unavailable.
        /// </summary>
        public static void HeadsetOnSound(Vector3 pos) => Sfx.Play("headset_on", pos, 1f);

        /// <summary>
        /// Only four items have an eat clip, e.g. Curry maps to "curry_eat". Any other item maps to
        /// null and plays nothing.
        /// </summary>
        public static void EatSound(ModItem item, Vector3 pos)
        {
            var clip = item switch
            {
                ModItem.Curry => "curry_eat", ModItem.BrianJr => "brian_eat",
                ModItem.TheWorld => "world_eat", ModItem.Insight => "insight_eat", _ => null
            };
            if (clip != null) Sfx.Play(clip, pos, 1f);
        }

        public static void InsightSound(Vector3 pos) => Sfx.Play("insight", pos, 1f);
        
        /// <summary>
        /// Uses identity rotation for effects that need no orientation.
        /// </summary>
        public static void Vfx(VfxType type, Vector3 pos) => Vfx(type, pos, Quaternion.identity);

        // Plays on this machine only; each machine shows its own cosmetic over the synced state.
        public static void Vfx(VfxType type, Vector3 pos, Quaternion rot)
        {
            // Failures are logged rather than thrown, so a missing effect never interrupts the
            // caller's gameplay logic.
            try { VfxManager.PlayPooledVfxLocalOnly(type, pos, rot, default, 0, false, 0f, null); }
            catch (Exception e) { Safe.Verbose($"vfx {type} failed: {e.Message}"); }
        }
        public static void GumSnapSound(Vector3 pos) => Sfx.Play("gum_snap", pos, 1f);
        public static void SkateOnSound(Vector3 pos) => Sfx.Play("skate_on", pos, 1f);
        /// <summary>
        /// Falls back to the thunderstorm-use event when the custom start clip does not play.
        /// </summary>
        public static void WorldStartSound(Vector3 pos)
        {
            if (Sfx.Play("world_start", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.ThunderstormUseEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
        /// <summary>
        /// Falls back to the freeze-bomb unfreeze event when the custom end clip does not play.
        /// </summary>
        public static void WorldEndSound(Vector3 pos)
        {
            if (Sfx.Play("world_end", pos, 1f)) return;
            try { FMODUnity.RuntimeManager.PlayOneShot(GameManager.AudioSettings.FreezeBombUnfreezeEvent, pos); }
            catch (Exception e) { Safe.Verbose("sound failed: " + e.Message); }
        }
    }
}
