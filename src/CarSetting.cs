/*
 * Groups everything needed to build one car: attribute, effect and sound-effect objects, plus data
 * names, paint and flags. The default constructor creates fresh sub-objects, so none of them
 * starts null.
 */
using UnityEngine;

public class CarSetting
{
	public CarAttribute Attr;
	public CarEffect FX;
	public CarSoundEffect SFX;

	public string CarDataName = "";
	public string AnimCtrllerDataName = "Car/Anim/Car_AnimCtrller";

	public string LayerName = "";
	public Color PaintColor = Color.black;
    //贴花
    public string PaintDecalDataName = "";

    public bool HasAnim = true;
	public bool HasPhysic = true;

	public CarSetting()
	{
		FX = new CarEffect();
		SFX = new CarSoundEffect();
		Attr = new CarAttribute();
	}

	public CarSetting(CarSetting setting)
	{
		CarDataName = setting.CarDataName;
		AnimCtrllerDataName = setting.AnimCtrllerDataName;
		PaintColor = setting.PaintColor;
        LayerName = setting.LayerName;
        PaintDecalDataName = setting.PaintDecalDataName;
		
		FX = new CarEffect(setting.FX);
		SFX = new CarSoundEffect(setting.SFX);
		Attr = new CarAttribute(setting.Attr);
		HasAnim = setting.HasAnim;
		HasPhysic = setting.HasPhysic;
	}

	/// <summary>
	/// Does the same deep copy as the copy constructor. It replaces the old sub-objects rather than
	/// editing them, so anything still holding them keeps the old values.
	/// </summary>
	public void Copy(CarSetting setting)
	{
		CarDataName = setting.CarDataName;
		AnimCtrllerDataName = setting.AnimCtrllerDataName;
		PaintColor = setting.PaintColor;
        LayerName = setting.LayerName;
        PaintDecalDataName = setting.PaintDecalDataName;
		
		FX = new CarEffect(setting.FX);
		SFX = new CarSoundEffect(setting.SFX);
		Attr = new CarAttribute(setting.Attr);
		HasAnim = setting.HasAnim;
		HasPhysic = setting.HasPhysic;
	}
}
