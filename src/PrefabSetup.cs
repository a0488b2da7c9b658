using UnityEngine;

/// <summary>
/// Marks the parts of a unit model: the turret that turns, and the muzzle.
/// </summary>
public class PrefabSetup : MonoBehaviour
{
	public GameObject turretObject;
	public GameObject dummyFire;
}
