/*
 * Routes each car event to its own public delegate field. Each On method checks its field for null
 * and calls it, so an event raised with no subscriber is simply dropped. Because the fields are
 * public delegates, assigning with = replaces every earlier subscriber, while += adds another to
 * the same multicast chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CarEventListener
{
	/// <summary>
	/// CarSense raises this once per scenery hit, after dropping hits it already reported on the
	/// previous report.
	/// </summary>
	public Action<RaycastHit> RaycastHitHander; 
	/// <summary>
	/// CarSense passes its own reused list here, and clears it on its next report, so a handler
	/// that keeps the reference sees it change.
	/// </summary>
	public Action<List<RaycastHit>> RaycastHitCarHander; 

	/// <summary>
	/// Called with the combo level first, then the combo count.
	/// </summary>
	public Action<int, int> ComboChangedHander;
	public Action<int, float> ComboCDChangedHander;

	public Action<int> NOSEnterHander;
	public Action<int> NOSExitHander;

	public Action ReSpawnHander;
	public Action ChangeBodyCompletedHander;
	public Action BulletTimeEnterHander;

	public Action GameOverHander;

	public Action<bool> ChangeLaneEnterHander;

	public Action<bool> ChangeLaneExitHander;

	public Action SuddenAccelerateHander;

	public Action SuddenDecelerateHander;

	/// <summary>
	/// CarMotion raises this in the frame a timed speed limit's countdown reaches zero.
	/// </summary>
	public Action AfterLimitSpeedHander;

	public Action ArriveCheckPointHander;
	
	public void OnRaycastHit(RaycastHit hit)
	{
		if (RaycastHitHander != null)
			RaycastHitHander(hit);
	}

	public void OnRaycastHitCar(List<RaycastHit> hits)
	{
		if (RaycastHitCarHander != null)
			RaycastHitCarHander(hits);
	}

	public void OnComboChanged(int comboLevel, int combo)
	{
		if (ComboChangedHander != null)
			ComboChangedHander(comboLevel, combo);
	}

	public void OnComboCDChanged(int comboLevel, float cd)
	{
		if (ComboCDChangedHander != null)
			ComboCDChangedHander(comboLevel, cd);
	}

	public void OnNOSEnter(int level)
	{
		if(NOSEnterHander != null)
			NOSEnterHander(level);
	}

	public void OnNOSExit(int level)
	{
		if(NOSExitHander != null)
			NOSExitHander(level);
	}

	public void OnReSpawn()
	{
		if(ReSpawnHander != null)
			ReSpawnHander();
	}

	public void OnChangeBodyCompleted()
	{
		if(ChangeBodyCompletedHander != null)
			ChangeBodyCompletedHander();
	}

	public void OnBulletTimeEnter()
	{
		if(BulletTimeEnterHander != null)
			BulletTimeEnterHander();
	}

	public void OnGameOver()
	{
		if(GameOverHander != null)
			GameOverHander();
	}

	public void OnChangeLaneEnter(bool bLeft)
	{
		if(ChangeLaneEnterHander != null)
			ChangeLaneEnterHander(bLeft);
	}

	public void OnChangeLaneExit(bool bLeft)
	{
		if(ChangeLaneExitHander != null)
			ChangeLaneExitHander(bLeft);
	}

	public void OnSuddenAccelerate()
	{
		if(SuddenAccelerateHander != null)
			SuddenAccelerateHander();
	}

	public void OnSuddenDecelerate()
	{
		if(SuddenDecelerateHander != null)
			SuddenDecelerateHander();
	}

	public void OnAfterLimitSpeed()
	{
		if(AfterLimitSpeedHander != null)
			AfterLimitSpeedHander();
	}

	public void OnArriveCheckPoint()
	{
		if(ArriveCheckPointHander != null)
			ArriveCheckPointHander();
	}
}
