// Stand-in for the Plugin.Permissions NuGet package, which is not served here: the user's answer to
// a permission request is CrossPermissions.Status (Granted until the device or a test denies it).
// A denied permission asks for a rationale, as Android does after a refusal; OpenAppSettings opens
// the app-settings: address through Device.OpenUri.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();

        /// <summary>What the user has answered (and answers) to the app's permission requests.</summary>
        public static PermissionStatus Status { get; set; } = PermissionStatus.Granted;
    }

    class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(CrossPermissions.Status);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => CrossPermissions.Status));

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) =>
            Task.FromResult(CrossPermissions.Status == PermissionStatus.Denied);

        public bool OpenAppSettings()
        {
            Device.OpenUri(new Uri("app-settings:"));
            return true;
        }
    }
}
