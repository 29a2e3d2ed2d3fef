namespace Melrotro.Core.License;

/// Keeps the stored license and the device id used when no hardware id is available.
public interface ILicenseStorage
{
    /// <summary>
    /// Null when no license has been saved yet.
    /// </summary>
    StoredLicense? Load();
    void Save(StoredLicense license);
    string? FallbackDeviceId { get; set; }
}
