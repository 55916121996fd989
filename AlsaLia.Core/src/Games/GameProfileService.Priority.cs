using System.Diagnostics;

namespace AlsaLia.Core.Games;

public sealed partial class GameProfileService
{
    /// <summary>
    /// Sets each game process not yet in handled to High priority (never Realtime) and records it, so a
    /// process is tried once; a refused one is not asked again. Returns how many were raised: 0 when
    /// the game's anti-cheat denies access.
    /// </summary>
    private int RaisePriority(List<Process> processes, HashSet<int> handled)
    {
        int raised = 0;
        foreach (var p in processes)
        {
            try
            {
                if (!handled.Add(p.Id)) continue;
                p.PriorityClass = ProcessPriorityClass.High;
                raised++;
            }
            catch { /* access denied by a protected game, or it exited */ }
        }
        return raised;
    }
}
