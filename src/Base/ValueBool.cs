namespace DraraRen.Base;

public static class ValueBool
{
    /// <summary>
    /// A timer value that is not changed ("not changed" in the manual configuration).
    /// </summary>
    public const int undefined = -1;
}
