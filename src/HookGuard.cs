/*
 * Checks every HookTable entry against the loaded game by reflection before anything is patched,
 * and stops at the first failure with one Rt.Kill message. For patch entries it also checks that
 * each patch method exists in this assembly and that its parameter names match the table and the
 * original. It then records the resolved member in targets. Patch applies the Harmony patches from
 * targets, so it depends on Verify having passed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace SBGItems;

// Verify HookTable against the live game before patching anything, so API drift turns
// into a single clear message instead of silence.
internal static class HookGuard
{
    /// <summary>
    /// With DeclaredOnly, a member inherited from a base type is not found on the named type.
    /// </summary>
    private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static
        | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    private static readonly Dictionary<HookEntry, MethodBase> targets = [];

    public static bool Verify()
    {
        foreach (var e in HookTable.Entries)
        {
            string err;
            try { err = Resolve(e); }
            catch (Exception x) { err = "resolution threw " + x.GetType().Name + ": " + x.Message; }   // a broken entry must disable, not crash the host
            if (err != null)
            {
                Rt.Kill("'" + e.Describe() + "' not found (" + err + "). The game was probably updated.");
                return false;
            }
        }
        return true;
    }

    private static string Resolve(HookEntry e)
    {
        var t = AccessTools.TypeByName(e.Type);
        if (t == null) return "type missing";
        // An entry with no member only needs its type to exist.
        if (e.Member == null) return null;
        switch (e.Kind)
        {
            case HookKind.Field:
                var f = t.GetField(e.Member, All);
                return f == null ? "field missing" : TypeName(f.FieldType, e);
            case HookKind.Property:
                var p = t.GetProperty(e.Member, All);
                return p == null ? "property missing" : TypeName(p.PropertyType, e);
            default:
                return ResolveMethod(t, e);
        }
    }

    /// <summary>
    /// Compares the short type name only; an entry with no expected type accepts any type.
    /// </summary>
    private static string TypeName(Type actual, HookEntry e)
        => e.ValueType == null || actual.Name == e.ValueType ? null : "type is " + actual.Name + ", expected " + e.ValueType;

    private static string ResolveMethod(Type t, HookEntry e)
    {
        MethodBase m = null;
        // For ".ctor" constructors are searched. The first candidate matching the name and, if
        // listed, the parameter names in order wins.
        foreach (var cand in e.Member == ".ctor"
            ? (IEnumerable<MethodBase>)t.GetConstructors(All) : t.GetMethods(All))
        {
            if (e.Member != ".ctor" && cand.Name != e.Member) continue;
            if (e.Params != null
                && !cand.GetParameters().Select(p => p.Name).SequenceEqual(e.Params)) continue;
            m = cand;
            break;
        }
        if (m == null) return "method missing or parameter names differ (expected " + (e.Params == null ? "any" : string.Join(",", e.Params)) + ")";
        // Constructors are not MethodInfo, so the return type is checked only for methods.
        if (e.ValueType != null && m is MethodInfo mi && mi.ReturnType.Name != e.ValueType)
            return "returns " + mi.ReturnType.Name + ", expected " + e.ValueType;
        if (!e.IsPatch) return null;

        foreach (var (fn, ps) in Patches(e))
        {
            var pm = FindPatch(fn);
            if (pm == null) return "patch method " + fn + " not found";
            var names = pm.GetParameters().Select(p => p.Name).ToArray();
            if (!names.SequenceEqual(ps ?? [])) return "patch " + fn + " parameter names differ from table";
            // Names starting with "__" are values Harmony injects, such as __instance, __result
            // and __state. Any other name must be a parameter of the original, and with no Params
            // listed every such name fails.
            foreach (var n in names.Where(n => !n.StartsWith("__", StringComparison.Ordinal)))
                if (!(e.Params ?? []).Contains(n)) return "patch parameter '" + n + "' is not a parameter of the original";
        }
        // Only patch entries that pass every check get a target.
        targets[e] = m;
        return null;
    }

    private static IEnumerable<(string fn, string[] ps)> Patches(HookEntry e)
    {
        if (e.Prefix != null) yield return (e.Prefix, e.PrefixParams);
        if (e.Postfix != null) yield return (e.Postfix, e.PostfixParams);
        if (e.Finalizer != null) yield return (e.Finalizer, e.FinalizerParams);
    }

    private static MethodInfo FindPatch(string spec)
    {
        // For example, "Give.Post_ServerTryAddItem" gives type SBGItems.Give and method
        // Post_ServerTryAddItem. A spec without a dot makes Substring throw, which Verify's catch
        // reports.
        var i = spec.IndexOf('.');
        var tn = "SBGItems." + spec.Substring(0, i);
        var asm = typeof(HookGuard).Assembly;
        return asm.GetType(tn)?.GetMethod(spec.Substring(i + 1), BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
    }

    private static HarmonyLib.HarmonyMethod HarmonyMethodFor(string spec) => spec == null ? null : new(FindPatch(spec));

    public static bool Patch(HarmonyLib.Harmony harmony)
    {
        int applied = 0;
        foreach (var e in HookTable.Entries)
        {
            if (!e.IsPatch) continue;
            // targets[e] throws for an entry Verify did not resolve, and the catch turns that into
            // Rt.Kill like any other patch failure.
            try { harmony.Patch(targets[e], prefix: HarmonyMethodFor(e.Prefix), postfix: HarmonyMethodFor(e.Postfix), finalizer: HarmonyMethodFor(e.Finalizer)); applied++; }
            catch (Exception x)
            {
                Rt.Kill("could not patch '" + e.Describe() + "': " + x.GetType().Name + ": " + x.Message);
                return false;
            }
        }
        Rt.Log.LogInfo("SBGItems: " + applied + " patches applied, " + HookTable.Entries.Count + " game members verified");
        return true;
    }
}
