using Ralvavel.Notes.Core.Models;
using Ralvavel.Notes.Core.Services;

namespace Ralvavel.Notes.UI.ViewModels;

/// <summary>
/// The fox hunt: scan for targets, take readings of one target at typed coordinates, and estimate
/// where it is.
/// </summary>
public sealed partial class MainViewModel
{
    private FoxHuntTargetDisplayItem? _selectedFoxHuntTarget;
    private bool _isFoxHuntRunning;

    public bool FoxHuntIncludeWifi
    {
        get => _foxHuntIncludeWifi;
        set => SetProperty(ref _foxHuntIncludeWifi, value);
    }

    public bool FoxHuntIncludeBluetooth
    {
        get => _foxHuntIncludeBluetooth;
        set => SetProperty(ref _foxHuntIncludeBluetooth, value);
    }

    public string FoxHuntLocationInput
    {
        get => _foxHuntLocationInput;
        set => SetProperty(ref _foxHuntLocationInput, value);
    }

    public GeoCoordinateFormat SelectedFoxHuntLocationFormat
    {
        get => _selectedFoxHuntLocationFormat;
        set => SetProperty(ref _selectedFoxHuntLocationFormat, value);
    }

    public string FoxHuntStatus
    {
        get => _foxHuntStatus;
        set => SetProperty(ref _foxHuntStatus, value);
    }

    public string FoxHuntGpsStatus
    {
        get => _foxHuntGpsStatus;
        set => SetProperty(ref _foxHuntGpsStatus, value);
    }

    public string FoxHuntEstimateSummary
    {
        get => _foxHuntEstimateSummary;
        set => SetProperty(ref _foxHuntEstimateSummary, value);
    }

    public string FoxHuntConfidenceText
    {
        get => _foxHuntConfidenceText;
        set => SetProperty(ref _foxHuntConfidenceText, value);
    }

    public FoxHuntPlotSnapshot FoxHuntPlotSnapshot
    {
        get => _foxHuntPlotSnapshot;
        set => SetProperty(ref _foxHuntPlotSnapshot, value);
    }

    public bool IsFoxHuntRunning
    {
        get => _isFoxHuntRunning;
        set => SetProperty(ref _isFoxHuntRunning, value);
    }

    /// <summary>
    /// Choosing another target shows that target's readings and estimate.
    /// </summary>
    public FoxHuntTargetDisplayItem? SelectedFoxHuntTarget
    {
        get => _selectedFoxHuntTarget;
        set
        {
            if (SetProperty(ref _selectedFoxHuntTarget, value))
            {
                RefreshFoxHuntEstimate();
            }
        }
    }

    public async Task RefreshFoxHuntTargetsAsync()
    {
        var scanResult = await ScanFoxHuntAsync();
        if (scanResult is null)
        {
            return;
        }

        var selectedId = SelectedFoxHuntTarget?.TargetId;
        FoxHuntTargets.Clear();
        foreach (var target in scanResult.Targets.OrderByDescending(target => target.CurrentSignalStrengthPercent ?? -1))
        {
            FoxHuntTargets.Add(BuildFoxHuntTarget(target));
        }

        SelectedFoxHuntTarget = FoxHuntTargets.FirstOrDefault(target => target.TargetId == selectedId) ?? FoxHuntTargets.FirstOrDefault();
        FoxHuntStatus = FoxHuntTargets.Count == 0
            ? "No targets were visible. " + scanResult.Summary
            : $"Found {FoxHuntTargets.Count} target(s). Pick one, then take readings from different spots.";
    }

    /// <summary>
    /// A reading is the selected target's signal in a fresh scan, taken at the typed coordinate.
    /// </summary>
    public async Task CaptureFoxHuntReadingAsync()
    {
        if (SelectedFoxHuntTarget is not { } target)
        {
            FoxHuntStatus = "Scan for targets and pick one before taking a reading.";
            return;
        }

        GeoCoordinate coordinate;
        try
        {
            coordinate = _foxHuntGeoTools.ParseCoordinate(FoxHuntLocationInput, SelectedFoxHuntLocationFormat);
        }
        catch (InvalidOperationException exception)
        {
            FoxHuntStatus = exception.Message;
            return;
        }

        var scanResult = await ScanFoxHuntAsync();
        if (scanResult is null)
        {
            return;
        }

        var current = scanResult.Targets.FirstOrDefault(candidate => candidate.TargetId == target.TargetId);
        var sample = new FoxHuntSignalSample
        {
            TargetId = target.TargetId,
            DisplayName = target.DisplayName,
            SourceKind = current?.SourceKind ?? FoxHuntSourceKind.Wifi,
            SignalStrengthPercent = current?.CurrentSignalStrengthPercent,
            Latitude = coordinate.Latitude,
            Longitude = coordinate.Longitude
        };
        if (!_foxHuntSamples.TryGetValue(target.TargetId, out var samples))
        {
            samples = [];
            _foxHuntSamples[target.TargetId] = samples;
        }

        samples.Add(sample);
        // The card is rebuilt so it shows the new reading count and this scan's signal (none when the target was not seen).
        var index = FoxHuntTargets.IndexOf(target);
        if (index >= 0)
        {
            FoxHuntTargets[index] = current is not null
                ? BuildFoxHuntTarget(current)
                : target with { CurrentSignalText = $"Signal: {FormatSignalStrength(null, true)}", SampleCountText = $"Readings: {samples.Count}" };
            SelectedFoxHuntTarget = FoxHuntTargets[index];
        }

        FoxHuntStatus = current is null
            ? $"{target.DisplayName} was not visible here; the reading counts as no signal."
            : $"Reading {samples.Count}: {FormatSignalStrength(sample.SignalStrengthPercent, true)} at {FormatCoordinates(sample.Latitude, sample.Longitude)}.";
        RefreshFoxHuntEstimate();
    }

    public void UseFoxHuntCoordinate(GeoCoordinate coordinate)
    {
        SelectedFoxHuntLocationFormat = GeoCoordinateFormat.DecimalDegrees;
        FoxHuntLocationInput = _foxHuntGeoTools.ConvertCoordinate(coordinate).DecimalDegreesText;
    }

    public void ClearFoxHuntSession()
    {
        _foxHuntSamples.Clear();
        FoxHuntTargets.Clear();
        SelectedFoxHuntTarget = null;
        RefreshFoxHuntEstimate();
        FoxHuntStatus = "Cleared the fox hunt session.";
    }

    private async Task<FoxHuntScanResult?> ScanFoxHuntAsync()
    {
        if (!FoxHuntIncludeWifi && !FoxHuntIncludeBluetooth)
        {
            FoxHuntStatus = "Check Wi-Fi and/or Bluetooth before scanning.";
            return null;
        }

        IsFoxHuntRunning = true;
        FoxHuntStatus = "Scanning for targets...";
        try
        {
            return await _foxHuntDiscovery.ScanAsync(FoxHuntIncludeWifi, FoxHuntIncludeBluetooth);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException or NotSupportedException)
        {
            FoxHuntStatus = exception.Message;
            return null;
        }
        finally
        {
            IsFoxHuntRunning = false;
        }
    }

    private FoxHuntTargetDisplayItem BuildFoxHuntTarget(FoxHuntTargetCandidate target) => new()
    {
        LastSeen = target.LastSeenUtc.ToLocalTime(),
        TargetId = target.TargetId,
        DisplayName = string.IsNullOrWhiteSpace(target.DisplayName) ? target.HardwareAddress : target.DisplayName,
        SourceText = target.SourceKind == FoxHuntSourceKind.Bluetooth ? "Bluetooth" : "Wi-Fi",
        HardwareAddressText = $"Address: {target.HardwareAddress}",
        CurrentSignalText = $"Signal: {FormatSignalStrength(target.CurrentSignalStrengthPercent, true)}",
        DetailsText = target.Details,
        SampleCountText = $"Readings: {(_foxHuntSamples.TryGetValue(target.TargetId, out var samples) ? samples.Count : 0)}"
    };

    private void RefreshFoxHuntEstimate()
    {
        FoxHuntReadings.Clear();
        var samples = SelectedFoxHuntTarget is { } target && _foxHuntSamples.TryGetValue(target.TargetId, out var found)
            ? found
            : [];
        foreach (var sample in samples.OrderByDescending(sample => sample.CapturedUtc))
        {
            FoxHuntReadings.Add(new FoxHuntReadingDisplayItem
            {
                CapturedAt = sample.CapturedUtc.ToLocalTime(),
                CoordinateText = FormatCoordinates(sample.Latitude, sample.Longitude),
                SignalText = $"Signal: {FormatSignalStrength(sample.SignalStrengthPercent, true)}"
            });
        }

        var estimate = _foxHuntService.EstimateTarget(samples);
        FoxHuntEstimateSummary = estimate.Summary;
        FoxHuntConfidenceText = samples.Count == 0 ? "Confidence: unavailable" : $"Confidence: {estimate.ConfidencePercent:0}%";
        FoxHuntPlotSnapshot = samples.Count == 0
            ? FoxHuntPlotSnapshot.CreateEmpty("Take one or more readings to plot your movement.")
            : new FoxHuntPlotSnapshot
            {
                Samples = samples.Select((sample, index) => new FoxHuntPlotPoint
                {
                    Latitude = sample.Latitude,
                    Longitude = sample.Longitude,
                    SignalStrengthPercent = sample.SignalStrengthPercent,
                    Label = $"{index + 1}"
                }).ToList(),
                EstimatedLatitude = estimate.EstimatedLatitude,
                EstimatedLongitude = estimate.EstimatedLongitude,
                EstimatedRadiusMeters = estimate.EstimatedRadiusMeters,
                ConfidencePercent = estimate.ConfidencePercent
            };
    }
}
