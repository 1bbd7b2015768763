
namespace SBGItems;

// One running mod-item effect: who has it, which item, when it began and how long it lasts.
internal sealed class Fx
{
    public uint Player;
    public ModItem Item;
    /// <summary>
    /// The effect covers T0 to T0 + Duration, in seconds.
    /// </summary>
    public double T0;
    public float Duration;
}
