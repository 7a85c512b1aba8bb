/// <summary>
/// 常量
/// </summary>
public class Constant
{
    /// <summary>
    /// These three enums each declare one member, whose underlying value is zero.
    /// </summary>
    public enum Graphic
    {
        Simple,
    }

    public enum Control
    {
        Slide,
    }

    public enum SupportedLanguageIdx
    {
        ENGLISH,
    }
}
