using System.Collections.Generic;

/// <summary>
/// A list made from its items, for the web server's arguments.
/// </summary>
public class ArgumentList<T> : List<T>
{
	public ArgumentList(params T[] items) : base(items)
	{
	}
}
