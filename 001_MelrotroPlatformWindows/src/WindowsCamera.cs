using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Melrotro.Core.Support;
using Windows.Devices.Enumeration;

namespace Melrotro.Platform.Windows;

/// <summary>
/// The video capture devices the system enumerates, and the camera privacy setting for this app.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsCamera : ICamera
{
    /// <summary>Waits for the enumeration, which answers from the device cache.</summary>
    public IReadOnlyList<CameraChoice> Devices()
    {
        try
        {
            DeviceInformationCollection found = DeviceInformation.FindAllAsync(DeviceClass.VideoCapture).AsTask().GetAwaiter().GetResult();
            return [.. found.Select(device => new CameraChoice(device.Id, device.Name))];
        }
        catch (COMException)
        {
            return [];
        }
    }

    /// <summary>
    /// The setting's current state; the system asks the user itself when a camera is first opened,
    /// so an unset one reads as NeedsPrompt and either refusal as Denied.
    /// </summary>
    public Task<Access> RequestAccessAsync() => Task.FromResult(
        DeviceAccessInformation.CreateFromDeviceClass(DeviceClass.VideoCapture).CurrentStatus switch
        {
            DeviceAccessStatus.Allowed => Access.Granted,
            DeviceAccessStatus.DeniedByUser or DeviceAccessStatus.DeniedBySystem => Access.Denied,
            _ => Access.NeedsPrompt,
        });
}
