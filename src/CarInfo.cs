/// <summary>
/// Bundles one car's fixed setting, current input and running status.
/// </summary>
public class CarInfo
{
    public CarSetting Setting = new CarSetting(); 
    public CarRigInput RigInput = new CarRigInput();
    public CarStatus Status = new CarStatus();
}
