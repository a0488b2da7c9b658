/// <summary>
/// Game state shared across the code: the player's lobby data and the descriptions that App loads.
/// </summary>
public static class Global
{
	public static UserData userData = new UserData();
	public static Descriptions desc;
}
