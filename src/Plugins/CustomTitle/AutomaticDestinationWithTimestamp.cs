/*
 * Immutable pairing of an automatic jump-list destination with a timestamp, both set once in the
 * constructor.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle;

public class AutomaticDestinationWithTimestamp
{
	public AutomaticDestination AutomaticDestination { get; }

	public DateTime Timestamp { get; }

	public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
	{
		AutomaticDestination = automaticDestination;
		Timestamp = timestamp;
	}
}
