using System.Security;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Infrastructure;

/// <summary>Turns exceptions into the failed results the UI shows.</summary>
public static class Errors
{
    /// <summary>
    /// Access errors, cancellation and I/O errors get a fixed wording; any other exception passes
    /// its own message through.
    /// </summary>
    public static TweakResult ToResult(Exception ex) => TweakResult.Fail(ex switch
    {
        UnauthorizedAccessException or SecurityException => "Needs administrator rights",
        OperationCanceledException => "Cancelled",
        IOException => "File or registry error: " + ex.Message,
        _ => ex.Message,
    });
}
