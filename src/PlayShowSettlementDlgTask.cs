/// <summary>
/// Finishes in Start itself: it first raises PlayResultHander for the result outcomes Win through
/// Behind, then passes the outcome to ShowSettlementDlgHander when one is set, and marks its
/// request done.
/// </summary>
public class PlayShowSettlementDlgTask : Task
{
	private PlayManager.PlayTaskType _ptt;

    public PlayShowSettlementDlgTask(PlayManager.PlayTaskType ptt)
    {
        _ptt = ptt;
    }

    public override void Start()
    {
        base.Start();

        if (_ptt <= PlayManager.PlayTaskType.Behind)
        {
            if(PlayManager.Instance.PlayResultHander != null)
                PlayManager.Instance.PlayResultHander();
        }

        if (PlayManager.Instance.ShowSettlementDlgHander != null)
            PlayManager.Instance.ShowSettlementDlgHander(_ptt);

        Request.IsDone = true;
    }
}
