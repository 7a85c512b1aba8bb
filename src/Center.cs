/// <summary>
/// Static hub that holds the shared Controller, Data and View instances. Init starts them in that
/// order, while UnInit and Update reach only Controller.
/// </summary>
public static class Center
{
    public static void Init()
    {
        Controller.Init();
        Data.Init();
        View.Init();

    }

    public static void UnInit()
    {
        Controller.UnInit();
    }

    public static void Update()
    {
        Controller.Update();
    }


    public static CenterNS.Controller   Controller  = new CenterNS.Controller();
    public static CenterNS.Data         Data        = new CenterNS.Data();
    public static CenterNS.View         View        = new CenterNS.View();

}
