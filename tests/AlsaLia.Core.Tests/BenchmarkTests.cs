/*
 * Checks the frame statistics, the label format and the in-game capture service's input handling
 * against fixed inputs. The statistics test uses a frame list whose figures can be worked out by
 * hand. The CSV test feeds a partial capture to show that parsing leaves an unfinished row for the
 * next chunk.
 */
using AlsaLia.Core.Benchmark;

namespace AlsaLia.Core.Tests;

public class BenchmarkTests
{
    [Fact]
    public void Build_GivesFpsLowsDeviationAndCappedGraph()
    {
        // 990 frames of 10 ms, nine of 20 ms and one 40 ms hitch in the middle.
        var frames = Enumerable.Repeat(10.0, 990).Concat(Enumerable.Repeat(20.0, 9)).ToList();
        // 1000 frames in all: (990×10 + 9×20 + 40) / 1000 gives 10.12 ms, so AvgFps is 1000 /
        // 10.12.
        frames.Insert(500, 40.0);

        var r = BenchmarkStats.Build("Before", DateTimeOffset.Now, frames, 100);

        Assert.Equal(1000 / 10.12, r.AvgFps, 6);
        Assert.Equal(1000 / 22.0, r.OnePercentLowFps, 6);      // slowest 10 frames average 22 ms
        Assert.Equal(25, r.PointOnePercentLowFps, 6);          // slowest frame, 40 ms
        Assert.Equal(10.12, r.FrametimeAvgMs, 6);
        // Population variance: 990×0.12² + 9×9.88² + 29.88² is 1785.6, divided by 1000 frames
        // rather than 999.
        Assert.Equal(Math.Sqrt(1.7856), r.FrametimeStdDevMs, 6);
        Assert.Equal(100, r.FrametimesMs.Count);
        Assert.Equal(40, r.FrametimesMs.Max());                // the hitch survives downsampling
    }

    [Fact]
    public void Labels_RoundTripWithAndWithoutSource()
    {
        Assert.Equal("Before", BenchmarkStats.MakeLabel("Before", null));
        Assert.Equal(("Before", (string?)null), BenchmarkStats.ParseLabel("Before"));
        Assert.Equal("After · cs2", BenchmarkStats.MakeLabel("After", "cs2"));
        Assert.Equal(("After", "cs2"), BenchmarkStats.ParseLabel("After · cs2"));
    }

    [Fact]
    public async Task Capture_RefusesInvalidProcessName()
    {
        // Name validation must run before the availability check, since the tool is missing here
        // too.
        var ex = await Assert.ThrowsAsync<ArgumentException>(() =>
            new PresentMonService().CaptureAsync(@"..\cs2", "Before", TimeSpan.FromSeconds(1)));
        Assert.Equal("That process name is not valid.", ex.Message);
    }

    [Fact]
    public async Task MissingTool_IsReported()
    {
        const string reason = "PresentMon not found. Place PresentMon.exe in the tools folder next to AlsaLia.exe.";
        var service = new PresentMonService();
        Assert.False(service.IsAvailable);
        Assert.Equal(reason, service.UnavailableReason);
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            service.CaptureAsync("cs2", "Before", TimeSpan.FromSeconds(1)));
        Assert.Equal(reason, ex.Message);
    }

    [Fact]
    public void PresentMonCsv_GivesFrameTimes()
    {
        const string csv =
            "Application,ProcessID,SwapChainAddress,PresentRuntime,SyncInterval,PresentFlags,AllowsTearing,PresentMode,CPUStartTime,FrameTime,CPUBusy,DisplayedTime\r\n" +
            "cs2.exe,4242,0x0000020C1F2E3A40,DXGI,0,512,1,Hardware: Independent Flip,0.0000,6.9442,5.1021,6.9000\r\n" +
            "cs2.exe,4242,0x0000020C1F2E3A40,DXGI,0,512,1,Hardware: Independent Flip,6.9442,NA,5.0011,NA\r\n" +
            "cs2.exe,4242,0x0000020C1F2E3A40,DXGI,0,512,1,Hardware: Independent Flip,13.8884,7.25";
        int column = -1;
        var frames = new List<double>();

        // column starts at -1, before any header has been read. ParseCsv finds the FrameTime
        // column from the header, skips the row whose frame time is NA, and returns how many
        // characters it used, so the caller keeps the rest for the next chunk.
        int used = PresentMonService.ParseCsv(csv, ref column, frames);

        Assert.Equal([6.9442], frames);
        Assert.Equal(csv.LastIndexOf('\n') + 1, used); // the unfinished last row waits for more
    }
}
