using System.Collections.Generic;

/// <summary>
/// A list made from its items, for the web server's arguments.
/// </summary>
public class la<T> : List<T>
{
	public la(params T[] items) : base(items)
	{
	}
}
