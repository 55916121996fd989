/*
 * Outcome of a tweak operation: success flag plus message, with shorthand factories.
 */
namespace AlsaLia.Core.Abstractions;

public sealed record TweakResult(bool Success, string Message)
{
    public static TweakResult Ok(string msg = "Done") => new(true, msg);
    public static TweakResult Fail(string msg) => new(false, msg);
}
