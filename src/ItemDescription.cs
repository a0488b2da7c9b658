/// <summary>
/// An item on the map: health when buf is 0, else the buff of that id for duration seconds. It drops
/// from tanks of tier_min to tier_max.
/// </summary>
public class ItemDescription
{
	public int id;
	public string name;
	public int tier_min;
	public int tier_max;
	public float hp;
	public int buf;
	public float duration;
}
