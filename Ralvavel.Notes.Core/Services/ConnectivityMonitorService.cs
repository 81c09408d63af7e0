using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

public sealed class ConnectivityMonitorService
{
    private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(4);

    /// <summary>
    /// Resolves the target (IPv4 preferred) and pings it once. Resolution and ping failures come
    /// back as failed results; only cancellation throws.
    /// </summary>
    public async Task<ConnectivityMonitorResult> CheckAsync(string target, CancellationToken cancellationToken = default)
    {
        var checkedUtc = DateTimeOffset.UtcNow;
        target = target.Trim();

        if (!IPAddress.TryParse(target, out var address))
        {
            try
            {
                var addresses = await Dns.GetHostAddressesAsync(target, cancellationToken);
                address = addresses.FirstOrDefault(candidate => candidate.AddressFamily == AddressFamily.InterNetwork)
                    ?? addresses.FirstOrDefault();
            }
            catch (Exception exception) when (exception is SocketException or ArgumentException)
            {
                return Failure(checkedUtc, target, "DnsFailure", string.Empty, exception.Message);
            }

            if (address is null)
            {
                return Failure(checkedUtc, target, "DnsFailure", string.Empty, "No addresses were returned for the target.");
            }
        }

        try
        {
            using var ping = new Ping();
            var reply = await ping.SendPingAsync(address, PingTimeout, cancellationToken: cancellationToken);
            // Failed replies often carry 0.0.0.0, so the resolved address is shown instead.
            var replyAddress = reply.Address is null || reply.Address.Equals(IPAddress.Any) || reply.Address.Equals(IPAddress.IPv6Any)
                ? address
                : reply.Address;

            if (reply.Status != IPStatus.Success)
            {
                return Failure(checkedUtc, target, reply.Status.ToString(), replyAddress.ToString(), $"No reply from {replyAddress} ({reply.Status}).");
            }

            return new ConnectivityMonitorResult
            {
                CheckedUtc = checkedUtc,
                Target = target,
                Status = reply.Status.ToString(),
                Address = replyAddress.ToString(),
                IsSuccess = true,
                RoundtripMilliseconds = reply.RoundtripTime,
                Message = $"Reply from {replyAddress} in {reply.RoundtripTime} ms."
            };
        }
        catch (PingException exception)
        {
            return Failure(checkedUtc, target, "PingFailure", address.ToString(), exception.InnerException?.Message ?? exception.Message);
        }
    }

    private static ConnectivityMonitorResult Failure(DateTimeOffset checkedUtc, string target, string status, string address, string message)
    {
        return new ConnectivityMonitorResult
        {
            CheckedUtc = checkedUtc,
            Target = target,
            Status = status,
            Address = address,
            IsSuccess = false,
            Message = message
        };
    }
}
