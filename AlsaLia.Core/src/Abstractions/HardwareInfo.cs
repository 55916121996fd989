namespace AlsaLia.Core.Abstractions;

/// <summary>Snapshot of the host machine.</summary>
public sealed record HardwareInfo(
    string CpuName,
    int CpuCores,
    int CpuThreads,
    string GpuName,
    string GpuDriverVersion,
    DateTime? GpuDriverDate,
    double RamGb,
    int RamSpeedMhz,
    int RamRatedSpeedMhz,
    string OsName,
    string OsBuild,
    int CurrentRefreshHz,
    int MaxRefreshHz,
    string Resolution,
    string PowerPlanName);
