/*
 * Reads and writes the AWS credentials and config INI files in the user's .aws folder, and merges
 * them into one record per profile. It also uses a profile's keys to sign requests by hand with
 * Signature Version 4. Loading parses both files into the nested IniDocument and IniSection
 * dictionaries, gathers profile names from both, and builds the records. Saving trims and checks a
 * record, updates both documents, then rewrites both files in full. Testing signs an STS
 * GetCallerIdentity GET and reads the XML reply, while browsing pages Secrets Manager ListSecrets
 * with signed JSON POSTs for every profile and region. Both network paths share one static
 * HttpClient and the signing helpers, and they turn network errors and client timeouts into result
 * messages.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

/// <summary>
/// Keeps no per-instance state, so every load and save goes straight to disk and each save reloads
/// both files before changing them.
/// </summary>
public sealed class AwsProfileService
{
    /// <summary>
    /// Shared by all instances and calls. When its timeout expires, SendAsync throws a
    /// TaskCanceledException, which the catch filters below turn into a "timed out" result.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    /// <summary>
    /// Every non-blank credentials section counts as a profile. A config section counts only when
    /// TryGetProfileNameFromConfigSection accepts it. The case-insensitive set merges "Dev" and
    /// "dev" into one entry, and the casing seen first is kept. If neither file exists, the result
    /// is an empty array.
    /// </summary>
    public IReadOnlyList<AwsProfileRecord> LoadProfiles()
    {
        var credentialsDocument = LoadIniDocument(GetCredentialsPath());
        var configDocument = LoadIniDocument(GetConfigPath());
        var profileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var sectionName in credentialsDocument.Sections.Keys)
        {
            if (string.IsNullOrWhiteSpace(sectionName))
            {
                continue;
            }

            profileNames.Add(sectionName.Trim());
        }

        foreach (var sectionName in configDocument.Sections.Keys)
        {
            // For example, "[profile dev]" gives "dev" and "[default]" gives "default". A section
            // such as "[sso-session x]" is skipped.
            if (TryGetProfileNameFromConfigSection(sectionName, out var profileName))
            {
                profileNames.Add(profileName);
            }
        }

        // GetProfileSortKey maps "default" to the empty string, so it sorts first. For example,
        // {"zeta", "default", "alpha"} becomes default, alpha, zeta.
        return profileNames
            .OrderBy(GetProfileSortKey, StringComparer.OrdinalIgnoreCase)
            .Select(profileName => CreateProfileRecord(profileName, credentialsDocument, configDocument))
            .ToArray();
    }

    /// <summary>
    /// Runs in this order: trim, check, make sure the folder exists, load both files, update both
    /// documents, then write the credentials file before the config file. Each write replaces that
    /// file's whole content.
    /// </summary>
    public async Task SaveProfileAsync(AwsProfileRecord profile, CancellationToken cancellationToken = default)
    {
        var normalizedProfile = NormalizeProfile(profile);
        if (string.IsNullOrWhiteSpace(normalizedProfile.Name))
        {
            throw new InvalidOperationException("Enter an AWS profile name before saving.");
        }

        // The name becomes the text between the brackets of a section header in both files, so
        // brackets are refused here.
        if (normalizedProfile.Name.Contains('[') || normalizedProfile.Name.Contains(']'))
        {
            throw new InvalidOperationException("AWS profile names cannot contain '[' or ']'.");
        }

        // Keys must be both present or both blank. A profile with no keys at all passes, for
        // example one that only sets a region or output format.
        if (HasOnlyOneCredentialField(normalizedProfile))
        {
            throw new InvalidOperationException("Access key ID and secret access key must both be set together.");
        }

        var credentialsPath = GetCredentialsPath();
        var configPath = GetConfigPath();
        // One call covers both files, because the two paths share the .aws folder.
        // File.WriteAllTextAsync does not create missing folders.
        Directory.CreateDirectory(Path.GetDirectoryName(credentialsPath)!);

        var credentialsDocument = LoadIniDocument(credentialsPath);
        var configDocument = LoadIniDocument(configPath);

        // A blank field removes its key, and a section left with no keys is removed entirely.
        // Other keys already in the section are kept.
        UpsertCredentialsSection(credentialsDocument, normalizedProfile);
        UpsertConfigSection(configDocument, normalizedProfile);

        await WriteIniDocumentAsync(credentialsPath, credentialsDocument, cancellationToken);
        await WriteIniDocumentAsync(configPath, configDocument, cancellationToken);
    }

    /// <summary>
    /// Without both keys, this returns a failure and makes no network call. If no region is set,
    /// "us-east-1" is used for both the host and the signature scope.
    /// </summary>
    public async Task<AwsProfileTestResult> TestProfileAsync(AwsProfileRecord profile, CancellationToken cancellationToken = default)
    {
        var normalizedProfile = NormalizeProfile(profile);
        if (string.IsNullOrWhiteSpace(normalizedProfile.AccessKeyId) || string.IsNullOrWhiteSpace(normalizedProfile.SecretAccessKey))
        {
            return new AwsProfileTestResult
            {
                IsSuccess = false,
                Message = "This profile needs both an access key ID and a secret access key before it can be tested."
            };
        }

        var region = string.IsNullOrWhiteSpace(normalizedProfile.Region) ? "us-east-1" : normalizedProfile.Region;
        var endpoint = BuildStsEndpoint(region);
        var now = DateTimeOffset.UtcNow;
        // Both stamps come from the same instant, so the date in x-amz-date always matches the
        // date in the credential scope, even across midnight.
        var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        // Canonical headers must be lowercase, sorted by name, and each must end with a newline.
        // signedHeaders must list the same names in the same order, or the signature will not
        // match.
        var canonicalHeadersBuilder = new StringBuilder();
        canonicalHeadersBuilder.Append("host:").Append(endpoint.Authority).Append('\n');
        canonicalHeadersBuilder.Append("x-amz-date:").Append(amzDate).Append('\n');
        var signedHeaders = "host;x-amz-date";

        if (!string.IsNullOrWhiteSpace(normalizedProfile.SessionToken))
        {
            canonicalHeadersBuilder.Append("x-amz-security-token:").Append(normalizedProfile.SessionToken).Append('\n');
            signedHeaders += ";x-amz-security-token";
        }

        // The parameters are already sorted and need no encoding. The same string becomes the
        // request URI's query, so the signed query and the sent query are identical.
        const string canonicalQueryString = "Action=GetCallerIdentity&Version=2011-06-15";
        // The joined trailing newline of the header block plus the separator give the blank line
        // SigV4 expects. The last part is the hash of an empty body, because this GET sends none.
        var canonicalRequest = string.Join("\n",
            "GET",
            "/",
            canonicalQueryString,
            canonicalHeadersBuilder.ToString(),
            signedHeaders,
            HashHex(string.Empty));

        // The date, region and service here must equal the inputs passed to GetSignatureKey on the
        // next lines.
        var credentialScope = $"{dateStamp}/{region}/sts/aws4_request";
        var stringToSign = string.Join("\n",
            "AWS4-HMAC-SHA256",
            amzDate,
            credentialScope,
            HashHex(canonicalRequest));

        var signingKey = GetSignatureKey(normalizedProfile.SecretAccessKey, dateStamp, region, "sts");
        var signature = ToHexString(HmacSha256(signingKey, stringToSign));
        var authorizationHeader = $"AWS4-HMAC-SHA256 Credential={normalizedProfile.AccessKeyId}/{credentialScope}, SignedHeaders={signedHeaders}, Signature={signature}";

        // Only the query is replaced, so a path or port on an endpoint override is kept.
        var uriBuilder = new UriBuilder(endpoint)
        {
            Query = canonicalQueryString
        };

        using var request = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
        // No Host header is added here. HttpClient takes it from the request URI, whose authority
        // is the same value signed above.
        request.Headers.TryAddWithoutValidation("x-amz-date", amzDate);
        request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
        if (!string.IsNullOrWhiteSpace(normalizedProfile.SessionToken))
        {
            request.Headers.TryAddWithoutValidation("x-amz-security-token", normalizedProfile.SessionToken);
        }

        try
        {
            // A non-success status does not throw. The body is read and parsed either way, so AWS
            // error codes reach the message.
            using var response = await HttpClient.SendAsync(request, cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);
            var parsedResult = ParseStsResponse(responseContent, response.IsSuccessStatusCode);

            return new AwsProfileTestResult
            {
                IsSuccess = parsedResult.IsSuccess,
                AccountId = parsedResult.AccountId,
                Arn = parsedResult.Arn,
                UserId = parsedResult.UserId,
                Message = parsedResult.Message
            };
        }
        catch (HttpRequestException exception)
        {
            return new AwsProfileTestResult
            {
                IsSuccess = false,
                Message = $"The AWS test could not reach STS: {exception.Message}"
            };
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new AwsProfileTestResult
            {
                IsSuccess = false,
                Message = "The AWS credential test timed out."
            };
        }
    }

    /// <summary>
    /// A missing section comes back as IniSection.Empty, so every field of the record is an empty
    /// string rather than null.
    /// </summary>
    private static AwsProfileRecord CreateProfileRecord(
        string profileName,
        IniDocument credentialsDocument,
        IniDocument configDocument)
    {
        var credentialsSection = credentialsDocument.GetSection(profileName);
        var configSectionName = GetConfigSectionName(profileName);
        var configSection = configDocument.GetSection(configSectionName);

        return new AwsProfileRecord
        {
            Name = profileName,
            AccessKeyId = credentialsSection.GetValue("aws_access_key_id"),
            SecretAccessKey = credentialsSection.GetValue("aws_secret_access_key"),
            SessionToken = credentialsSection.GetValue("aws_session_token"),
            Region = configSection.GetValue("region"),
            OutputFormat = configSection.GetValue("output")
        };
    }

    /// <summary>
    /// Builds a new record instead of changing the caller's record. It calls Trim on every
    /// property, so each one must be non-null.
    /// </summary>
    private static AwsProfileRecord NormalizeProfile(AwsProfileRecord profile)
    {
        return new AwsProfileRecord
        {
            Name = profile.Name.Trim(),
            AccessKeyId = profile.AccessKeyId.Trim(),
            SecretAccessKey = profile.SecretAccessKey.Trim(),
            SessionToken = profile.SessionToken.Trim(),
            Region = profile.Region.Trim(),
            OutputFormat = profile.OutputFormat.Trim()
        };
    }

    /// <summary>
    /// The XOR is true only when exactly one key is present. For example, an ID with a blank secret
    /// gives true, while both blank or both set give false.
    /// </summary>
    private static bool HasOnlyOneCredentialField(AwsProfileRecord profile)
    {
        var hasAccessKeyId = !string.IsNullOrWhiteSpace(profile.AccessKeyId);
        var hasSecretAccessKey = !string.IsNullOrWhiteSpace(profile.SecretAccessKey);
        return hasAccessKeyId ^ hasSecretAccessKey;
    }

    private static string GetProfileSortKey(string profileName)
    {
        return string.Equals(profileName, "default", StringComparison.OrdinalIgnoreCase) ? string.Empty : profileName;
    }

    /// <summary>
    /// Uses the bare profile name as the section header, with no "profile " prefix. Because the
    /// dictionary ignores case, saving "Dev" updates an existing "[dev]" section and keeps its
    /// casing.
    /// </summary>
    private static void UpsertCredentialsSection(IniDocument document, AwsProfileRecord profile)
    {
        var section = document.GetOrCreateSection(profile.Name);
        section.SetValue("aws_access_key_id", profile.AccessKeyId);
        section.SetValue("aws_secret_access_key", profile.SecretAccessKey);
        section.SetValue("aws_session_token", profile.SessionToken);

        if (section.IsEmpty)
        {
            document.RemoveSection(profile.Name);
        }
    }

    /// <summary>
    /// The section name comes from GetConfigSectionName, so "dev" is written as "[profile dev]" and
    /// "default" stays "[default]".
    /// </summary>
    private static void UpsertConfigSection(IniDocument document, AwsProfileRecord profile)
    {
        var sectionName = GetConfigSectionName(profile.Name);
        var section = document.GetOrCreateSection(sectionName);
        section.SetValue("region", profile.Region);
        section.SetValue("output", profile.OutputFormat);

        if (section.IsEmpty)
        {
            document.RemoveSection(sectionName);
        }
    }

    /// <summary>
    /// Writes each section as a header followed by "key = value" lines, with a blank line between
    /// sections. Sections and keys are sorted so the output is deterministic. Comment lines and
    /// unparsed lines were never loaded into the document, so they do not appear in the rewritten
    /// file. An empty document writes an empty file.
    /// </summary>
    private static async Task WriteIniDocumentAsync(string path, IniDocument document, CancellationToken cancellationToken)
    {
        var builder = new StringBuilder();
        foreach (var sectionName in document.GetOrderedSectionNames())
        {
            if (builder.Length > 0)
            {
                builder.AppendLine();
            }

            builder.Append('[').Append(sectionName).AppendLine("]");
            foreach (var pair in document.GetSection(sectionName).GetOrderedValues())
            {
                builder.Append(pair.Key).Append(" = ").AppendLine(pair.Value);
            }
        }

        await File.WriteAllTextAsync(path, builder.ToString(), cancellationToken);
    }

    /// <summary>
    /// A missing file gives an empty document. Lines are trimmed, so indented nested settings
    /// become ordinary keys of their section. Blank lines, '#' and ';' comments, lines before the
    /// first header, and lines with no '=' or a leading '=' are skipped. A line is split at its
    /// first '=', so "a = b=c" gives key "a" and value "b=c". Repeated headers merge into one
    /// section. A later duplicate key wins, and "key =" removes an earlier value.
    /// </summary>
    private static IniDocument LoadIniDocument(string path)
    {
        var document = new IniDocument();
        if (!File.Exists(path))
        {
            return document;
        }

        IniSection? currentSection = null;
        foreach (var rawLine in File.ReadAllLines(path))
        {
            var line = rawLine.Trim();
            if (string.IsNullOrWhiteSpace(line) || line.StartsWith('#') || line.StartsWith(';'))
            {
                continue;
            }

            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                var sectionName = line[1..^1].Trim();
                currentSection = document.GetOrCreateSection(sectionName);
                continue;
            }

            if (currentSection is null)
            {
                continue;
            }

            var separatorIndex = line.IndexOf('=');
            if (separatorIndex <= 0)
            {
                continue;
            }

            var key = line[..separatorIndex].Trim();
            var value = line[(separatorIndex + 1)..].Trim();
            currentSection.SetValue(key, value);
        }

        return document;
    }

    private static string GetCredentialsPath()
    {
        return Path.Combine(GetAwsDirectory(), "credentials");
    }

    private static string GetConfigPath()
    {
        return Path.Combine(GetAwsDirectory(), "config");
    }

    /// <summary>
    /// The folder is always taken from the user profile directory. No environment variable changes
    /// these paths.
    /// </summary>
    private static string GetAwsDirectory()
    {
        var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return Path.Combine(userProfile, ".aws");
    }

    /// <summary>
    /// "dev" maps to "profile dev". "Default" in any casing maps to "default".
    /// </summary>
    private static string GetConfigSectionName(string profileName)
    {
        return string.Equals(profileName, "default", StringComparison.OrdinalIgnoreCase)
            ? "default"
            : "profile " + profileName;
    }

    /// <summary>
    /// The prefix includes its trailing space. "[profile   ]" trims to empty and is rejected, and
    /// "[profile]" alone does not match the prefix.
    /// </summary>
    private static bool TryGetProfileNameFromConfigSection(string sectionName, out string profileName)
    {
        if (string.Equals(sectionName, "default", StringComparison.OrdinalIgnoreCase))
        {
            profileName = "default";
            return true;
        }

        const string prefix = "profile ";
        if (sectionName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            profileName = sectionName[prefix.Length..].Trim();
            return !string.IsNullOrWhiteSpace(profileName);
        }

        profileName = string.Empty;
        return false;
    }

    /// <summary>
    /// China regions use the .amazonaws.com.cn domain. For example, "cn-north-1" gives
    /// sts.cn-north-1.amazonaws.com.cn, and "eu-west-1" gives sts.eu-west-1.amazonaws.com. An
    /// override skips all of this.
    /// </summary>
    private static Uri BuildStsEndpoint(string region)
    {
        if (GetEndpointOverride() is { } overrideEndpoint)
        {
            return overrideEndpoint;
        }

        var normalizedRegion = region.Trim();
        var host = normalizedRegion.StartsWith("cn-", StringComparison.OrdinalIgnoreCase)
            ? $"sts.{normalizedRegion}.amazonaws.com.cn"
            : $"sts.{normalizedRegion}.amazonaws.com";

        return new Uri($"https://{host}/");
    }

    /// <summary>
    /// The standard AWS_ENDPOINT_URL setting sends every call to that address (for example a local
    /// emulator). The signature still uses the real service name and region.
    /// </summary>
    private static Uri? GetEndpointOverride()
    {
        var endpointUrl = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
        // If the value is not an absolute URI, the Uri constructor throws UriFormatException. The
        // network catch blocks do not catch that, so it reaches the caller.
        return string.IsNullOrWhiteSpace(endpointUrl) ? null : new Uri(endpointUrl.Trim());
    }

    /// <summary>
    /// Elements are matched by local name, so the XML namespace is ignored, and the first match
    /// anywhere in the tree is used. On error, the reply's Code and Message are joined as "Code:
    /// Message". A body that is not XML, such as an empty one, falls back on the status code alone.
    /// </summary>
    private static AwsProfileTestResult ParseStsResponse(string xml, bool isSuccessStatusCode)
    {
        try
        {
            var document = XDocument.Parse(xml);
            if (isSuccessStatusCode)
            {
                var account = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Account")?.Value ?? string.Empty;
                var arn = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Arn")?.Value ?? string.Empty;
                var userId = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "UserId")?.Value ?? string.Empty;

                return new AwsProfileTestResult
                {
                    IsSuccess = true,
                    AccountId = account,
                    Arn = arn,
                    UserId = userId,
                    Message = string.IsNullOrWhiteSpace(account)
                        ? "Credentials are valid."
                        : $"Credentials are valid for account {account}."
                };
            }

            var code = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Code")?.Value ?? "AWS error";
            var message = document.Descendants().FirstOrDefault(element => element.Name.LocalName == "Message")?.Value
                ?? "AWS returned an error while testing the credentials.";
            return new AwsProfileTestResult { IsSuccess = false, Message = $"{code}: {message}" };
        }
        catch
        {
            return new AwsProfileTestResult
            {
                IsSuccess = isSuccessStatusCode,
                Message = isSuccessStatusCode
                    ? "Credentials were accepted, but the STS response could not be parsed."
                    : "AWS returned an error while testing the credentials."
            };
        }
    }

    /// <summary>
    /// Gives the lowercase hex SHA-256 of the UTF-8 bytes. For an empty string, this is the body
    /// hash used for the STS GET.
    /// </summary>
    private static string HashHex(string value)
    {
        using var sha256 = SHA256.Create();
        return ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(value)));
    }

    private static byte[] HmacSha256(byte[] key, string data)
    {
        using var hmac = new HMACSHA256(key);
        return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
    }

    /// <summary>
    /// Each HMAC output is the key for the next step: the date, then the region, then the service,
    /// then the fixed "aws4_request". Changing any input changes the final key.
    /// </summary>
    private static byte[] GetSignatureKey(string secretKey, string dateStamp, string region, string service)
    {
        var keySeed = Encoding.UTF8.GetBytes("AWS4" + secretKey);
        var dateKey = HmacSha256(keySeed, dateStamp);
        var regionKey = HmacSha256(dateKey, region);
        var serviceKey = HmacSha256(regionKey, service);
        return HmacSha256(serviceKey, "aws4_request");
    }

    /// <summary>
    /// SigV4 compares hex digests in lowercase, and Convert.ToHexString returns uppercase.
    /// </summary>
    private static string ToHexString(byte[] data)
    {
        return Convert.ToHexString(data).ToLowerInvariant();
    }

    /// <summary>
    /// Profiles with blank names are dropped, and duplicate names are collapsed with the first one
    /// kept. Regions are trimmed, deduplicated without regard to case, and sorted, so ["
    /// us-east-1", "US-EAST-1", "eu-west-1"] becomes eu-west-1, us-east-1. Every profile-region
    /// pair is awaited in turn and adds one message. A profile without keys adds one skip message
    /// instead.
    /// </summary>
    public async Task<AwsSecretsBrowseResult> BrowseSecretsAsync(
        IEnumerable<AwsProfileRecord> profiles,
        IEnumerable<string> regions,
        CancellationToken cancellationToken = default)
    {
        var normalizedProfiles = profiles
            .Select(NormalizeProfile)
            .Where(profile => !string.IsNullOrWhiteSpace(profile.Name))
            .GroupBy(profile => profile.Name, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();

        var normalizedRegions = regions
            .Select(region => region.Trim())
            .Where(region => !string.IsNullOrWhiteSpace(region))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(region => region, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Returns early with a single message and no secrets, before any network call.
        if (normalizedProfiles.Length == 0)
        {
            return new AwsSecretsBrowseResult
            {
                Messages = ["Choose at least one AWS profile before browsing secrets."]
            };
        }

        if (normalizedRegions.Length == 0)
        {
            return new AwsSecretsBrowseResult
            {
                Messages = ["Choose at least one AWS region before browsing secrets."]
            };
        }

        var secrets = new List<AwsSecretSummary>();
        var messages = new List<string>();

        foreach (var profile in normalizedProfiles)
        {
            if (string.IsNullOrWhiteSpace(profile.AccessKeyId) || string.IsNullOrWhiteSpace(profile.SecretAccessKey))
            {
                messages.Add($"{profile.Name}: skipped because the profile is missing an access key ID or secret access key.");
                continue;
            }

            foreach (var region in normalizedRegions)
            {
                var result = await ListSecretsForProfileRegionAsync(profile, region, cancellationToken);
                secrets.AddRange(result.Secrets);
                messages.Add(result.Message);
            }
        }

        return new AwsSecretsBrowseResult
        {
            Secrets = secrets,
            Messages = messages
        };
    }

    /// <summary>
    /// Requests pages of up to 100 secrets until NextToken is missing, null or blank. If any page
    /// fails, the secrets gathered so far are returned with that page's error message.
    /// </summary>
    private async Task<SecretBrowseCallResult> ListSecretsForProfileRegionAsync(AwsProfileRecord profile, string region, CancellationToken cancellationToken)
    {
        var secrets = new List<AwsSecretSummary>();
        string? nextToken = null;

        do
        {
            // The first page uses a fixed body. Later pages serialize the token so that any
            // characters in it are escaped correctly.
            var payload = nextToken is null
                ? "{\"MaxResults\":100}"
                : JsonSerializer.Serialize(new { MaxResults = 100, NextToken = nextToken });

            var response = await SendAwsJsonRequestAsync(
                profile,
                region,
                "secretsmanager",
                "secretsmanager.ListSecrets",
                payload,
                cancellationToken);

            if (!response.IsSuccess)
            {
                return new SecretBrowseCallResult(secrets, $"{profile.Name} / {region}: {response.ErrorMessage}");
            }

            // A success body that is not valid JSON makes Parse throw out of this method. Each
            // page's document is disposed at the end of its loop pass, after its strings have been
            // copied out.
            using var document = JsonDocument.Parse(response.Content);
            if (document.RootElement.TryGetProperty("SecretList", out var secretList))
            {
                foreach (var secretElement in secretList.EnumerateArray())
                {
                    secrets.Add(new AwsSecretSummary
                    {
                        ProfileName = profile.Name,
                        Region = region,
                        SecretName = GetJsonString(secretElement, "Name"),
                        Arn = GetJsonString(secretElement, "ARN"),
                        Description = GetJsonString(secretElement, "Description")
                    });
                }
            }

            nextToken = document.RootElement.TryGetProperty("NextToken", out var nextTokenElement)
                ? nextTokenElement.GetString()
                : null;
        }
        while (!string.IsNullOrWhiteSpace(nextToken));

        // Counts every secret across all pages of this profile and region.
        var message = secrets.Count == 0
            ? $"{profile.Name} / {region}: no accessible secrets were returned."
            : $"{profile.Name} / {region}: found {secrets.Count} secret(s).";

        return new SecretBrowseCallResult(secrets, message);
    }

    /// <summary>
    /// A missing property gives an empty string, and a number keeps its raw JSON text, such as
    /// "42". Any other kind uses JsonElement.ToString.
    /// </summary>
    private static string GetJsonString(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out var value)
            ? value.ValueKind switch
            {
                JsonValueKind.String => value.GetString() ?? string.Empty,
                JsonValueKind.Number => value.GetRawText(),
                _ => value.ToString()
            }
            : string.Empty;
    }

    /// <summary>
    /// Signs a POST with an empty canonical query and the hash of the payload. The operation is
    /// named by the signed x-amz-target header, and service is used both for the host and as the
    /// signing name in the scope.
    /// </summary>
    private async Task<AwsJsonRequestResult> SendAwsJsonRequestAsync(
        AwsProfileRecord profile,
        string region,
        string service,
        string target,
        string payload,
        CancellationToken cancellationToken)
    {
        var endpoint = BuildAwsJsonEndpoint(service, region);
        var now = DateTimeOffset.UtcNow;
        var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        var dateStamp = now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        var canonicalHeadersBuilder = new StringBuilder();
        // This header must carry the same value that the request content sends.
        canonicalHeadersBuilder.Append("content-type:").Append("application/x-amz-json-1.1").Append('\n');
        canonicalHeadersBuilder.Append("host:").Append(endpoint.Authority).Append('\n');
        canonicalHeadersBuilder.Append("x-amz-date:").Append(amzDate).Append('\n');
        var signedHeaders = "content-type;host;x-amz-date";

        // The security token sorts before x-amz-target, so it goes in between.
        if (!string.IsNullOrWhiteSpace(profile.SessionToken))
        {
            canonicalHeadersBuilder.Append("x-amz-security-token:").Append(profile.SessionToken).Append('\n');
            signedHeaders += ";x-amz-security-token";
        }

        canonicalHeadersBuilder.Append("x-amz-target:").Append(target).Append('\n');
        signedHeaders += ";x-amz-target";

        // The hash covers the payload's UTF-8 bytes, and StringContent below encodes the body in
        // UTF-8 too. Because both use the same bytes, the signed hash matches the sent body.
        var payloadHash = HashHex(payload);
        var canonicalRequest = string.Join("\n",
            "POST",
            "/",
            string.Empty,
            canonicalHeadersBuilder.ToString(),
            signedHeaders,
            payloadHash);

        // For ListSecrets, this reads like "20240101/us-east-1/secretsmanager/aws4_request" in
        // shape.
        var credentialScope = $"{dateStamp}/{region}/{service}/aws4_request";
        var stringToSign = string.Join("\n",
            "AWS4-HMAC-SHA256",
            amzDate,
            credentialScope,
            HashHex(canonicalRequest));

        var signingKey = GetSignatureKey(profile.SecretAccessKey, dateStamp, region, service);
        var signature = ToHexString(HmacSha256(signingKey, stringToSign));
        var authorizationHeader = $"AWS4-HMAC-SHA256 Credential={profile.AccessKeyId}/{credentialScope}, SignedHeaders={signedHeaders}, Signature={signature}";

        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        // The content type must be exactly the signed value "application/x-amz-json-1.1". The
        // string overload of StringContent appends "; charset=utf-8", so a header value is passed.
        request.Content = new StringContent(payload, Encoding.UTF8, new MediaTypeHeaderValue("application/x-amz-json-1.1"));
        // Content-Type travels on the content. Host comes from the endpoint URI, so only these
        // headers are added here.
        request.Headers.TryAddWithoutValidation("x-amz-date", amzDate);
        request.Headers.TryAddWithoutValidation("x-amz-target", target);
        request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
        if (!string.IsNullOrWhiteSpace(profile.SessionToken))
        {
            request.Headers.TryAddWithoutValidation("x-amz-security-token", profile.SessionToken);
        }

        try
        {
            using var response = await HttpClient.SendAsync(request, cancellationToken);
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return new AwsJsonRequestResult(true, content, string.Empty);
            }

            // The raw body is kept alongside the readable error taken from it.
            return new AwsJsonRequestResult(false, content, ParseAwsJsonError(content));
        }
        catch (HttpRequestException exception)
        {
            return new AwsJsonRequestResult(false, string.Empty, $"could not reach AWS Secrets Manager: {exception.Message}");
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return new AwsJsonRequestResult(false, string.Empty, "the AWS Secrets Manager request timed out.");
        }
    }

    /// <summary>
    /// Reads "__type" and then "Message" or "message". For example,
    /// {"__type":"AccessDeniedException","Message":"x"} gives "AccessDeniedException: x", and a
    /// blank message gives the type alone. A body that is not JSON, a root that is not an object,
    /// or a property that is not a string throws inside the try and gives the fixed fallback.
    /// </summary>
    private static string ParseAwsJsonError(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            var type = root.TryGetProperty("__type", out var typeElement) ? typeElement.GetString() ?? "AWS error" : "AWS error";
            var message = root.TryGetProperty("Message", out var messageElement)
                ? messageElement.GetString() ?? string.Empty
                : root.TryGetProperty("message", out var lowerMessageElement)
                    ? lowerMessageElement.GetString() ?? string.Empty
                    : "AWS returned an error.";

            return string.IsNullOrWhiteSpace(message) ? type : $"{type}: {message}";
        }
        catch
        {
            return "AWS returned an error while listing secrets.";
        }
    }

    private static Uri BuildAwsJsonEndpoint(string service, string region)
    {
        if (GetEndpointOverride() is { } overrideEndpoint)
        {
            return overrideEndpoint;
        }

        var normalizedRegion = region.Trim();
        var host = normalizedRegion.StartsWith("cn-", StringComparison.OrdinalIgnoreCase)
            ? $"{service}.{normalizedRegion}.amazonaws.com.cn"
            : $"{service}.{normalizedRegion}.amazonaws.com";

        return new Uri($"https://{host}/");
    }

    private sealed class IniDocument
    {
        /// <summary>
        /// Section lookups ignore case, so "[Dev]" and "[dev]" in one file become one section.
        /// </summary>
        private readonly Dictionary<string, IniSection> _sections = new(StringComparer.OrdinalIgnoreCase);

        public IReadOnlyDictionary<string, IniSection> Sections => _sections;

        /// <summary>
        /// Keeps the casing of the first name seen, and that casing is later written back as the
        /// header.
        /// </summary>
        public IniSection GetOrCreateSection(string name)
        {
            if (!_sections.TryGetValue(name, out var section))
            {
                section = new IniSection();
                _sections[name] = section;
            }

            return section;
        }

        public IniSection GetSection(string name)
        {
            // A missing name returns the shared Empty instance. Callers in this file only read
            // from it.
            return _sections.TryGetValue(name, out var section) ? section : IniSection.Empty;
        }

        public void RemoveSection(string name)
        {
            _sections.Remove(name);
        }

        public IEnumerable<string> GetOrderedSectionNames()
        {
            // "default" sorts first, and "profile " names sort by the part after the prefix. So
            // "[profile b]" and "[a]" come out as a, then b.
            return _sections.Keys.OrderBy(GetSectionSortKey, StringComparer.OrdinalIgnoreCase);
        }

        private static string GetSectionSortKey(string sectionName)
        {
            if (string.Equals(sectionName, "default", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            const string profilePrefix = "profile ";
            return sectionName.StartsWith(profilePrefix, StringComparison.OrdinalIgnoreCase)
                ? sectionName[profilePrefix.Length..]
                : sectionName;
        }
    }

    private sealed class IniSection
    {
        public static readonly IniSection Empty = new();

        private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Checked after an update to decide whether the section should be removed.
        /// </summary>
        public bool IsEmpty => _values.Count == 0;

        public string GetValue(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : string.Empty;
        }

        /// <summary>
        /// Clearing a field deletes its key instead of writing "key = ". This is how blank record
        /// fields vanish from the saved files.
        /// </summary>
        public void SetValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                _values.Remove(key);
                return;
            }

            _values[key] = value.Trim();
        }

        /// <summary>
        /// The sorted order keeps the output stable. For example, the credential keys come out as
        /// aws_access_key_id, aws_secret_access_key, aws_session_token.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetOrderedValues()
        {
            return _values.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Content holds the response body even on failure, and ErrorMessage is empty on success.
    /// </summary>
    private readonly record struct AwsJsonRequestResult(bool IsSuccess, string Content, string ErrorMessage);

    /// <summary>
    /// One is made for each profile-region pair. Secrets may be partial when Message reports an
    /// error.
    /// </summary>
    private readonly record struct SecretBrowseCallResult(IReadOnlyList<AwsSecretSummary> Secrets, string Message);
}
