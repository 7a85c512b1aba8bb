/*
 * Names the effect data for a car's lights, tyre marks, smoke, vent fire, invincibility, body
 * change and coin star. Every field defaults to an empty string.
 */
using UnityEngine;

public class CarEffect
{
	public string FrontLightDataName = "";
	public string BrakeLightDataName = "";
	public string BrakeLightTrialDataName = "";
	public string TurnLightDataName = "";
    public string TyreSkidmarksDataName = "";
	public string TyreSmokeDataName = "";
    public string VentFireDataName = "";
	public string InvincibleDataName = "";
	public string CarChangeDataName = "";
	public string CoinStar = "";

	public CarEffect()
	{
	}

	/// <summary>
	/// Copies all ten fields, and since strings are immutable, the copy shares nothing that can
	/// change under the source.
	/// </summary>
	public CarEffect(CarEffect fx)
	{
		FrontLightDataName   = fx.FrontLightDataName;
		BrakeLightDataName   = fx.BrakeLightDataName;
		BrakeLightTrialDataName   = fx.BrakeLightTrialDataName;
		TurnLightDataName    = fx.TurnLightDataName;
		TyreSkidmarksDataName  = fx.TyreSkidmarksDataName;
		TyreSmokeDataName  = fx.TyreSmokeDataName;
		VentFireDataName     = fx.VentFireDataName;
		InvincibleDataName   = fx.InvincibleDataName;
		CarChangeDataName    = fx.CarChangeDataName;
		CoinStar    = fx.CoinStar;
	}
}
