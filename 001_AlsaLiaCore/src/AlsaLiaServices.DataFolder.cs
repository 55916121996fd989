namespace AlsaLia.Core;

// Apart from the service list, so the stores that default to the data folder build on their own.
public sealed partial class AlsaLiaServices
{
    /// <summary>Data folder under C:\ProgramData\AlsaLia (shared across all users).</summary>
    public static string DataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlsaLia");
}
