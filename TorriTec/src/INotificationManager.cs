namespace TorriTec
{
    /// <summary>
    /// Local notifications of the platform (DependencyService).
    /// </summary>
    public interface INotificationManager
    {
        void Initialize();

        void SendNotification(string title, string message);
    }
}
