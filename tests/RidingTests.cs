/*
 * Tests riding, where a remote player's tank joins the host's tank as its gunner: the request and
 * the host's confirmation popup, the level and cooldown rules on the ride button, refused late or
 * second links, and unlinking on leave or death. StartTwo starts single play, gives the driver
 * upgrades and joins a rider on connection 5. Ride sends the request and confirms the popup
 * straight away. Shown checks whether the rider's tank is visible by its layer, its prefab's
 * active state and its canvas alpha.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Riding: the host's tank drives, a tank on a remote connection rides as its gunner.
public class RidingTests : Play
{
	GameObject driver, rider;

	void StartTwo()
	{
		Start(101, 1);
		driver = MyTank;
		driver.GetComponent<TankSetup>().SetUpgrades(8, 0, 0, 0, 0);
		rider = Join(5, "Rider");
	}

	// The remote player arrives and its client asks for its unit.
	GameObject Join(int id, string name)
	{
		// The address is built from the id, so id 5 becomes 10.0.0.5.
		GameObject tank = Join(new NetworkConnection { connectionId = id, address = "10.0.0." + id });
		tank.GetComponent<TankHealth>().CmdRequestSpawn(101, new int[0], 0, 0, name, "");
		return tank;
	}

	// The rider picks the driver; the driver's popup answers OK.
	void Ride(GameObject from, GameObject to)
	{
		from.GetComponent<TankAI>().CmdRequestRide(to);
		// The OK is given at once, well inside the wait that a late OK misses.
		scene.gameManager.popupRide.OnOkButton();
	}

	TankAI AI(GameObject tank)
	{
		return tank.GetComponent<TankAI>();
	}

	void Shown(bool shown)
	{
		// A hidden rider sits on the Inactive layer; a shown one sits on Players.
		Assert.Equal(shown ? "Players" : "Inactive", LayerMask.LayerToName(rider.layer));
		Assert.Equal(shown, rider.GetComponent<TankSetup>().tankPrefab.activeSelf);
		Assert.Equal(shown ? 1f : 0f, rider.GetComponentInChildren<CanvasGroup>(true).alpha);
	}

	[Fact]
	public void RiderBecomesTheDriversGunner()
	{
		StartTwo();
		// The ride button puts the host into choosing a driver.
		scene.rideButton.onClick.Invoke();
		Assert.True(scene.gameManager.isSelectDriver);
		AI(rider).CmdRequestRide(driver);
		PopupRide popup = scene.gameManager.popupRide;
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("Rider wants to ride as your gunner", popup.m_MessageText.text);
		popup.OnOkButton();
		Assert.False(popup.gameObject.activeSelf);
		Run(3);
		Assert.Same(rider, AI(driver).gunnerPlayer);
		Assert.Same(driver, AI(rider).driverPlayer);
		Assert.True(AI(rider).isGunner);
		Shown(false);
		// The driver's name label shows the gunner's name, then the driver's on a second line.
		Assert.Equal("Rider\nPlayer", driver.GetComponent<TankSetup>().m_NameText.text);

		driver.GetComponent<Rigidbody>().position = new Vector3(20, 0, 30);
		Run(0.1f);
		// The rider's tank follows the driver's position within 0.1 s.
		Assert.Equal(driver.transform.position, rider.transform.position);

		AI(rider).CmdRequestFire();
		// A gunner's fire request fires the driver's tank in the same frame.
		Assert.Equal(Time.time, driver.GetComponent<TankShooting>().LastFireTime);
		NoErrors();
	}

	[Fact]
	public void RideButtonNeedsLevelNineAndWaitsFiveSeconds()
	{
		Start(201, 1);
		Run(1);
		MyTank.GetComponent<TankExp>().GainExp(GameConst.GetLevelExp(9));
		// Exp worth level 9 alone leaves the total level at 2; each of the seven upgrades below
		// adds one, reaching 9.
		Assert.False(scene.rideButton.interactable);				// total level 2
		for (int i = 0; i < 7; i++) {
			Assert.False(scene.rideButton.interactable);
			scene.gameManager.popupUpgrade.OnUpgradeButton((int)GameConst.UpgradeTypes.def);
		}
		Assert.Equal(9, MyTank.GetComponent<TankSetup>().GetTotalLevel());
		Assert.True(scene.rideButton.interactable);

		scene.rideButton.onClick.Invoke();
		scene.gameManager.RefreshRidingUI();
		// After a click and a refresh the button is locked; the wait ends after 5 s, so after 5.2
		// s it works again and choosing a driver has ended.
		Assert.False(scene.rideButton.interactable);
		scene.rideButton.onClick.Invoke();
		Run(5.2f);
		Assert.True(scene.rideButton.interactable);
		Assert.False(scene.gameManager.isSelectDriver);
	}

	[Fact]
	public void LateOkOrSecondRiderLinksNothing()
	{
		StartTwo();
		AI(rider).CmdRequestRide(driver);
		// An OK given after 5.1 s is too late and links nothing.
		Run(5.1f);
		scene.gameManager.popupRide.OnOkButton();
		Assert.Null(AI(driver).gunnerPlayer);
		Assert.Null(AI(rider).driverPlayer);

		Ride(rider, driver);
		GameObject second = Join(6, "Second");
		// The driver already has a gunner, and the rider is itself a gunner, so neither of these
		// requests links.
		Ride(second, driver);
		Ride(second, rider);
		Assert.Same(rider, AI(driver).gunnerPlayer);
		Assert.Null(AI(second).driverPlayer);
		Assert.Null(AI(rider).gunnerPlayer);
		NoErrors();
	}

	[Fact]
	public void LeavingUnlinksBothAndTheDriversDeathKillsTheGunner()
	{
		StartTwo();
		Ride(rider, driver);
		Run(0.5f);
		Assert.False(scene.rideButton.interactable);
		// Deactivating the rider unlinks it at once, resets the driver's gunner angle to 1000 and
		// its label to the driver's name alone.
		rider.SetActive(false);
		Assert.Null(AI(driver).gunnerPlayer);
		Assert.Equal(1000f, AI(driver).gunnerTargetAngle);
		Assert.Equal("Player", driver.GetComponent<TankSetup>().m_NameText.text);
		Run(0.1f);
		Assert.True(scene.rideButton.interactable);

		rider.SetActive(true);
		Ride(rider, driver);
		Run(0.5f);
		driver.GetComponent<TankSetup>().spawnServerTime = -10;	// the gunner is still in its 5 s of invincibility
		driver.GetComponent<TankHealth>().Damage(rider, 10000);
		// The driver's death kills its gunner too.
		Assert.False(rider.GetComponent<TankHealth>().IsAlive);
		// Then deactivating the driver clears the rider's link and shows its tank again.
		driver.SetActive(false);
		Assert.Equal(1000f, AI(driver).gunnerTargetAngle);
		Assert.Equal("Player", driver.GetComponent<TankSetup>().m_NameText.text);
		Assert.Null(AI(rider).driverPlayer);
		Assert.False(AI(rider).isGunner);
		Shown(true);
		NoErrors();
	}
}
