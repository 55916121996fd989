namespace AlsaLia.Core.Abstractions;

/// <summary>What a tweak's detection found on this PC.</summary>
public enum TweakState
{
    Unknown = 0,
    Applied,
    NotApplied,
    NotSupported,
    Mismatch,
}

/// <summary>Declaration order is the order the Optimize page shows the groups in.</summary>
public enum TweakCategory
{
    Power,
    Gaming,
    Graphics,
    Startup,
    Network,
    Privacy,
}

/// <summary>Ascending order of risk: Safe (green), Advanced (yellow), Expert.</summary>
public enum RiskLevel
{
    Safe,
    Advanced,
    Expert,
}

/// <summary>The player's answer to "boost now?".</summary>
public enum BoostDecision
{
    Yes,
    No,
    Always,
    Never,
}

/// <summary>Where a startup entry is registered.</summary>
public enum StartupSource
{
    HkcuRun,
    HklmRun,
    HklmRunWow6432,
    UserStartupFolder,
    CommonStartupFolder,
}

/// <summary>How carefully a startup entry must be handled: None, Warn (ask first) or Blocked.</summary>
public enum StartupProtection
{
    None = 0,
    Warn,
    Blocked,
}
