using System;

/// <summary>
/// Defines a pair of items, where both items are generic. Generics allow the two items to
/// be of various different types, while preserving type-safety.
/// </summary>
/// <typeparam name="T1">First type</typeparam>
/// <typeparam name="T2">Second type</typeparam>
public struct Pair<T1, T2> : IEquatable<Pair<T1, T2>>
{
    /// <summary>
    /// Immutable pair of values, usable as a dictionary key.
    /// </summary>
    private readonly T1 first;
    private readonly T2 second;

    public Pair(T1 f, T2 s)
    {
        first = f;
        second = s;
    }

    public T1 First
    {
        get { return first; }
    }

    public T2 Second
    {
        get { return second; }
    }

    public bool Equals(Pair<T1, T2> other)
    {
        // Uses the items' own Equals, so the element types decide what counts as equal.
        return first.Equals(other.first) && second.Equals(other.second);
    }

    public override bool Equals(object obj)
    {
        return obj is Pair<T1, T2> && Equals((Pair<T1, T2>) obj);
    }

    public override int GetHashCode()
    {
        // XOR of the two hashes, so the swapped pair (b, a) gets the same hash as (a, b).
        return first.GetHashCode() ^ second.GetHashCode();
    }
}
