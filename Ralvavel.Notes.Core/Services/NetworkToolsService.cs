/*
 * Runs network diagnostics (ping, DNS and MX lookup, reverse lookup, TCP port check, trace route,
 * packet-loss sampling and Wi-Fi scanning) and formats each result as a plain-text report or a
 * WifiScanResult. Ping, DNS and port checks call .NET networking APIs directly. MX lookup, trace
 * route and Wi-Fi scans launch an external command through RunCommandAsync, which captures output,
 * enforces a timeout and turns a missing executable into a "not available on this device" message.
 * Commands that embed a user target first pass it through IsValidCommandTarget. Wi-Fi output goes
 * to a parser chosen by operating system, which yields WifiNetworkScanEntry items.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

/// <summary>
/// Holds no instance state; each public method creates its own Ping, TcpClient or process, and only
/// the static airport regex is shared between calls.
/// </summary>
public sealed class NetworkToolsService
{
    /// <summary>
    /// Sends one echo request with a 4000 ms timeout. Exceptions from SendPingAsync are not caught
    /// here and reach the caller.
    /// </summary>
    public async Task<string> PingAsync(string target, CancellationToken cancellationToken = default)
    {
        using var ping = new Ping();
        var reply = await ping.SendPingAsync(target, 4000);
        var builder = new StringBuilder();
        builder.AppendLine("Ping");
        builder.AppendLine($"Target: {target}");
        builder.AppendLine($"Status: {reply.Status}");

        // The address line is printed only when the reply carries one.
        if (reply.Address is not null)
        {
            builder.AppendLine($"Address: {reply.Address}");
        }

        if (reply.Status == IPStatus.Success)
        {
            builder.AppendLine($"Roundtrip: {reply.RoundtripTime} ms");
            // When Options is null, TTL reads "Unavailable"; invariant culture keeps the number
            // format independent of the user's locale.
            builder.AppendLine($"TTL: {reply.Options?.Ttl.ToString(CultureInfo.InvariantCulture) ?? "Unavailable"}");
        }

        // TrimEnd drops the newline left by the last AppendLine, so callers get a report with no
        // trailing blank line.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Resolves the target and lists its addresses grouped into IPv4 and IPv6 sections. Addresses
    /// of any other family are not shown.
    /// </summary>
    public async Task<string> LookupDnsAsync(string target, CancellationToken cancellationToken = default)
    {
        var addresses = await Dns.GetHostAddressesAsync(target, cancellationToken);
        var builder = new StringBuilder();
        builder.AppendLine("DNS Lookup");
        builder.AppendLine($"Target: {target}");

        // An empty result ends the report early with one message instead of two "None" sections.
        if (addresses.Length == 0)
        {
            builder.AppendLine();
            builder.AppendLine("No addresses were returned.");
            return builder.ToString().TrimEnd();
        }

        // Keeps resolver order and lists a repeated address once.
        var ipv4 = addresses
            .Where(address => address.AddressFamily == AddressFamily.InterNetwork)
            .Select(address => address.ToString())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var ipv6 = addresses
            .Where(address => address.AddressFamily == AddressFamily.InterNetworkV6)
            .Select(address => address.ToString())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Both sections are printed even when one family is missing, using "- None" as a
        // placeholder.
        builder.AppendLine();
        builder.AppendLine("IPv4:");
        if (ipv4.Count == 0)
        {
            builder.AppendLine("- None");
        }
        else
        {
            foreach (var address in ipv4)
            {
                builder.AppendLine($"- {address}");
            }
        }

        builder.AppendLine();
        builder.AppendLine("IPv6:");
        if (ipv6.Count == 0)
        {
            builder.AppendLine("- None");
        }
        else
        {
            foreach (var address in ipv6)
            {
                builder.AppendLine($"- {address}");
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Runs nslookup with -type=mx and a 15000 ms limit. The report header is produced whether or
    /// not the target passes validation.
    /// </summary>
    public async Task<string> LookupMxAsync(string target, CancellationToken cancellationToken = default)
    {
        // The target is interpolated into the argument string, so it is validated before any
        // process starts; an invalid target yields a message instead of command output.
        var output = IsValidCommandTarget(target)
            ? await RunCommandAsync("nslookup", $"-type=mx {target}", 15000, cancellationToken)
            : "Invalid host name or IP address.";
        return $"MX Lookup{Environment.NewLine}Target: {target}{Environment.NewLine}{Environment.NewLine}{output}";
    }

    /// <summary>
    /// Accepts an IP literal or a host name; a name is first resolved forward and the first IPv4 or
    /// IPv6 result is then looked up in reverse.
    /// </summary>
    public async Task<string> ReverseLookupAsync(string target, CancellationToken cancellationToken = default)
    {
        if (!IPAddress.TryParse(target, out var address))
        {
            var addresses = await Dns.GetHostAddressesAsync(target, cancellationToken);
            // Takes the first qualifying address in resolver order, and throws
            // InvalidOperationException when the name resolves to none.
            address = addresses.FirstOrDefault(candidate => candidate.AddressFamily is AddressFamily.InterNetwork or AddressFamily.InterNetworkV6)
                ?? throw new InvalidOperationException("No IP address was found for the target.");
        }

        // Passing an IPAddress makes GetHostEntryAsync perform a reverse lookup of that address
        // rather than a name lookup.
        var hostEntry = await Dns.GetHostEntryAsync(address);
        var builder = new StringBuilder();
        builder.AppendLine("Reverse Lookup");
        builder.AppendLine($"Target: {target}");
        builder.AppendLine($"Address: {address}");
        builder.AppendLine($"Host name: {hostEntry.HostName}");

        // The Aliases section is left out entirely when the host entry has none.
        if (hostEntry.Aliases.Length > 0)
        {
            builder.AppendLine("Aliases:");
            foreach (var alias in hostEntry.Aliases)
            {
                builder.AppendLine($"- {alias}");
            }
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Reports "Open" only when a TCP connection completes within 5 seconds. A failed connection
    /// surfaces as an exception instead of a status line.
    /// </summary>
    public async Task<string> CheckPortAsync(string target, int port, CancellationToken cancellationToken = default)
    {
        using var client = new TcpClient();
        var connectTask = client.ConnectAsync(target, port);
        // Races the connect against a 5 second delay. If the delay wins, the socket is disposed
        // with the connect still pending; a cancelled delay is reported as cancellation.
        var completedTask = await Task.WhenAny(connectTask, Task.Delay(5000, cancellationToken));

        if (completedTask != connectTask)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return $"TCP Port Check{Environment.NewLine}Target: {target}:{port}{Environment.NewLine}Status: Timed out after 5 seconds.";
        }

        // The connect task has already finished; awaiting it rethrows its failure, for example a
        // refused connection, rather than reporting the port as open.
        await connectTask;
        return $"TCP Port Check{Environment.NewLine}Target: {target}:{port}{Environment.NewLine}Status: Open";
    }

    /// <summary>
    /// Uses tracert on Windows and traceroute elsewhere; -d and -n both turn off reverse name
    /// resolution of each hop. The command is allowed 30000 ms.
    /// </summary>
    public async Task<string> TraceRouteAsync(string target, CancellationToken cancellationToken = default)
    {
        var fileName = OperatingSystem.IsWindows() ? "tracert" : "traceroute";
        var arguments = OperatingSystem.IsWindows() ? $"-d {target}" : $"-n {target}";
        var output = IsValidCommandTarget(target)
            ? await RunCommandAsync(fileName, arguments, 30000, cancellationToken)
            : "Invalid host name or IP address.";
        return $"Trace Route{Environment.NewLine}Target: {target}{Environment.NewLine}{Environment.NewLine}{output}";
    }

    /// <summary>
    /// Sends 10 sequential pings with a 1500 ms timeout each, reusing one Ping instance, because
    /// each send is awaited before the next starts. A non-success status or a PingException counts
    /// as lost; other exceptions propagate.
    /// </summary>
    public async Task<string> DetectPacketLossAsync(string target, CancellationToken cancellationToken = default)
    {
        const int sampleCount = 10;
        using var ping = new Ping();
        var successfulRoundTrips = new List<long>();
        var sampleLines = new List<string>();
        var lostCount = 0;

        for (var attempt = 1; attempt <= sampleCount; attempt++)
        {
            // Cancellation is checked between samples, so a request already in flight finishes
            // before it is noticed.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var reply = await ping.SendPingAsync(target, 1500);
                if (reply.Status == IPStatus.Success)
                {
                    successfulRoundTrips.Add(reply.RoundtripTime);
                    sampleLines.Add($"{attempt}. Reply from {reply.Address}: {reply.RoundtripTime} ms");
                    continue;
                }

                lostCount++;
                sampleLines.Add($"{attempt}. Lost ({reply.Status})");
            }
            catch (PingException exception)
            {
                lostCount++;
                // Prefers the inner exception's message, since PingException wraps the underlying
                // cause.
                sampleLines.Add($"{attempt}. Lost ({exception.InnerException?.Message ?? exception.Message})");
            }
        }

        // Example: 3 lost of 10 gives Received 7 and "Packet loss: 30%". The 0.## format prints at
        // most two decimals, so 1 lost of 3 would show 33.33.
        var receivedCount = sampleCount - lostCount;
        var packetLossPercent = sampleCount == 0 ? 0 : (lostCount * 100.0) / sampleCount;
        var builder = new StringBuilder();
        builder.AppendLine("Packet Loss Detector");
        builder.AppendLine($"Target: {target}");
        builder.AppendLine($"Sent: {sampleCount}");
        builder.AppendLine($"Received: {receivedCount}");
        builder.AppendLine($"Lost: {lostCount}");
        builder.AppendLine($"Packet loss: {packetLossPercent:0.##}%");

        // Statistics cover only successful replies. Replies of 10, 20 and 31 ms give min 10, max
        // 31 and average 20.33.
        if (successfulRoundTrips.Count > 0)
        {
            builder.AppendLine($"Min roundtrip: {successfulRoundTrips.Min()} ms");
            builder.AppendLine($"Max roundtrip: {successfulRoundTrips.Max()} ms");
            builder.AppendLine($"Average roundtrip: {successfulRoundTrips.Average():0.##} ms");
        }
        else
        {
            builder.AppendLine("Roundtrip data: no successful replies");
        }

        builder.AppendLine();
        builder.AppendLine("Samples:");
        foreach (var sampleLine in sampleLines)
        {
            builder.AppendLine(sampleLine);
        }

        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Picks a scanner by operating system, runs it with a 15000 ms limit and parses its output
    /// into entries. ScannedUtc is captured before the command runs. The location text is the same
    /// "not available" message in every branch.
    /// </summary>
    public async Task<WifiScanResult> ScanWifiAsync(CancellationToken cancellationToken = default)
    {
        var scannedUtc = DateTimeOffset.UtcNow;
        string scannerSource;
        string output;

        if (OperatingSystem.IsWindows())
        {
            scannerSource = "Windows Wi-Fi scan via netsh";
            output = await RunCommandAsync("netsh", "wlan show networks mode=bssid", 15000, cancellationToken);
            return new WifiScanResult
            {
                ScannedUtc = scannedUtc,
                Networks = ParseWindowsWifiNetworks(output),
                ScannerDetails = BuildWifiScannerDetails(scannerSource, output),
                LocationDetails = "GPS location was not available for this scan.",
            };
        }

        if (OperatingSystem.IsLinux())
        {
            scannerSource = "Linux Wi-Fi scan via nmcli";
            // The nmcli field order SSID, BSSID, SIGNAL, CHAN, SECURITY and the "|" separator
            // match the indices ParseLinuxWifiNetworks reads.
            output = await RunCommandAsync("nmcli", "--terse --escape no --fields SSID,BSSID,SIGNAL,CHAN,SECURITY --separator \"|\" device wifi list", 15000, cancellationToken);
            return new WifiScanResult
            {
                ScannedUtc = scannedUtc,
                Networks = ParseLinuxWifiNetworks(output),
                ScannerDetails = BuildWifiScannerDetails(scannerSource, output),
                LocationDetails = "GPS location was not available for this scan.",
            };
        }

        if (OperatingSystem.IsMacOS())
        {
            scannerSource = "macOS Wi-Fi scan via airport";
            output = await RunCommandAsync("/System/Library/PrivateFrameworks/Apple80211.framework/Versions/Current/Resources/airport", "-s", 15000, cancellationToken);
            return new WifiScanResult
            {
                ScannedUtc = scannedUtc,
                Networks = ParseMacWifiNetworks(output),
                ScannerDetails = BuildWifiScannerDetails(scannerSource, output),
                LocationDetails = "GPS location was not available for this scan.",
            };
        }

        // On other platforms Networks is left at WifiScanResult's default and no command runs.
        return new WifiScanResult
        {
            ScannedUtc = scannedUtc,
            ScannerDetails = "Wi-Fi scanning is not supported on this device platform.",
            LocationDetails = "GPS location was not available for this scan.",
        };
    }

    /// <summary>
    /// The lazy ssid group takes everything before the first MAC-shaped token, so SSIDs containing
    /// spaces survive. Then come RSSI, channel, two skipped columns and the rest as security.
    /// Example: "Cafe Net 00:11:22:33:44:55 -60 6 Y US WPA2(PSK/AES/AES)" gives ssid "Cafe Net",
    /// rssi -60, channel "6" and security "WPA2(PSK/AES/AES)".
    /// </summary>
    private static readonly Regex AirportLineRegex = new(
        @"^(?<ssid>.*?)\s+(?<bssid>(?:[0-9A-Fa-f]{2}:){5}[0-9A-Fa-f]{2})\s+(?<rssi>-?\d+)\s+(?<channel>\S+)\s+\S+\s+\S+\s+(?<security>.+)$",
        RegexOptions.Compiled);

    /// <summary>
    /// Walks netsh output as a small state machine. An SSID line opens a group and resets its
    /// security. Each BSSID line in the group becomes one entry that inherits the group's SSID and
    /// security. Signal and Channel lines fill the most recent BSSID entry.
    /// </summary>
    private static List<WifiNetworkScanEntry> ParseWindowsWifiNetworks(string output)
    {
        var networks = new List<WifiNetworkScanEntry>();
        WifiNetworkBuilder? currentNetwork = null;
        var currentSsid = string.Empty;
        var authentication = string.Empty;
        var encryption = string.Empty;

        foreach (var rawLine in output.Split(["\r\n", "\n"], StringSplitOptions.None))
        {
            var line = rawLine.Trim();
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The pattern is anchored at the line start, so "BSSID 1 : ..." never matches the SSID
            // label. A new SSID flushes any pending entry from the previous group.
            if (TryGetIndexedLabelValue(line, "SSID", out var ssidValue))
            {
                FinalizeCurrentNetwork(currentNetwork, networks);
                currentNetwork = null;
                currentSsid = ssidValue;
                authentication = string.Empty;
                encryption = string.Empty;
                continue;
            }

            // Authentication and Encryption normally come before the BSSID lines, so new entries
            // pick them up at creation; updating the current entry also covers them arriving
            // later.
            if (TryGetLabelValue(line, "Authentication", out var authenticationValue))
            {
                authentication = authenticationValue;
                if (currentNetwork is not null)
                {
                    currentNetwork.Security = BuildSecurityText(authentication, encryption);
                }

                continue;
            }

            if (TryGetLabelValue(line, "Encryption", out var encryptionValue))
            {
                encryption = encryptionValue;
                if (currentNetwork is not null)
                {
                    currentNetwork.Security = BuildSecurityText(authentication, encryption);
                }

                continue;
            }

            if (TryGetIndexedLabelValue(line, "BSSID", out var bssidValue))
            {
                FinalizeCurrentNetwork(currentNetwork, networks);
                currentNetwork = new WifiNetworkBuilder
                {
                    Ssid = currentSsid,
                    Bssid = bssidValue,
                    Security = BuildSecurityText(authentication, encryption),
                };
                continue;
            }

            // Other lines seen before the first BSSID, such as group-level fields, are ignored.
            if (currentNetwork is null)
            {
                continue;
            }

            // "Signal : 84%" sets 84. The channel is kept as text.
            if (TryGetLabelValue(line, "Signal", out var signalValue))
            {
                currentNetwork.SignalStrengthPercent = ParsePercent(signalValue);
            }
            else if (TryGetLabelValue(line, "Channel", out var channelValue))
            {
                currentNetwork.Channel = channelValue;
            }
        }

        // The last network has no following SSID line to flush it, so it is added here.
        FinalizeCurrentNetwork(currentNetwork, networks);
        return networks;
    }

    /// <summary>
    /// Expects one network per line in the form SSID|BSSID|SIGNAL|CHAN|SECURITY, e.g.
    /// "Home|AA:BB:CC:DD:EE:FF|72|11|WPA2" gives signal 72. Lines with fewer than five fields, such
    /// as command error text, are dropped.
    /// </summary>
    private static List<WifiNetworkScanEntry> ParseLinuxWifiNetworks(string output)
    {
        var networks = new List<WifiNetworkScanEntry>();

        foreach (var rawLine in output.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries))
        {
            var line = rawLine.Trim();
            // Skips the message RunCommandAsync returns when nmcli cannot be started.
            if (string.IsNullOrWhiteSpace(line)
                || line.Contains("not available on this device", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var parts = line.Split('|');
            if (parts.Length < 5)
            {
                continue;
            }

            networks.Add(new WifiNetworkScanEntry
            {
                Ssid = parts[0].Trim(),
                Bssid = parts[1].Trim(),
                SignalStrengthPercent = ParseNullableInt(parts[2]),
                Channel = parts[3].Trim(),
                Security = NormalizeWifiText(parts[4]),
            });
        }

        return networks;
    }

    /// <summary>
    /// Parses airport's column layout line by line, skipping the header and the missing-tool
    /// message; lines the regex does not match are dropped.
    /// </summary>
    private static List<WifiNetworkScanEntry> ParseMacWifiNetworks(string output)
    {
        var networks = new List<WifiNetworkScanEntry>();

        foreach (var rawLine in output.Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries))
        {
            // Only the end is trimmed, so leading column padding stays in the ssid group and is
            // trimmed there.
            var line = rawLine.TrimEnd();
            if (string.IsNullOrWhiteSpace(line)
                || line.Contains("SSID BSSID", StringComparison.OrdinalIgnoreCase)
                || line.Contains("not available on this device", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var match = AirportLineRegex.Match(line);
            if (!match.Success)
            {
                continue;
            }

            networks.Add(new WifiNetworkScanEntry
            {
                Ssid = match.Groups["ssid"].Value.Trim(),
                Bssid = match.Groups["bssid"].Value.Trim(),
                SignalStrengthPercent = ConvertRssiToPercent(ParseNullableInt(match.Groups["rssi"].Value)),
                Channel = match.Groups["channel"].Value.Trim(),
                Security = NormalizeWifiText(match.Groups["security"].Value),
            });
        }

        return networks;
    }

    /// <summary>
    /// Copies a builder into a result entry. Nothing is added for a null builder, or when both SSID
    /// and BSSID are blank. Blank security becomes "Unavailable", and signal stays null if no
    /// Signal line arrived.
    /// </summary>
    private static void FinalizeCurrentNetwork(WifiNetworkBuilder? currentNetwork, ICollection<WifiNetworkScanEntry> networks)
    {
        if (currentNetwork is null || (string.IsNullOrWhiteSpace(currentNetwork.Bssid) && string.IsNullOrWhiteSpace(currentNetwork.Ssid)))
        {
            return;
        }

        networks.Add(new WifiNetworkScanEntry
        {
            Ssid = currentNetwork.Ssid,
            Bssid = currentNetwork.Bssid,
            SignalStrengthPercent = currentNetwork.SignalStrengthPercent,
            Channel = currentNetwork.Channel,
            Security = NormalizeWifiText(currentNetwork.Security),
        });
    }

    /// <summary>
    /// Returns the scanner source plus the first non-blank output line. Example: output starting
    /// "Interface name : Wi-Fi" gives "Windows Wi-Fi scan via netsh. Interface name : Wi-Fi". When
    /// the tool was missing, that message is returned on its own.
    /// </summary>
    private static string BuildWifiScannerDetails(string scannerSource, string output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return scannerSource + " completed with no output.";
        }

        var trimmed = output.Trim();
        if (trimmed.Contains("not available on this device", StringComparison.OrdinalIgnoreCase))
        {
            return trimmed;
        }

        var firstMeaningfulLine = trimmed
            .Split(["\r\n", "\n"], StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .FirstOrDefault(line => !string.IsNullOrWhiteSpace(line));

        return string.IsNullOrWhiteSpace(firstMeaningfulLine)
            ? scannerSource
            : scannerSource + ". " + firstMeaningfulLine;
    }

    /// <summary>
    /// Matches "LABEL number : value", ignoring case. Only the first colon after the number
    /// separates the value, so "BSSID 1 : aa:bb:cc:dd:ee:ff" yields the full MAC address.
    /// </summary>
    private static bool TryGetIndexedLabelValue(string line, string label, out string value)
    {
        var match = Regex.Match(line, "^" + Regex.Escape(label) + @"\s+\d+\s*:\s*(.*)$", RegexOptions.IgnoreCase);
        value = match.Success ? match.Groups[1].Value.Trim() : string.Empty;
        return match.Success;
    }

    /// <summary>
    /// The value is everything after the first colon, trimmed, e.g. "Channel : 6" gives "6". A
    /// failed match sets an empty value.
    /// </summary>
    private static bool TryGetLabelValue(string line, string label, out string value)
    {
        // netsh pads labels with any number of spaces before the colon, as in
        // "Authentication          : WPA2-Personal". "Signal" does not match "Signal strength :".
        var match = Regex.Match(line, "^" + Regex.Escape(label) + @"\s*:(.*)$", RegexOptions.IgnoreCase);
        value = match.Success ? match.Groups[1].Value.Trim() : string.Empty;
        return match.Success;
    }

    /// <summary>
    /// Takes the first run of digits followed by %, so "84%" gives 84. Text without a percent sign
    /// gives null.
    /// </summary>
    private static int? ParsePercent(string text)
    {
        var match = Regex.Match(text, @"(?<percent>\d+)%");
        return match.Success ? ParseNullableInt(match.Groups["percent"].Value) : null;
    }

    /// <summary>
    /// Uses invariant culture with Integer style, which allows a leading sign and surrounding
    /// whitespace. Null, non-numeric or out-of-range text gives null.
    /// </summary>
    private static int? ParseNullableInt(string value)
    {
        return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// Maps dBm linearly so that -100 maps to 0 and -50 maps to 100. Example: -60 gives 2 * 40 =
    /// 80. Anything stronger than -50 clamps to 100 and anything weaker than -100 clamps to 0.
    /// </summary>
    private static int? ConvertRssiToPercent(int? rssi)
    {
        if (!rssi.HasValue)
        {
            return null;
        }

        return Math.Clamp(2 * (rssi.Value + 100), 0, 100);
    }

    /// <summary>
    /// "WPA2-Personal" and "CCMP" give "WPA2-Personal / CCMP". If either is blank, the other is
    /// returned alone; if both are blank the result stays blank until NormalizeWifiText replaces
    /// it.
    /// </summary>
    private static string BuildSecurityText(string authentication, string encryption)
    {
        if (string.IsNullOrWhiteSpace(authentication))
        {
            return encryption;
        }

        if (string.IsNullOrWhiteSpace(encryption))
        {
            return authentication;
        }

        return authentication + " / " + encryption;
    }

    private static string NormalizeWifiText(string value)
    {
        var normalized = value?.Trim();
        return string.IsNullOrWhiteSpace(normalized) ? "Unavailable" : normalized;
    }

    /// <summary>
    /// Rejects blank text, a leading '-' that the command could read as an option, and anything
    /// Uri.CheckHostName classifies as Unknown. DNS names and IPv4 or IPv6 literals pass.
    /// </summary>
    private static bool IsValidCommandTarget(string target)
    {
        return !string.IsNullOrWhiteSpace(target)
            && !target.StartsWith('-')
            && Uri.CheckHostName(target) != UriHostNameType.Unknown;
    }

    /// <summary>
    /// Starts the command without a shell and returns its trimmed standard output, or else its
    /// standard error, or else a "completed with no output" message. A timeout kills the process
    /// and returns a message. Cancellation throws OperationCanceledException, and a Win32Exception,
    /// such as a missing executable, becomes a "not available" message.
    /// </summary>
    private static async Task<string> RunCommandAsync(string fileName, string arguments, int timeoutMs, CancellationToken cancellationToken)
    {
        try
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                },
            };

            if (!process.Start())
            {
                return $"Unable to start '{fileName}'.";
            }

            // Both streams are read before waiting for exit, so a full pipe cannot stall the child
            // while this method waits on it.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            var waitTask = process.WaitForExitAsync(cancellationToken);
            // The timeout message uses integer seconds, e.g. 15000 ms reads "15 seconds".
            var completedTask = await Task.WhenAny(waitTask, Task.Delay(timeoutMs, cancellationToken));

            if (completedTask != waitTask || cancellationToken.IsCancellationRequested)
            {
                // Kills the whole tree so helpers spawned by the command don't keep running after
                // the timeout or a cancellation, which is then thrown to the caller.
                TryKill(process);
                cancellationToken.ThrowIfCancellationRequested();
                return $"'{fileName}' timed out after {timeoutMs / 1000} seconds.";
            }

            // Waiting has already finished by this point; awaiting surfaces any failure it
            // recorded.
            await waitTask;

            var output = (await outputTask).Trim();
            var error = (await errorTask).Trim();
            // Standard output wins even when standard error also has text.
            if (!string.IsNullOrWhiteSpace(output))
            {
                return output;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                return error;
            }

            return $"'{fileName}' completed with no output.";
        }
        catch (Win32Exception)
        {
            // The Wi-Fi parsers and BuildWifiScannerDetails look for this exact phrase to
            // recognize a missing tool.
            return $"'{fileName}' is not available on this device.";
        }
    }

    /// <summary>
    /// Exceptions from HasExited or Kill, for instance when the process exits in between, are
    /// swallowed, so the caller can still return its timeout message or throw cancellation.
    /// </summary>
    private static void TryKill(Process process)
    {
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }
        }
        catch
        {
            // Best-effort cleanup.
        }
    }

    /// <summary>
    /// Mutable holder for one netsh entry while its lines arrive. SSID and BSSID are fixed when it
    /// is created, and signal, channel and security are filled by later lines before
    /// FinalizeCurrentNetwork copies them.
    /// </summary>
    private sealed class WifiNetworkBuilder
    {
        public string Ssid { get; init; } = string.Empty;
        public string Bssid { get; init; } = string.Empty;
        public int? SignalStrengthPercent { get; set; }
        public string Channel { get; set; } = string.Empty;
        public string Security { get; set; } = string.Empty;
    }
}
