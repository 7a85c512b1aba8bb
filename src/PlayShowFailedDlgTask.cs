/// <summary>
/// Its constructor uses up one failure choice. On start it flags the failed dialog as shown and
/// passes the outcome to ShowFailedDlgHander, then finishes once that flag is cleared.
/// </summary>
public class PlayShowFailedDlgTask : Task
{
	private PlayManager.PlayTaskType _ptt;

    public PlayShowFailedDlgTask(PlayManager.PlayTaskType ptt)
    {
        _ptt = ptt;
        PlayManager.Instance.FailedChooseCount--;
    }

    public override void Start()
    {
        base.Start();

        PlayManager.Instance.IsFailedDlgShow = true;
        PlayManager.Instance.ShowFailedDlgHander(_ptt);
    }

    public override void Update()
    {
        if (PlayManager.Instance.IsFailedDlgShow == false)
        { 
            Request.IsDone = true;
        }
    }
}
