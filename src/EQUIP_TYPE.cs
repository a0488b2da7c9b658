/// <summary>
/// The first four are the slots of TankSetup's equipment levels.
/// </summary>
public enum EQUIP_TYPE
{
	RELOADER = 0,
	ARMOR = 1,
	SUSPENSION = 2,
	TURRET = 3,
	PROMOTER = 4,
}
