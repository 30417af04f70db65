// Stand-in for Plugin.Permissions (and its .Abstractions): runtime permission requests. The
// stand-in phone grants every permission the app asks for, so a request answers Granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }

    public abstract class BasePermission
    {
    }

    public interface IPermissions
    {
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}

namespace Plugin.Permissions
{
    public class CameraPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    internal class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
