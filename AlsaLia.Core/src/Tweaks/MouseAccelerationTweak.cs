using Microsoft.Win32;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Tweaks;

/// <summary>Turns off Windows 'Enhance pointer precision' so pointer movement is 1:1, no acceleration. Revert restores mouse settings.</summary>
public sealed class MouseAccelerationTweak : RegistryTweak
{
    const string MousePath = @"Control Panel\Mouse";
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    static extern bool SystemParametersInfo(uint uiAction, uint uiParam, int[] pvParam, uint fWinIni);
    /// <summary>
    /// SPI_SETMOUSE takes three ints: threshold 1, threshold 2, then acceleration; SPIF_SENDCHANGE
    /// broadcasts the change.
    /// </summary>
    const uint SPI_SETMOUSE = 0x0004, SPIF_SENDCHANGE = 0x0002;

    public MouseAccelerationTweak(IBackupStore backups) : base(backups,
        new TweakInfo("gaming.mouse-acceleration-off", "Disable mouse acceleration",
            "Turns off \"Enhance pointer precision\" so the cursor moves the same distance for the same hand movement, which helps muscle memory in shooters.",
            "Consistency of aim, no FPS change",
            TweakCategory.Gaming, RiskLevel.Safe),
        RegistrySetting.String(RegistryHive.CurrentUser, MousePath, "MouseSpeed", "0"),
        RegistrySetting.String(RegistryHive.CurrentUser, MousePath, "MouseThreshold1", "0"),
        RegistrySetting.String(RegistryHive.CurrentUser, MousePath, "MouseThreshold2", "0"))
    { }

    /// <summary>
    /// Runs after both apply and revert, so it reads back whatever is now stored instead of fixed
    /// zeros.
    /// </summary>
    protected override void OnChanged()
    {
        // Push the new settings to running input without a reboot. We never write SPI_SETMOUSESPEED
        // (speed stays untouched) and only refresh thresholds/enhanced pointer precision.
        try
        {
            // The order must match what SPI_SETMOUSE expects; MouseSpeed is the acceleration
            // level, with 0 meaning off.
            var p = new[] { Num("MouseThreshold1"), Num("MouseThreshold2"), Num("MouseSpeed") };
            // The return value is ignored; the registry change still takes effect on next sign-in.
            SystemParametersInfo(SPI_SETMOUSE, 0, p, SPIF_SENDCHANGE);
        }
        catch { }
    }

    internal static int Num(string name)
    {
        var (v, _) = Reg.Read(RegistryHive.CurrentUser, MousePath, name);
        // A missing or non-numeric value reads as 0, which means no acceleration.
        return int.TryParse(v as string, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var x) ? x : 0;
    }
}
