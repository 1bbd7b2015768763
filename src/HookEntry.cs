/*
 * Holds one game member the mod needs: where it lives, its kind, an optional expected value type
 * and parameter names. It also holds the settable names of any prefix, postfix or finalizer for
 * that member. IsPatch becomes true once any of the three is set.
 */
namespace SBGItems;

// One game member the mod depends on, and the patches to put on it.
public sealed class HookEntry
{
    public HookEntry(string assembly, string type, string member, HookKind kind, string src, string valueType = null, string[] @params = null)
    {
        Assembly = assembly;
        Type = type;
        Member = member;
        Kind = kind;
        Src = src;
        ValueType = valueType;
        Params = @params;
    }

    public string Assembly { get; }
    public string Type { get; }
    public string Member { get; }
    public HookKind Kind { get; }
    public string Src { get; }
    public string ValueType { get; }
    public string[] Params { get; }

    /// <summary>
    /// Patch names take the form "Type.Method", with the type inside the SBGItems namespace, as
    /// FindPatch reads them.
    /// </summary>
    public string Prefix { get; set; }
    public string[] PrefixParams { get; set; }
    public string Postfix { get; set; }
    public string[] PostfixParams { get; set; }
    public string Finalizer { get; set; }
    public string[] FinalizerParams { get; set; }

    public bool IsPatch => Prefix != null || Postfix != null || Finalizer != null;

    public string Describe() => Member != null ? Type + "." + Member : Type;
}
