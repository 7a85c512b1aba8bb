/// <summary>
/// Controller contract exposing a Type string, Init taking a Car, and Update.
/// </summary>
public interface ICarController
{
	string Type { get;}
	void Init(Car car);
	void Update(); 
}
