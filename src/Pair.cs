/*
 * Immutable two-value holder with value equality: Equals compares both components with their
 * default equality comparers, GetHashCode mixes both component hashes, and ToString formats them
 * through a string-table entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	public T0 First => first;

	public T1 Second => second;

	[DebuggerHidden]
	public Pair(T0 first, T1 second)
	{
		this.first = first;
		this.second = second;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		if (!(obj is Pair<T0, T1> other))
		{
			return false;
		}
		// Same reference means equal without comparing the components.
		if (this == other)
		{
			return true;
		}
		if (!EqualityComparer<T0>.Default.Equals(first, other.first))
		{
			return false;
		}
		if (!EqualityComparer<T1>.Default.Equals(second, other.second))
		{
			return false;
		}
		return true;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Multiply-and-add mixing of the first and then the second component hash; unchecked lets
		// the products wrap around instead of throwing on overflow.
		return unchecked((-2128831035 * 16777619 + EqualityComparer<T0>.Default.GetHashCode(first)) * 16777619 + EqualityComparer<T1>.Default.GetHashCode(second));
	}

	[DebuggerHidden]
	public override string ToString()
	{
		return string.Format(StringTable.GetString(34007), new object[2]
		{
			(first == null) ? null : first.ToString(),
			(second == null) ? null : second.ToString()
		});
	}
}
