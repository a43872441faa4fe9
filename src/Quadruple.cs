/*
 * Immutable four-value holder with value equality: all four components must match under their
 * default equality comparers, and the hash folds in all four component hashes in order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Quadruple<T0, T1, T2, T3>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T0 first;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T1 second;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T2 third;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly T3 fourth;

	public T0 First => first;

	public T1 Second => second;

	public T2 Third => third;

	public T3 Fourth => fourth;

	[DebuggerHidden]
	public Quadruple(T0 first, T1 second, T2 third, T3 fourth)
	{
		this.first = first;
		this.second = second;
		this.third = third;
		this.fourth = fourth;
	}

	[DebuggerHidden]
	public override bool Equals(object obj)
	{
		if (!(obj is Quadruple<T0, T1, T2, T3> other))
		{
			return false;
		}
		// Same reference means equal without comparing components; otherwise the comparisons stop
		// at the first mismatch, from first to fourth.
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
		if (!EqualityComparer<T2>.Default.Equals(third, other.third))
		{
			return false;
		}
		if (!EqualityComparer<T3>.Default.Equals(fourth, other.fourth))
		{
			return false;
		}
		return true;
	}

	[DebuggerHidden]
	public override int GetHashCode()
	{
		// Each step multiplies the running hash by the same constant and adds the next component
		// hash, so swapping two different components usually changes the result; unchecked lets
		// overflow wrap.
		return unchecked((((-2128831035 * 16777619 + EqualityComparer<T0>.Default.GetHashCode(first)) * 16777619 + EqualityComparer<T1>.Default.GetHashCode(second)) * 16777619 + EqualityComparer<T2>.Default.GetHashCode(third)) * 16777619 + EqualityComparer<T3>.Default.GetHashCode(fourth));
	}

	[DebuggerHidden]
	public override string ToString()
	{
		// Null components are passed as null rather than having ToString called on them; the
		// format text comes from string-table entry 33846.
		return string.Format(StringTable.GetString(33846), new object[4]
		{
			(first == null) ? null : first.ToString(),
			(second == null) ? null : second.ToString(),
			(third == null) ? null : third.ToString(),
			(fourth == null) ? null : fourth.ToString()
		});
	}
}
