namespace SBGItems;

/// <summary>Collapses a burst of events into one: every Touch pushes the deadline out,
/// Fire fires once when the burst has gone quiet for delay seconds.</summary>
public sealed class Debouncer
{
    private readonly float delay;
    private float due = -1f;       // negative: nothing pending

    public Debouncer(float delay) { this.delay = delay; }

    /// <summary>
    /// Each Touch replaces the deadline: with delay 0.5, touches at 0 and 0.3 fire at 0.8.
    /// </summary>
    public void Touch(float now) => due = now + delay;

    /// <summary>True exactly once after a quiet period, then nothing until the next Touch.</summary>
    public bool Fire(float now)
    {
        // A negative due means idle. now equal to due already fires.
        if (due < 0f || now < due) return false;
        due = -1f;
        return true;
    }
}
