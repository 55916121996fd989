using System.Collections;
using System.Globalization;
using System.Text.Json;
using Microsoft.Win32;

namespace AlsaLia.Core.Infrastructure;

/// <summary>Registry access in the 64-bit view, and the text forms backups keep values in.</summary>
public static class Reg
{
    /// <summary>A value and its kind; an absent key or value reads as null. A DWORD reads as int.</summary>
    public static (object? Value, RegistryValueKind Kind) Read(RegistryHive hive, string path, string name)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.OpenSubKey(path);
        // Environment variables stay unexpanded, so a backup restores the value exactly.
        var value = key?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        return value is null ? (null, RegistryValueKind.Unknown) : (value, key!.GetValueKind(name));
    }

    /// <summary>Writes a value, creating its key when missing.</summary>
    public static void Write(RegistryHive hive, string path, string name, object value, RegistryValueKind kind)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.CreateSubKey(path, writable: true) ?? throw new IOException($@"Could not open {root.Name}\{path}");
        key.SetValue(name, value, kind);
    }

    /// <summary>Deletes a value; an absent key or value is left as it is.</summary>
    public static void Delete(RegistryHive hive, string path, string name)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.OpenSubKey(path, writable: true);
        key?.DeleteValue(name, throwOnMissingValue: false);
    }

    private static readonly Dictionary<string, RegistryHive> Hives = new(StringComparer.OrdinalIgnoreCase)
    {
        ["HKLM"] = RegistryHive.LocalMachine,
        ["HKCU"] = RegistryHive.CurrentUser,
        ["HKCR"] = RegistryHive.ClassesRoot,
        ["HKU"] = RegistryHive.Users,
    };

    /// <summary>The backup key of a value, e.g. <c>HKLM|SYSTEM\…|Name</c>.</summary>
    public static string Target(RegistryHive hive, string path, string name) =>
        $"{Hives.First(h => h.Value == hive).Key}|{path}|{name}";

    /// <summary>Inverts <see cref="Target"/>; the value name may itself contain '|'.</summary>
    public static (RegistryHive hive, string path, string name) ParseTarget(string target)
    {
        var parts = target.Split('|', 3);
        if (parts.Length != 3 || !Hives.TryGetValue(parts[0], out var hive))
            throw new FormatException($"Not a registry target: {target}");
        return (hive, parts[1], parts[2]);
    }

    /// <summary>
    /// Whether two values match. Integers match in either width: -1 equals 0xFFFFFFFF, and an int
    /// equals a long of the same value. Arrays match element by element.
    /// </summary>
    public static bool ValueEquals(object current, object desired)
    {
        if (AsLong(current) is long a && AsLong(desired) is long b)
            return a == b || (Fits32(a) && Fits32(b) && unchecked((uint)a == (uint)b));
        return StructuralComparisons.StructuralEqualityComparer.Equals(current, desired);
    }

    private static long? AsLong(object v) => v switch
    {
        int i => i,
        uint u => u,
        long l => l,
        _ => null,
    };

    private static bool Fits32(long v) => v is >= int.MinValue and <= uint.MaxValue;

    /// <summary>Text form of a value for a backup (invariant culture); binary as hex pairs, "03-00-…".</summary>
    public static string Serialize(object value, RegistryValueKind kind) => kind switch
    {
        RegistryValueKind.DWord or RegistryValueKind.QWord => Convert.ToString(value, CultureInfo.InvariantCulture)!,
        RegistryValueKind.String or RegistryValueKind.ExpandString => (string)value,
        RegistryValueKind.MultiString => JsonSerializer.Serialize((string[])value),
        RegistryValueKind.Binary => BitConverter.ToString((byte[])value),
        _ => throw new NotSupportedException($"Registry value kind {kind} can't be backed up."),
    };

    /// <summary>Inverts <see cref="Serialize"/>.</summary>
    public static object Deserialize(string text, RegistryValueKind kind) => kind switch
    {
        RegistryValueKind.DWord => int.Parse(text, CultureInfo.InvariantCulture),
        RegistryValueKind.QWord => long.Parse(text, CultureInfo.InvariantCulture),
        RegistryValueKind.String or RegistryValueKind.ExpandString => text,
        RegistryValueKind.MultiString => JsonSerializer.Deserialize<string[]>(text) ?? [],
        RegistryValueKind.Binary => Convert.FromHexString(text.Replace("-", "")),
        _ => throw new NotSupportedException($"Registry value kind {kind} can't be restored."),
    };
}
