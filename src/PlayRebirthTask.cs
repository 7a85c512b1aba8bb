/// <summary>
/// Stays running while the given car is in CarRebirthState and marks its request done once it has
/// left that state.
/// </summary>
public class PlayRebirthTask : Task
{
    private GameCar _playerCar;

    public PlayRebirthTask(GameCar playerCar)
    {
        _playerCar = playerCar; 
    }

    public override void Update()
    {
        if (_playerCar.StateMgr.CurStateId != "CarRebirthState")
        {
            Request.IsDone = true;
        }
    }

}
