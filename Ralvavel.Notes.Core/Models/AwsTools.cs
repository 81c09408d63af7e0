/*
 * Defines init-only models for AWS profiles, profile tests and secret listings. AwsProfileRecord
 * derives read-only display strings from its stored fields, each with a fixed fallback when the
 * field is blank, and shows the access key only through MaskValue. AwsSecretsBrowseResult pairs a
 * list of AwsSecretSummary items with a list of message strings, both empty rather than null by
 * default.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed class AwsProfileRecord
{
    public string Name { get; init; } = string.Empty;

    public string AccessKeyId { get; init; } = string.Empty;

    public string SecretAccessKey { get; init; } = string.Empty;

    public string SessionToken { get; init; } = string.Empty;

    public string Region { get; init; } = string.Empty;

    public string OutputFormat { get; init; } = string.Empty;

    public string AccessKeyPreview => string.IsNullOrWhiteSpace(AccessKeyId)
        ? "No access key saved"
        : "Access key: " + MaskValue(AccessKeyId, 4);

    public string RegionDisplay => string.IsNullOrWhiteSpace(Region)
        ? "Region: not set"
        : "Region: " + Region;

    public string OutputDisplay => string.IsNullOrWhiteSpace(OutputFormat)
        ? "Output: default"
        : "Output: " + OutputFormat;

    public string SessionTokenDisplay => string.IsNullOrWhiteSpace(SessionToken)
        ? "Session token: no"
        : "Session token: yes";

    /// <summary>
    /// Keeps the last visibleTailLength characters and replaces the rest with at least four
    /// asterisks, while values no longer than the tail come back unchanged. Example: "ABCDEFGH"
    /// with tail 4 gets max(4, 4) = 4 stars, "****EFGH"; "ABCDEF" gets max(4, 2) = 4 stars,
    /// "****CDEF".
    /// </summary>
    private static string MaskValue(string value, int visibleTailLength)
    {
        if (value.Length <= visibleTailLength)
        {
            return value;
        }

        var maskLength = Math.Max(4, value.Length - visibleTailLength);
        return new string('*', maskLength) + value[^visibleTailLength..];
    }
}

public sealed class AwsProfileTestResult
{
    public bool IsSuccess { get; init; }

    public string Message { get; init; } = string.Empty;

    public string AccountId { get; init; } = string.Empty;

    public string Arn { get; init; } = string.Empty;

    public string UserId { get; init; } = string.Empty;
}

public sealed class AwsSecretSummary
{
    public string ProfileName { get; init; } = string.Empty;

    public string Region { get; init; } = string.Empty;

    public string SecretName { get; init; } = string.Empty;

    public string Arn { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;
}

public sealed class AwsSecretsBrowseResult
{
    public IReadOnlyList<AwsSecretSummary> Secrets { get; init; } = Array.Empty<AwsSecretSummary>();

    public IReadOnlyList<string> Messages { get; init; } = Array.Empty<string>();
}
