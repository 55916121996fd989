/*
 * Registers the window for Raw Input from top-level generic desktop mice, then records a
 * millisecond timestamp for each WM_INPUT message the window receives. Start must succeed before
 * anything is recorded. Finish unregisters through Dispose and passes the stamps to
 * PollingRateMeter.Compute. The stopwatch starts in the constructor, so stamps count from
 * construction, not from Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using AlsaLia.Core.Input;

namespace AlsaLia.App.Controls;

// Timestamps real mouse input events delivered to the window through
// Raw Input and hands them to the meter.
public sealed class PollingRateSession : IDisposable
{
    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICE
    {
        public ushort UsagePage;
        public ushort Usage;
        public uint Flags;
        public IntPtr Target;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern bool RegisterRawInputDevices(
        [In] RAWINPUTDEVICE[] devices, uint count, uint size);

    // Top-level desktop mice.
    private const ushort PageGenericDesktop = 1;
    private const ushort UsageMouse = 2;

    // RIDEV_INPUTSINK: deliver input to our window even while it is
    // not the active window.
    private const uint RIDEV_INPUTSINK = 0x00000100;
    private const uint RIDEV_REMOVE = 0x00000001;

    private const int WM_INPUT = 0x00FF;

    private readonly HwndSource _source;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    /// <summary>
    /// Preallocated to avoid early regrowth. Hook stops adding at 200,000 entries, so the list can
    /// still grow past this capacity.
    /// </summary>
    private readonly List<double> _stamps = new(capacity: 40_000);
    private bool _registered;

    public PollingRateSession(Window window)
    {
        // The window must already have a presentation source. Otherwise _source is null and Start
        // throws when it reads Handle.
        _source = (HwndSource)PresentationSource.FromVisual(window)!;
    }

    public int EventCount => _stamps.Count;

    public bool Start()
    {
        var device = new RAWINPUTDEVICE
        {
            UsagePage = PageGenericDesktop,
            Usage = UsageMouse,
            Flags = RIDEV_INPUTSINK,
            Target = _source.Handle,
        };
        _registered = RegisterRawInputDevices(
            [device], 1, (uint)Marshal.SizeOf<RAWINPUTDEVICE>());
        // The hook is attached only after registration succeeds, so a failed Start leaves nothing
        // to undo and Dispose returns early.
        if (_registered)
            _source.AddHook(Hook);
        return _registered;
    }

    private IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
        ref bool handled)
    {
        if (msg == WM_INPUT && _stamps.Count < 200_000)
            _stamps.Add(_clock.Elapsed.TotalMilliseconds);
        // handled is left false and zero is returned, so WM_INPUT still reaches the window's other
        // handlers.
        return IntPtr.Zero;
    }

    public PollingRateResult Finish()
    {
        Dispose();
        return PollingRateMeter.Compute(_stamps);
    }

    public void Dispose()
    {
        if (!_registered) return;
        _registered = false;
        _source.RemoveHook(Hook);
        var removal = new RAWINPUTDEVICE
        {
            UsagePage = PageGenericDesktop,
            Usage = UsageMouse,
            Flags = RIDEV_REMOVE,
            Target = IntPtr.Zero,
        };
        RegisterRawInputDevices([removal], 1, (uint)Marshal.SizeOf<RAWINPUTDEVICE>());
    }
}
