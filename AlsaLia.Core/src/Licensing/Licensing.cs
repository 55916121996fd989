/*
 * Activates, validates and deactivates a license key against Polar's customer-portal license API
 * and keeps the activation encrypted on disk, tied to this device. ActivateAsync, DeactivateAsync
 * and RefreshAsync each take the same one-slot semaphore, so their server exchanges and state
 * changes run one at a time. Activation, and each refresh that keeps a saved activation, starts a
 * timer that calls RefreshAsync again every RecheckInterval. IsPro is worked out from the last
 * successful validation, so outages keep Pro for the offline grace while a 403 from validation
 * clears it. Changes of state are announced through LicenseChanged.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Licensing;

/// <summary>Polar licensing settings.</summary>
public static class PolarConfig
{
    /// <summary>Polar organization id.</summary>
    public const string OrganizationId = "00000000-0000-0000-0000-000000000000";

    /// <summary>The "Manage licence" link.</summary>
    public const string CustomerPortalUrl = "https://polar.sh/alsalia/portal";

    public const bool UseSandbox = false;

    public static string ApiBase => "https://api.polar.sh";

    /// <summary>
    /// This is true only when OrganizationId parses as a Guid. When false, the constructor loads
    /// nothing, activation is refused and a refresh clears any saved activation.
    /// </summary>
    public static bool IsConfigured => Guid.TryParse(OrganizationId, out _);
    public static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(7);   // keep Pro this long offline
    public static readonly TimeSpan RecheckInterval = TimeSpan.FromHours(12);
}

public sealed class LicenseService : ILicenseService, IDisposable
{
    /// <summary>Shown as the masked key while dev Pro is on.</summary>
    public const string DevKey = "ALSALIA-DEV-PRO";

    /// <summary>
    /// This is the persisted activation. DeviceId ties it to one machine, and LastValidatedUtc
    /// drives the offline grace.
    /// </summary>
    private sealed record SavedActivation(string Key, string ActivationId, string DeviceId, DateTime LastValidatedUtc);

    private readonly string _file;
    /// <summary>
    /// One client is shared by every instance for the life of the process, with the 15-second
    /// timeout set in CreateHttp.
    /// </summary>
    private static readonly HttpClient Http = CreateHttp();
    private Timer? _timer;
    private SavedActivation? _saved;
    /// <summary>
    /// This serialises ActivateAsync, DeactivateAsync and RefreshAsync, so their network calls and
    /// writes to _saved and the file do not interleave.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// When set, IsPro is true and MaskedKey shows DevKey, whatever is saved.
    /// </summary>
    private bool _devPro;

    public LicenseService(string dataFolder)
    {
        _file = Path.Combine(dataFolder, "license.dat");
        _saved = PolarConfig.IsConfigured ? Load() : null;
        if (_saved is not null && _saved.DeviceId != DeviceId.Get()) _saved = null; // key moved between PCs
    }

    public event EventHandler? LicenseChanged;
    /// <summary>
    /// A saved activation whose last successful validation is older than OfflineGrace reads as
    /// Free. It is not deleted until a refresh clears it.
    /// </summary>
    public bool IsPro => _devPro || (_saved is not null && IsWithinGrace(_saved));
    public string? MaskedKey => _devPro ? DevKey : (_saved is null ? null : Mask(_saved.Key));
    public DateTime? LastValidatedUtc => _saved?.LastValidatedUtc;

    public async Task<TweakResult> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        var key = (licenseKey ?? "").Trim();
        if (!PolarConfig.IsConfigured)
            return TweakResult.Fail("Pro licenses launch soon");
        // Keys must be 8 to 200 characters after trimming, with no control characters. This check
        // runs before the gate, so rejected input costs no server call.
        if (key.Length is < 8 or > 200 || key.Any(char.IsControl))
            return TweakResult.Fail("This doesn't look like a AlsaLia license key.");

        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Reactivating the same key on the same PC is a no-op success.
            if (_saved is not null && string.Equals(_saved.Key, key, StringComparison.Ordinal))
            {
                // If the stored key still validates, nothing is posted again. A Revoked or Offline
                // answer falls through to a full activation.
                var state = await ValidateAsync(_saved, ct).ConfigureAwait(false);
                if (state == CheckResult.Valid) return TweakResult.Ok("AlsaLia Boost Pro is active on this PC.");
            }

            // conditions.device binds the activation to this machine's DeviceId, and ValidateAsync
            // later sends the same condition.
            var body = new JsonObject
            {
                ["key"] = key,
                ["organization_id"] = PolarConfig.OrganizationId,
                ["label"] = DeviceLabel(),
                ["conditions"] = new JsonObject { ["device"] = DeviceId.Get() },
                ["meta"] = new JsonObject { ["app"] = "AlsaLia Boost" },
            };
            using var resp = await Http.PostAsJsonAsync(
                PolarConfig.ApiBase + "/v1/customer-portal/license-keys/activate", body, ct).ConfigureAwait(false);
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            if (resp.IsSuccessStatusCode)
            {
                using var doc = JsonDocument.Parse(text);
                // GetProperty throws KeyNotFoundException when id is missing, and GetString throws
                // InvalidOperationException when it is not a string. The second handler below
                // catches both.
                var id = doc.RootElement.GetProperty("id").GetString();
                if (string.IsNullOrEmpty(id)) return TweakResult.Fail("The license server sent an unexpected answer.");
                _saved = new SavedActivation(key, id!, DeviceId.Get(), DateTime.UtcNow);
                Save(_saved);
                // StartTimer creates the timer only once, so activating again does not add a
                // second one.
                StartTimer();
                Raise();
                Trace.TraceInformation("License activated on this PC");
                return TweakResult.Ok("AlsaLia Boost Pro activated. Thanks for supporting us!");
            }

            Trace.TraceWarning($"License activation refused: {(int)resp.StatusCode}");
            return resp.StatusCode switch
            {
                HttpStatusCode.NotFound => TweakResult.Fail("This license key was not found. Check that you copied all of it."),
                // 403 mentioning "limit" = the key has reached its activation limit.
                HttpStatusCode.Forbidden => text.Contains("limit", StringComparison.OrdinalIgnoreCase)
                    ? TweakResult.Fail("This key is already active on 2 PCs. Deactivate it in AlsaLia on the other PC, or remove a PC in your AlsaLia account, then try again.")
                    : TweakResult.Fail("This license key has expired or been cancelled."),
                HttpStatusCode.UnprocessableEntity => TweakResult.Fail("This doesn't look like a AlsaLia license key."),
                _ => TweakResult.Fail("The license server had a problem. Try again in a few minutes."),
            };
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
        {
            // Network failures and client timeouts land here. A cancellation requested through ct
            // fails the filter and propagates to the caller.
            Trace.TraceWarning("License activation failed: " + ex.Message);
            return TweakResult.Fail("Could not reach the license server. Check your internet connection.");
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            Trace.TraceWarning("License activation: bad answer: " + ex.Message);
            return TweakResult.Fail("The license server sent an unexpected answer.");
        }
        finally { _gate.Release(); }
    }

    public async Task<TweakResult> DeactivateAsync(CancellationToken ct = default)
    {
        // A dev Pro with nothing saved is removed locally, without contacting the server.
        if (_devPro && _saved is null)
        {
            _devPro = false;
            Raise();
            return TweakResult.Ok("Pro removed from this PC.");
        }
        var s = _saved;
        // With nothing saved there is no activation to release, so the call succeeds without a
        // request.
        if (s is null) return TweakResult.Ok("Pro removed from this PC.");
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var body = new JsonObject
            {
                ["key"] = s.Key,
                ["organization_id"] = PolarConfig.OrganizationId,
                ["activation_id"] = s.ActivationId,
            };
            using var resp = await Http.PostAsJsonAsync(
                PolarConfig.ApiBase + "/v1/customer-portal/license-keys/deactivate", body, ct).ConfigureAwait(false);
            // 404 = already removed elsewhere -- local state is what matters.
            if (!resp.IsSuccessStatusCode && resp.StatusCode != HttpStatusCode.NotFound)
                return TweakResult.Fail("The license server had a problem. Try again in a few minutes.");
            // Clear deletes the file, stops the timer and raises LicenseChanged.
            Clear();
            Trace.TraceInformation("License deactivated on this PC");
            return TweakResult.Ok("Pro removed from this PC. You can now use the key on another PC.");
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
        {
            return TweakResult.Fail("Could not reach the license server. Check your internet connection.");
        }
        finally { _gate.Release(); }
    }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // before captures IsPro, so the event at the end is raised only when this refresh
            // changes it.
            var before = IsPro;
            _saved ??= Load();   // a separate instance may have persisted its own activation
            if (_saved is not null)
            {
                // An activation saved for another device, or one held while licensing is
                // unconfigured, is dropped without asking the server.
                if (!PolarConfig.IsConfigured || _saved.DeviceId != DeviceId.Get())
                    Clear();
                else
                {
                    // Only Revoked clears. Offline keeps the activation, so IsPro falls back to
                    // the grace window. Valid has already refreshed the timestamp inside
                    // ValidateAsync.
                    if (await ValidateAsync(_saved, ct).ConfigureAwait(false) == CheckResult.Revoked)
                    {
                        Trace.TraceInformation("License no longer valid (revoked, expired or moved); back to Free");
                        Clear();
                    }
                    // The timer keeps running after an Offline answer, so the check is retried
                    // every RecheckInterval until the server answers.
                    StartTimer();
                }
            }
            if (before != IsPro) Raise();
        }
        catch (Exception ex) { Trace.TraceWarning("License refresh failed: " + ex.Message); }
        finally { _gate.Release(); }
    }

    private enum CheckResult { Valid, Revoked, Offline }

    private async Task<CheckResult> ValidateAsync(SavedActivation s, CancellationToken ct)
    {
        try
        {
            var body = new JsonObject
            {
                ["key"] = s.Key,
                ["organization_id"] = PolarConfig.OrganizationId,
                ["activation_id"] = s.ActivationId,
                ["conditions"] = new JsonObject { ["device"] = DeviceId.Get() },
            };
            using var resp = await Http.PostAsJsonAsync(
                PolarConfig.ApiBase + "/v1/customer-portal/license-keys/validate", body, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode)
            {
                // Movement, cancellation or expiry is a definite answer; anything else counts as
                // offline and keeps Pro until the offline grace runs out.
                Trace.TraceWarning($"License validation refused: {(int)resp.StatusCode}");
                // Only 403 counts as Revoked. For example, a 500 or 429 is Offline and leaves
                // LastValidatedUtc unchanged.
                return resp.StatusCode == HttpStatusCode.Forbidden ? CheckResult.Revoked : CheckResult.Offline;
            }
            var text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var now = DateTime.UtcNow;
            // A success stamps the current UTC time and saves it, which restarts the seven-day
            // grace window.
            _saved = s with { LastValidatedUtc = now };
            Save(_saved);
            return CheckResult.Valid;
        }
        catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
        {
            Trace.TraceInformation("License validation offline; keeping Pro within the grace period");
            return CheckResult.Offline;   // keep Pro through the grace window
        }
    }

    private static bool IsWithinGrace(SavedActivation s)
    {
        var now = DateTime.UtcNow;
        // Refuse a last validation far in the future, so moving the system clock cannot
        // stretch an old Pro session.
        if (s.LastValidatedUtc > now.AddMinutes(10)) return false;
        // For example, a validation 6 days 23 hours ago still counts as Pro, and one exactly 7
        // days ago does not. The device id must also still match.
        return now - s.LastValidatedUtc < PolarConfig.OfflineGrace && s.DeviceId == DeviceId.Get();
    }

    private void StartTimer()
    {
        // The callback starts RefreshAsync without awaiting it, first after one interval and then
        // every interval.
        _timer ??= new Timer(_ => _ = RefreshAsync(), null, PolarConfig.RecheckInterval, PolarConfig.RecheckInterval);
    }

    private void Clear()
    {
        _saved = null;
        _timer?.Dispose(); _timer = null;
        // A failed delete is only logged. The in-memory state is already Free, but a later
        // RefreshAsync or a new instance could load the file again.
        try { if (File.Exists(_file)) File.Delete(_file); }
        catch (Exception ex) { Trace.TraceWarning("Could not delete license file: " + ex.Message); }
        Raise();
    }

    private void Raise() => LicenseChanged?.Invoke(this, EventArgs.Empty);

    private static string DeviceLabel()
    {
        // Human-recognisable label for the Polar dashboard.
        var machine = Environment.MachineName;
        if (machine.Length > 40) machine = machine[..40];
        // This takes the first 6 characters of the device id, so DeviceId.Get() must return at
        // least 6 characters or the range throws.
        return $"{machine} ({DeviceId.Get()[..6]})";
    }

    /// <summary>First few characters + 4 dots + last 4, or all dots for keys of 8 characters
    /// or fewer.</summary>
    private static string Mask(string key)
    {
        if (key.Length <= 8) return new string('•', key.Length);
        // For example, a 24-character key keeps min(6, 8) = 6 leading characters, then four dots
        // and its last 4. A 12-character key keeps only 4 leading characters.
        var head = key[..Math.Min(6, key.Length / 3)];
        return head + "••••" + key[^4..];
    }

    /// <summary>
    /// The device id is mixed into the DPAPI entropy, so a file copied from another machine, or
    /// read after the device id changes, fails to decrypt and Load returns null.
    /// </summary>
    private static byte[] Entropy => Encoding.UTF8.GetBytes("AlsaLia.License|" + DeviceId.Get());

    private void Save(SavedActivation s)
    {
        try
        {
            var plain = JsonSerializer.SerializeToUtf8Bytes(s);
            var cipher = ProtectedData.Protect(plain, Entropy, DataProtectionScope.LocalMachine);
            var tmp = _file + ".tmp";
            // Writing to a .tmp file and then moving it over the target keeps a half-written file
            // from replacing a good one.
            File.WriteAllBytes(tmp, cipher);
            File.Move(tmp, _file, overwrite: true);
        }
        catch (Exception ex) { Trace.TraceWarning("Could not save license: " + ex.Message); }
    }

    private SavedActivation? Load()
    {
        try
        {
            if (!File.Exists(_file)) return null;
            var plain = ProtectedData.Unprotect(File.ReadAllBytes(_file), Entropy, DataProtectionScope.LocalMachine);
            var a = JsonSerializer.Deserialize<SavedActivation>(plain);
            // A decrypted record with an empty key or activation id is treated as no activation.
            return a is { Key.Length: > 0, ActivationId.Length: > 0 } ? a : null;
        }
        catch (Exception ex)
        {
            // Any failure, including missing decryption rights, bad JSON or I/O, is logged and
            // reads as no activation instead of throwing.
            Trace.TraceWarning("Saved license could not be read: " + ex.Message);
            return null;
        }
    }

    public void Dispose()
    {
        // Http is static and shared, so it is not disposed here.
        _timer?.Dispose();
        _gate.Dispose();
    }

    private static HttpClient CreateHttp()
    {
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("AlsaLiaBoost/0.4");
        return http;
    }
}
