/*
 * Tests spending levels: the upgrade popup opens when levels are gained and each click spends one,
 * promotion turns the tank into a child unit with that unit's equips, enchant label, health ratio,
 * smoke effect and achievement, and upgrades change penetration, damage, reload time and the speed
 * cap. SmokeCount counts active objects named levelup_smoke to detect the promotion effect, and
 * LevelLabel reads the level text shown beside the unit name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UpgradeTests : Play
{
	PopupUpgrade Popup
	{
		get { return scene.gameManager.popupUpgrade; }
	}

	int SmokeCount
	{
		get { return EngineHost.allObjects.Count(g => g.activeSelf && g.name == "levelup_smoke"); }
	}

	static string LevelLabel(TankSetup setup)
	{
		return setup.m_UnitNameText.transform.parent.Find("LevelFrame/LevelText").GetComponent<Text>().text;
	}

	[Fact]
	public void GainedLevelsAreSpentOnEachUpgradeType()
	{
		Start(101);
		TankSetup setup = MyTank.GetComponent<TankSetup>();
		Assert.False(Popup.gameObject.activeSelf);

		MyTank.GetComponent<TankExp>().GainExp(GameConst.GetLevelExp(6));
		// Exp for level 6 gives five levels to spend and opens the popup; one click per type
		// spends them all.
		Assert.True(Popup.gameObject.activeSelf);
		for (int type = 0; type < 5; type++)
			Popup.OnUpgradeButton(type);

		Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { setup.upgradeGold, setup.upgradeSpeed, setup.upgradeReload, setup.upgradeDamage, setup.upgradePenetration });
		Assert.Equal(6, setup.GetTotalLevel());
		Assert.Equal("6", LevelLabel(setup));
		Assert.False(Popup.gameObject.activeSelf);
		Popup.OnUpgradeButton(0);				// no level left: the server spends none
		Assert.Equal(6, setup.GetTotalLevel());
		NoErrors();
	}

	[Fact]
	public void PromotionBecomesTheChildUnitAndKeepsTheHealthRatio()
	{
		Start(101);
		Run(0.1f);
		Global.userData.inventory.Add(new UserData.InventoryItem { eid = 1003, mounted_in = 201 });
		Global.userData.cards.Add(new UnitCard { unitId = 201, enchant = 3 });
		TankSetup setup = MyTank.GetComponent<TankSetup>();
		TankHealth health = MyTank.GetComponent<TankHealth>();
		health.Networkm_CurrentHealth = 99;     // 30 % of 330

		Popup.OnPromoteButton(201);             // no level to spend yet
		// Promotion with no level to spend leaves the unit as it is.
		Assert.Equal(101, setup.desc.id);
		MyTank.GetComponent<TankExp>().GainExp(GameConst.GetLevelExp(3));
		Popup.OnPromoteButton(301);             // not a child of 101
		// 301 is refused both from the popup and by a direct request.
		health.CallCmdRequestUpgrade(301, new int[0], 0, 0);
		Assert.Equal(101, setup.desc.id);

		int smoke = SmokeCount;
		Popup.OnPromoteButton(201);
		Assert.Equal(201, setup.desc.id);
		// The equips come from the inventory items mounted in 201, and the label shows enchant 3
		// from its card.
		Assert.Equal(new[] { 1003 }, setup.Equips);
		Assert.Equal(0, setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
		Assert.Equal("Ranger <color=magenta>+3</color>", setup.m_UnitNameText.text);
		Assert.Equal("2", LevelLabel(setup));
		// 99 of 330 is 30 %; promotion adds 30 %, so 60 % of 450 is 270.
		Assert.Equal(450 * 0.6f, health.m_CurrentHealth, 2);
		Assert.Equal(450, health.m_Slider.maxValue);
		Assert.Equal(smoke + 1, SmokeCount);
		Assert.Contains("achievement_promote_ranger", Social.reported);

		health.Networkm_CurrentHealth = 400;    // 89 % + 30 % is capped at full
		Popup.OnPromoteButton(301);
		// 400 of 450 is about 89 %, and with 30 % added it is capped at the full 650.
		Assert.Equal(650, health.m_CurrentHealth, 2);
		NoErrors();
	}

	[Fact]
	public void UpgradesCountInReloadShotAndSpeedCap()
	{
		Start(101);
		Run(1);
		TankSetup setup = MyTank.GetComponent<TankSetup>();
		TankShooting shooting = MyTank.GetComponent<TankShooting>();
		Rigidbody body = MyTank.GetComponent<Rigidbody>();
		MyTank.GetComponent<TankExp>().GainExp(GameConst.GetLevelExp(96));	// levels for the 95 upgrades below

		// A 301 nearly head-on (armour 90 / cos 5°) in the line of fire: 101's shell (40-60) never gets through unupgraded.
		TankSetup target = GameManager.m_Tanks.First(t => t.m_Setup != setup).m_Setup;
		target.ResetUnit(301, new int[0], 0, 0);
		target.spawnServerTime = -10;
		TankHealth targetHealth = target.GetComponent<TankHealth>();
		Transform turret = setup.prefabSetup.turretObject.transform;
		target.transform.position = MyTank.transform.position + turret.forward * 6;
		target.transform.rotation = Quaternion.LookRotation(-turret.forward) * Quaternion.Euler(0, 5, 0);
		float[] losses = new float[3];
		for (int shot = 0; shot < 3; shot++)
		{
			// Shot 0 has no upgrades, shot 1 follows 25 penetration upgrades, and shot 2 follows
			// 50 more damage upgrades.
			for (int i = 0; i < 25 * shot; i++)
				Popup.OnUpgradeButton(shot == 1 ? (int)GameConst.UpgradeTypes.penetration : (int)GameConst.UpgradeTypes.damage);
			float before = targetHealth.m_CurrentHealth;
			shooting.Fire();
			losses[shot] = before - targetHealth.m_CurrentHealth;
		}
		Assert.Equal(0, losses[0]);
		Assert.InRange(losses[1], 40 * 1.1f, 60 * 1.1f);         // enchant 2
		// 3.6 is 1.1 plus 50 × 0.05.
		Assert.InRange(losses[2], 40 * 3.6f, 60 * 3.6f);         // + 50 damage upgrades

		// Reload: 3 s less 3 % for the reloader and for each upgrade.
		for (int i = 0; i < 10; i++)
			Popup.OnUpgradeButton((int)GameConst.UpgradeTypes.reload);
		Run(1);
		// 1 − 11 × 0.03 = 0.67, so a reload takes 2.01 s, and the slider is the time since firing
		// divided by that.
		Assert.Equal((Time.time - shooting.LastFireTime) / (3 * 0.67f), MyTank.GetComponent<TankAI>().m_ReloadSlider.value, 3);

		// The speed cap follows the speed upgrades at once.
		body.velocity = Vector3.forward * 100;
		EngineHost.Step();
		// Setting 100 m/s and stepping once brings the tank down to its present cap.
		float capped = body.velocity.magnitude;
		for (int i = 0; i < 10; i++)
			Popup.OnUpgradeButton((int)GameConst.UpgradeTypes.speed);
		body.velocity = Vector3.forward * 100;
		EngineHost.Step();
		// Ten speed upgrades raise the cap by 10 %.
		Assert.Equal(capped * 1.1f, body.velocity.magnitude, 2);
		NoErrors();
	}
}
