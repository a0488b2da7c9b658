/*
 * Checks that single play spawns the chosen unit with its equips, enchant label and health, then
 * starts the round with AI tanks and a banner ad, and that no banner shows once ad removal is
 * bought.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class SinglePlayTests : Play
{
	[Fact]
	public void SinglePlaySpawnsThePlayersUnitAndStartsTheRound()
	{
		Start(201);
		TankSetup setup = MyTank.GetComponent<TankSetup>();
		Assert.Equal(201, setup.desc.id);
		Assert.Equal(new[] { 1001, 1002 }, setup.Equips);
		Assert.Equal(1, setup.GetEquipLevel(EQUIP_TYPE.RELOADER));
		Assert.Equal(2, setup.GetEquipLevel(EQUIP_TYPE.ARMOR));
		Assert.Equal("Player", setup.m_PlayerName);
		Assert.Equal("Ranger <color=magenta>+2</color><color=#FFE100FF>▲1</color>", setup.m_UnitNameText.text);
		// 450 base health plus 10 %, which is 495.
		Assert.Equal(450 * 1.1f, MyTank.GetComponent<TankHealth>().m_CurrentHealth, 3);

		Run(1);
		Assert.Equal(RigidbodyConstraints.FreezeRotation, MyTank.GetComponent<Rigidbody>().constraints);
		Assert.True(Advertisement.Banner.isShown);

		Run(10);
		Assert.NotEmpty(AITanks);
		NoErrors();
	}

	[Fact]
	public void NoBannerOnceAdRemovalIsBought()
	{
		// Built without Start, so the purchase flag set after the reset is already in place when
		// the scene is built.
		EngineHost.Reset();
		IAP.purchasedRemoveAd = true;
		BattleScene.ChooseInLobby(101, "Player");
		BattleScene.Build().StartSinglePlay();
		Run(1);
		Assert.False(Advertisement.Banner.isShown);
	}
}
