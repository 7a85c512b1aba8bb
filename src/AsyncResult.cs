/// <summary>
/// Holds an integer result code and an untyped parameter, set together by the two-argument
/// constructor.
/// </summary>
public class AsyncResult
{
    public AsyncResult()
    {
    }

    public AsyncResult(int resultCode, object param)
    {
        ResultCode = resultCode;
        Param = param;
    }

    public int ResultCode;
    public object Param;
}
