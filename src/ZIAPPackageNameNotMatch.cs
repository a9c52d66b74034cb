/// <summary>
/// ZIAPException subtype carrying only a message, catchable on its own.
/// </summary>
public class ZIAPPackageNameNotMatch : ZIAPException
{
    public ZIAPPackageNameNotMatch(string message) : base(message) { }
}
