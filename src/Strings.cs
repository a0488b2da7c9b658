/// <summary>
/// A text entry with its id, the key Descriptions.getStrings matches.
/// </summary>
public class Strings
{
	public string id;
	public string text;
}
