using System.Collections.Generic;

namespace SBGItems;

/// <summary>
/// The bookkeeping of a world Item: every ball frozen while it runs, in the order they were
/// frozen, with its saved state and the hit recorded on it, handed back when the run ends.
/// </summary>
public sealed class WorldBook<TBall, TState, THit> where TBall : class
{
    public sealed class Entry
    {
        public TBall Ball;
        public TState State;         // what the ball is restored from, caller's
        public bool HasHit;
        public THit Hit;
    }

    readonly List<Entry> entries = new List<Entry>();

    public bool Active { get; private set; }

    /// <summary>How many balls were frozen this time.</summary>
    public int Count => entries.Count;

    /// <summary>Opens a run with the given balls; false when one is already open.</summary>
    public bool Begin(IEnumerable<(TBall Ball, TState State)> balls)
    {
        // A second Begin leaves the open run and its entries untouched.
        if (Active) return false;
        Active = true;
        foreach (var (ball, state) in balls) entries.Add(new Entry { Ball = ball, State = state });
        return true;
    }

    /// <summary>Whether it's one of this run's balls, by reference.</summary>
    public bool Holds(TBall ball)
    {
        if (!Active) return false;
        // This is a linear scan by reference, so an overridden Equals on the ball is ignored.
        foreach (var entry in entries) if (ReferenceEquals(entry.Ball, ball)) return true;
        return false;
    }

    /// <summary>Records the hit on one of this run's balls.</summary>
    public bool Record(TBall ball, THit hit)
    {
        if (!Active) return false;
        // If a ball appears twice, only its first entry is marked, and a later hit overwrites an
        // earlier one.
        foreach (var entry in entries)
            if (ReferenceEquals(entry.Ball, ball)) { entry.HasHit = true; entry.Hit = hit; return true; }
        return false;
    }

    public List<Entry> End()
    {
        // This returns a copy of the list, so the caller keeps it after the book is cleared for
        // the next run. Calling it with no run open returns an empty list.
        var balls = new List<Entry>(entries);
        entries.Clear();
        Active = false;
        return balls;
    }
}
