namespace TorriTec
{
    /// <summary>
    /// A short message shown by the platform (DependencyService).
    /// </summary>
    public interface IToast
    {
        void Show(string message);
    }
}
