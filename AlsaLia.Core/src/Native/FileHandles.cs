using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace AlsaLia.Core.Native;

/// <summary>
/// One handle per file or folder for the cleaner's race-free delete: it is opened without following
/// reparse points, and every check and the delete itself go through that handle, never the path.
/// </summary>
internal static class FileHandles
{
    private const uint Delete = 0x00010000, ReadAttributes = 0x0080;
    private const uint OpenReparsePoint = 0x00200000, BackupSemantics = 0x02000000;
    private const int FileBasicInfo = 0, FileStandardInfo = 1, FileDispositionInfo = 4;

    [StructLayout(LayoutKind.Sequential)]
    private struct BasicInfo { public long CreationTime, LastAccessTime, LastWriteTime, ChangeTime; public uint FileAttributes; }

    [StructLayout(LayoutKind.Sequential)]
    private struct StandardInfo { public long AllocationSize, EndOfFile; public uint NumberOfLinks; public byte DeletePending, Directory; }

    [StructLayout(LayoutKind.Sequential)]
    private struct DispositionInfo { [MarshalAs(UnmanagedType.U1)] public bool DeleteFile; }

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFileW(string name, uint access, FileShare share, IntPtr security,
        FileMode mode, uint flags, IntPtr template);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetFileInformationByHandleEx(SafeFileHandle h, int infoClass, out BasicInfo info, uint size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GetFileInformationByHandleEx(SafeFileHandle h, int infoClass, out StandardInfo info, uint size);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetFileInformationByHandle(SafeFileHandle h, int infoClass, ref DispositionInfo info, uint size);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetFinalPathNameByHandleW(SafeFileHandle h, [Out] char[] path, uint length, uint flags);

    /// <summary>Opens the object itself (a link stays a link); the handle is invalid when it cannot be opened.</summary>
    public static SafeFileHandle Open(string path, bool forDelete) =>
        CreateFileW(path, ReadAttributes | (forDelete ? Delete : 0), FileShare.ReadWrite | FileShare.Delete,
            IntPtr.Zero, FileMode.Open, OpenReparsePoint | BackupSemantics, IntPtr.Zero);

    public static uint? GetAttributes(SafeFileHandle h) => Basic(h)?.FileAttributes;

    /// <summary>Creation and last-write time in UTC.</summary>
    public static (DateTime creation, DateTime lastWrite)? GetTimes(SafeFileHandle h) =>
        Basic(h) is { } b ? (DateTime.FromFileTimeUtc(b.CreationTime), DateTime.FromFileTimeUtc(b.LastWriteTime)) : null;

    /// <summary>File size and number of hard links.</summary>
    public static (long eof, uint links)? GetStandard(SafeFileHandle h) =>
        GetFileInformationByHandleEx(h, FileStandardInfo, out StandardInfo s, (uint)Marshal.SizeOf<StandardInfo>())
            ? (s.EndOfFile, s.NumberOfLinks) : null;

    /// <summary>The path the handle really points at, in "\\?\C:\…" form.</summary>
    public static string? GetFinalPath(SafeFileHandle h)
    {
        var buffer = new char[512];
        uint n = GetFinalPathNameByHandleW(h, buffer, (uint)buffer.Length, 0);
        // A result longer than the buffer is the size needed, including the terminating null.
        if (n >= buffer.Length)
        {
            buffer = new char[n];
            n = GetFinalPathNameByHandleW(h, buffer, (uint)buffer.Length, 0);
        }
        return n == 0 || n >= buffer.Length ? null : new string(buffer, 0, (int)n);
    }

    /// <summary>Marks the object for deletion; it goes when the handle is closed.</summary>
    public static void DeleteByHandle(SafeFileHandle h)
    {
        var info = new DispositionInfo { DeleteFile = true };
        if (!SetFileInformationByHandle(h, FileDispositionInfo, ref info, (uint)Marshal.SizeOf<DispositionInfo>()))
            throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    private static BasicInfo? Basic(SafeFileHandle h) =>
        GetFileInformationByHandleEx(h, FileBasicInfo, out BasicInfo b, (uint)Marshal.SizeOf<BasicInfo>()) ? b : null;
}
