namespace Melrotro.Core.Settings;

public interface ISettingsStorage
{
    AppSettings Load();
    void Save(AppSettings settings);
    /// <summary>
    /// Kept outside AppSettings, so loading or saving settings never changes it.
    /// </summary>
    bool HasLaunchedBefore { get; set; }
}
