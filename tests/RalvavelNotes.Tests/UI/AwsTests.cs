/*
 * Tests the AWS profile tools through the headless UI. The first test starts moto_server on a free
 * local port and points HOME and AWS_ENDPOINT_URL at a temporary home and that server. It seeds
 * one secret per region with boto3, saves two profiles through the UI, reloads them in a second
 * app, validates one, and browses secrets across both profiles and regions. The second test aims
 * the endpoint at a port with no server and checks the failure text. Both tests change
 * process-wide environment variables, hence the non-parallel collection, and restore them in
 * finally.
 */
using System.Diagnostics;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Xunit;

namespace RalvavelNotes.Tests.UI;

/// <summary>Tests that set HOME or AWS_ENDPOINT_URL run alone.</summary>
[CollectionDefinition(nameof(ProcessEnvironment), DisableParallelization = true)]
public class ProcessEnvironment;

[Collection(nameof(ProcessEnvironment))]
public class AwsTests : UiTest
{
    [AvaloniaFact]
    public async Task ProfilesAreSavedTestedAndBrowsedAgainstMoto()
    {
        var port = FreePort();
        var endpoint = $"http://127.0.0.1:{port}";
        var (oldHome, oldEndpoint) = (Environment.GetEnvironmentVariable("HOME"), Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL"));
        var home = TempDir("aws-home");
        // Output and error are redirected and read asynchronously, so the server's pipes keep
        // draining while it runs.
        using var moto = Process.Start(new ProcessStartInfo("moto_server", $"-H 127.0.0.1 -p {port}") { RedirectStandardOutput = true, RedirectStandardError = true })!;
        moto.BeginOutputReadLine();
        moto.BeginErrorReadLine();
        try
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", endpoint);
            // Waits until a TCP connection to the port succeeds, which means the server is
            // accepting connections.
            await Until(() => { try { using var probe = new TcpClient("127.0.0.1", port); return true; } catch (SocketException) { return false; } }, 60);
            // The Python snippet creates secret-us-east-1 and secret-eu-west-1 in their own
            // regions, and the exit-code check fails the test if seeding failed.
            using (var boto = Process.Start("python3", ["-c", "import boto3,sys\nfor r in ('us-east-1','eu-west-1'): boto3.client('secretsmanager',region_name=r,endpoint_url=sys.argv[1],aws_access_key_id='k',aws_secret_access_key='s').create_secret(Name='secret-'+r,SecretString='x')", endpoint]))
            {
                await boto.WaitForExitAsync();
                Assert.Equal(0, boto.ExitCode);
            }

            var (vm, view) = await StartAsync("aws");
            Press(view, "", "AWS");
            foreach (var (name, region) in new[] { ("alpha", "us-east-1"), ("beta", "eu-west-1") })
            {
                Press(view, "AWS profiles", "New");
                (vm.AwsProfileName, vm.AwsAccessKeyId, vm.AwsSecretAccessKey, vm.AwsRegion) = (name, "AKIA" + name.ToUpperInvariant(), "secret-" + name, region);
                Press(view, "AWS profiles", "Save");
                // Each save must report success before the next profile is entered.
                await Until(() => vm.AwsStatus == $"Saved AWS profile '{name}'.");
            }

            // Profiles land in the AWS config file under the temporary HOME.
            Assert.Contains("[profile beta]", File.ReadAllText(Path.Combine(home, ".aws", "config")));
            var (reloaded, reloadedView) = await StartAsync("aws-reload");
            Press(reloadedView, "", "AWS");
            Press(reloadedView, "AWS profiles", "Refresh");
            // A second app reading the same HOME must list both profiles in name order, with the
            // saved secret key.
            Assert.Equal(new[] { "alpha", "beta" }, reloaded.AwsProfiles.Select(profile => profile.Name));
            Assert.Equal("secret-beta", reloaded.AwsProfiles[1].SecretAccessKey);

            vm.SelectedAwsProfile = vm.AwsProfiles[0];
            await vm.TestAwsProfileAsync();
            Assert.Equal("AWS profile 'alpha' is valid.", vm.AwsStatus);
            // The expected account and ARN are the fixed values moto's STS returns.
            Assert.Contains("Account: 123456789012", vm.AwsTestOutput);
            Assert.Contains("ARN: arn:aws:sts::123456789012:user/moto", vm.AwsTestOutput);

            // Tick every profile and region through the option check boxes the lists show.
            view.UpdateLayout();
            foreach (var list in new[] { "AwsSecretProfileSelectionsList", "AwsSecretRegionSelectionsList" })
            {
                // UpdateLayout above creates the list items, so the check boxes exist. Two per
                // list match the two profiles and the two regions.
                var boxes = view.FindControl<Control>(list)!.GetVisualDescendants().OfType<CheckBox>().ToList();
                Assert.Equal(2, boxes.Count);
                boxes.ForEach(box => box.IsChecked = true);
            }

            await vm.BrowseAwsSecretsAsync();
            // Two profiles times two regions give four entries, each region showing its seeded
            // secret, ordered by profile and then by region.
            Assert.Equal(
                new[] { "alpha eu-west-1 secret-eu-west-1", "alpha us-east-1 secret-us-east-1", "beta eu-west-1 secret-eu-west-1", "beta us-east-1 secret-us-east-1" },
                vm.AwsSecretEntries.Select(secret => $"{secret.ProfileName} {secret.Region} {secret.SecretName}"));
            var cards = Texts(view, "AwsSecretEntriesList");
            Assert.Contains("secret-eu-west-1", cards);
            Assert.Contains("Profile: beta", cards);
            Finish();
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", oldEndpoint);
            moto.Kill(entireProcessTree: true);
        }
    }

    [AvaloniaFact]
    public async Task UnreachableEndpointIsReported()
    {
        var (vm, _) = await StartAsync("aws-unreachable");
        (vm.AwsProfileName, vm.AwsAccessKeyId, vm.AwsSecretAccessKey) = ("alpha", "AKIAALPHA", "secret-alpha");
        var oldEndpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
        // Nothing is expected to listen on the fresh port, so the STS call fails.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", $"http://127.0.0.1:{FreePort()}");
        try
        {
            await vm.TestAwsProfileAsync();
        }
        finally
        {
            // Restored before the asserts, so a failure does not leave the override in place for
            // later tests.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", oldEndpoint);
        }

        Assert.Equal("AWS profile 'alpha' failed validation.", vm.AwsStatus);
        Assert.StartsWith("The AWS test could not reach STS", vm.AwsTestOutput);
        Finish();
    }
}
