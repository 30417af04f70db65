// Stand-in for Android.Text.JustificationMode (Mono.Android): how a TextView spreads its lines.
namespace Android.Text
{
    public enum JustificationMode
    {
        None = 0,
        InterWord = 1
    }
}
