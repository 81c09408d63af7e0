/*
 * Helpers for the AWS profile editor: they build a trimmed profile record from the editor fields,
 * reset the editor to its defaults, and turn a profile test result into display text.
 */
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.UI.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Each field is trimmed, so spaces pasted around a key or region are not saved.
    /// </summary>
    private AwsProfileRecord BuildAwsProfileFromEditor()
        => new()
        {
            Name = AwsProfileName.Trim(),
            AccessKeyId = AwsAccessKeyId.Trim(),
            SecretAccessKey = AwsSecretAccessKey.Trim(),
            SessionToken = AwsSessionToken.Trim(),
            Region = AwsRegion.Trim(),
            OutputFormat = AwsOutputFormat.Trim()
        };

    /// <summary>
    /// Clears the credential fields, but region and output format get default values instead of
    /// empty strings.
    /// </summary>
    private void ResetAwsEditor()
    {
        AwsProfileName = string.Empty;
        AwsAccessKeyId = string.Empty;
        AwsSecretAccessKey = string.Empty;
        AwsSessionToken = string.Empty;
        AwsRegion = "us-east-1";
        AwsOutputFormat = "json";
    }

    /// <summary>
    /// On success this gives five lines, and a blank account, ARN or user ID shows as
    /// "unavailable". On failure it gives only the result message.
    /// </summary>
    private static string BuildAwsTestOutput(string profileName, AwsProfileTestResult result)
        => result.IsSuccess
            ? string.Join(
                Environment.NewLine,
                "Profile: " + profileName,
                result.Message,
                string.IsNullOrWhiteSpace(result.AccountId) ? "Account: unavailable" : $"Account: {result.AccountId}",
                string.IsNullOrWhiteSpace(result.Arn) ? "ARN: unavailable" : $"ARN: {result.Arn}",
                string.IsNullOrWhiteSpace(result.UserId) ? "User ID: unavailable" : $"User ID: {result.UserId}")
            : result.Message;
}
