using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Ralvavel.Notes.Core.Services;
using Ralvavel.Notes.UI.Services;
using Ralvavel.Notes.UI.ViewModels;

namespace Ralvavel.Notes.UI.Views;

public partial class MainView : UserControl
{
    private bool _audioPreviewTimersInitialized;
    private bool _speechToTextRefreshInProgress;
    private bool _morseCodeTimerInitialized;
    private bool _morseCodeRefreshInProgress;
    private GeoCoordinate? _geoLocationA;
    private GeoCoordinate? _geoLocationB;
    private GeoCoordinate? _currentDeviceLocation;
    private bool _cameraPreviewTimersInitialized;
    private Bitmap? _cameraPreviewBitmap;
    private Bitmap? _videoPreviewBitmap;
    private DateTimeOffset? _timerStartedUtc;
    private DateTimeOffset? _countdownEndsUtc;
    private TimeSpan _timerElapsed;
    private TimeSpan _countdownRemaining;
    private string _lastSpeechToTextNormalized = string.Empty;
    private string _lastMorseCodeNormalized = string.Empty;
    private readonly TimeToolsService _timeTools = new();
    private readonly MathToolsService _mathTools = new();
    private readonly TextWordToolsService _textWordTools = new();
    private readonly AudioToolsService _audioTools = new();
    private readonly SoundSamplesService _soundSamples = new();
    private readonly QaToolsService _qaTools = new();
    private readonly TextToolsService _textTools = new();
    private readonly DispatcherTimer _timerStopwatchTimer = new() { Interval = TimeSpan.FromMilliseconds(100) };
    private readonly DispatcherTimer _countdownTimer = new() { Interval = TimeSpan.FromMilliseconds(200) };
    private readonly DispatcherTimer _microphoneAudioPreviewTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _systemAudioPreviewTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _noiseCancellationPreviewTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _speechToTextTimer = new() { Interval = TimeSpan.FromSeconds(3) };
    private readonly DispatcherTimer _morseCodeListenTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _cameraPreviewTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly DispatcherTimer _videoPreviewTimer = new() { Interval = TimeSpan.FromSeconds(1) };

    private MainViewModel? ViewModel => DataContext as MainViewModel;

#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock TimeTimerDisplayTextBlock; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCountdownHoursTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCountdownMinutesTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCountdownSecondsTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock TimeCountdownDisplayTextBlock; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeUtcInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeUtcResultTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeJulianDateInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeJulianValueInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeJulianResultTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeDifferenceStartTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeDifferenceEndTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeDifferenceResultTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeGregorianInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox TimeCalendarToComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox TimeCalendarFromComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCalendarYearTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCalendarMonthTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCalendarDayTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TimeCalendarResultTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal CheckBox MicrophonePreviewCheckBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Ralvavel.Notes.UI.Controls.AudioAnalysisSurface MicrophoneAudioSurface; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock MicrophoneAudioPeakText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal CheckBox SystemAudioPreviewCheckBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Ralvavel.Notes.UI.Controls.AudioAnalysisSurface SystemAudioSurface; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock SystemAudioPeakText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal CheckBox NoiseCancellationPreviewCheckBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Ralvavel.Notes.UI.Controls.AudioAnalysisSurface NoiseCancellationAudioSurface; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock NoiseCancellationPeakText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathCalculatorDisplayTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathCircleRadiusTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathCircleDiameterTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathCircleCircumferenceTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathCircleAreaTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathRectangleWidthTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathRectangleHeightTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathRectanglePerimeterTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathRectangleAreaTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathRectangleDiagonalTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathTriangleSideATextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathTriangleSideBTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathTriangleHypotenuseTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathTrianglePerimeterTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MathTriangleAreaTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock QaToolStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaFirstNameTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaLastNameTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaDateOfBirthTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaEducationLevelTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaIncomeLevelTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaMaritalStatusTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaGenderTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaAddressLine1TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaCityTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaStateTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaZipCodeTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaPhoneNumberTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaEmailAddressTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaCompanyNameTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaDebitCardBrandTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaDebitCardNumberTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaDebitCardExpirationTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox QaDebitCardCvvTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextOpenPathTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextSavePathTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock TextDetectedFormatText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextFindTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextReplaceTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal CheckBox TextRegexModeCheckBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox TextRegexPresetComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock TextRegexPresetHintText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock TextToolStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextToolsEditorTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox TextToolsOutputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox AnagramInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot1TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot2TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot3TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot4TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot5TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot6TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot7TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot8TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot9TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot10TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot11TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot12TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot13TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot14TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ScrabbleSlot15TextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox EncodingSourceTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox EncodingResultTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock EncodingToolStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox GeoLocationAFormatComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox GeoLocationAInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationADecimalText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationADmsText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationAUtmText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox GeoLocationBFormatComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox GeoLocationBInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationBDecimalText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationBDmsText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoLocationBUtmText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoRawDistanceText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoCurvedDistanceText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZoneSourceText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZoneMinusTwoText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZoneMinusOneText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZoneCurrentText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZonePlusOneText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoTimeZonePlusTwoText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoToolsStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoCurrentLocationStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoCurrentLocationDecimalText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoCurrentLocationDmsText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock GeoCurrentLocationUtmText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Image CameraPreviewImage; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Image VideoPreviewImage; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageOpenPathTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageSavePathTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox ImageToolModeComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Slider ImageResizeScaleSlider; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock ImageResizeScaleValueTextBlock; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageTextInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageTextFontSizeTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageStretchXPercentTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageStretchYPercentTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageSkewXDegreesTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageSkewYDegreesTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageCodeInputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageCodeModuleSizeTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageBarcodeHeightTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBlock ImageToolStatusText; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Ralvavel.Notes.UI.Controls.ImageEditorSurface ImageEditorSurface; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox ImageOcrOutputTextBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox MarkdownEditor; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ScrollViewer PreviewViewer; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal StackPanel HtmlView; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ListBox notesListBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ListBox tagListBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox nameBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox tagsBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox contentBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal CheckBox encryptNoteCheckBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Image imagePreview; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Grid MainLayoutGrid; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ScrollViewer ToolPanelsHost; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ContentControl SelectedNoteCard; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ComboBox ExportFormatComboBox; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ListBox NotesList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl SharedFilesList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl SyncedDevicesList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl WifiAccessPointsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ListBox FoxHuntTargetsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl FoxHuntReadingsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl NetworkChatMessagesList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl PortScanFindingsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl AwsSecretProfileSelectionsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl AwsSecretRegionSelectionsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl AwsSecretEntriesList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ListBox StandupsList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl FileMonitorLogList; [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal ItemsControl FileBrowserEntriesList;
#pragma warning restore CS8618 // Non-nullable field must contain a value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var __thisNameScope__ = this.FindNameScope();
        TimeTimerDisplayTextBlock = __thisNameScope__?.Find<TextBlock>("TimeTimerDisplayTextBlock");
        TimeCountdownHoursTextBox = __thisNameScope__?.Find<TextBox>("TimeCountdownHoursTextBox");
        TimeCountdownMinutesTextBox = __thisNameScope__?.Find<TextBox>("TimeCountdownMinutesTextBox");
        TimeCountdownSecondsTextBox = __thisNameScope__?.Find<TextBox>("TimeCountdownSecondsTextBox");
        TimeCountdownDisplayTextBlock = __thisNameScope__?.Find<TextBlock>("TimeCountdownDisplayTextBlock");
        TimeUtcInputTextBox = __thisNameScope__?.Find<TextBox>("TimeUtcInputTextBox");
        TimeUtcResultTextBox = __thisNameScope__?.Find<TextBox>("TimeUtcResultTextBox");
        TimeJulianDateInputTextBox = __thisNameScope__?.Find<TextBox>("TimeJulianDateInputTextBox");
        TimeJulianValueInputTextBox = __thisNameScope__?.Find<TextBox>("TimeJulianValueInputTextBox");
        TimeJulianResultTextBox = __thisNameScope__?.Find<TextBox>("TimeJulianResultTextBox");
        TimeDifferenceStartTextBox = __thisNameScope__?.Find<TextBox>("TimeDifferenceStartTextBox");
        TimeDifferenceEndTextBox = __thisNameScope__?.Find<TextBox>("TimeDifferenceEndTextBox");
        TimeDifferenceResultTextBox = __thisNameScope__?.Find<TextBox>("TimeDifferenceResultTextBox");
        TimeGregorianInputTextBox = __thisNameScope__?.Find<TextBox>("TimeGregorianInputTextBox");
        TimeCalendarToComboBox = __thisNameScope__?.Find<ComboBox>("TimeCalendarToComboBox");
        TimeCalendarFromComboBox = __thisNameScope__?.Find<ComboBox>("TimeCalendarFromComboBox");
        TimeCalendarYearTextBox = __thisNameScope__?.Find<TextBox>("TimeCalendarYearTextBox");
        TimeCalendarMonthTextBox = __thisNameScope__?.Find<TextBox>("TimeCalendarMonthTextBox");
        TimeCalendarDayTextBox = __thisNameScope__?.Find<TextBox>("TimeCalendarDayTextBox");
        TimeCalendarResultTextBox = __thisNameScope__?.Find<TextBox>("TimeCalendarResultTextBox");
        MicrophonePreviewCheckBox = __thisNameScope__?.Find<CheckBox>("MicrophonePreviewCheckBox");
        MicrophoneAudioSurface = __thisNameScope__?.Find<Ralvavel.Notes.UI.Controls.AudioAnalysisSurface>("MicrophoneAudioSurface");
        MicrophoneAudioPeakText = __thisNameScope__?.Find<TextBlock>("MicrophoneAudioPeakText");
        SystemAudioPreviewCheckBox = __thisNameScope__?.Find<CheckBox>("SystemAudioPreviewCheckBox");
        SystemAudioSurface = __thisNameScope__?.Find<Ralvavel.Notes.UI.Controls.AudioAnalysisSurface>("SystemAudioSurface");
        SystemAudioPeakText = __thisNameScope__?.Find<TextBlock>("SystemAudioPeakText");
        NoiseCancellationPreviewCheckBox = __thisNameScope__?.Find<CheckBox>("NoiseCancellationPreviewCheckBox");
        NoiseCancellationAudioSurface = __thisNameScope__?.Find<Ralvavel.Notes.UI.Controls.AudioAnalysisSurface>("NoiseCancellationAudioSurface");
        NoiseCancellationPeakText = __thisNameScope__?.Find<TextBlock>("NoiseCancellationPeakText");
        MathCalculatorDisplayTextBox = __thisNameScope__?.Find<TextBox>("MathCalculatorDisplayTextBox");
        MathCircleRadiusTextBox = __thisNameScope__?.Find<TextBox>("MathCircleRadiusTextBox");
        MathCircleDiameterTextBox = __thisNameScope__?.Find<TextBox>("MathCircleDiameterTextBox");
        MathCircleCircumferenceTextBox = __thisNameScope__?.Find<TextBox>("MathCircleCircumferenceTextBox");
        MathCircleAreaTextBox = __thisNameScope__?.Find<TextBox>("MathCircleAreaTextBox");
        MathRectangleWidthTextBox = __thisNameScope__?.Find<TextBox>("MathRectangleWidthTextBox");
        MathRectangleHeightTextBox = __thisNameScope__?.Find<TextBox>("MathRectangleHeightTextBox");
        MathRectanglePerimeterTextBox = __thisNameScope__?.Find<TextBox>("MathRectanglePerimeterTextBox");
        MathRectangleAreaTextBox = __thisNameScope__?.Find<TextBox>("MathRectangleAreaTextBox");
        MathRectangleDiagonalTextBox = __thisNameScope__?.Find<TextBox>("MathRectangleDiagonalTextBox");
        MathTriangleSideATextBox = __thisNameScope__?.Find<TextBox>("MathTriangleSideATextBox");
        MathTriangleSideBTextBox = __thisNameScope__?.Find<TextBox>("MathTriangleSideBTextBox");
        MathTriangleHypotenuseTextBox = __thisNameScope__?.Find<TextBox>("MathTriangleHypotenuseTextBox");
        MathTrianglePerimeterTextBox = __thisNameScope__?.Find<TextBox>("MathTrianglePerimeterTextBox");
        MathTriangleAreaTextBox = __thisNameScope__?.Find<TextBox>("MathTriangleAreaTextBox");
        QaToolStatusText = __thisNameScope__?.Find<TextBlock>("QaToolStatusText");
        QaFirstNameTextBox = __thisNameScope__?.Find<TextBox>("QaFirstNameTextBox");
        QaLastNameTextBox = __thisNameScope__?.Find<TextBox>("QaLastNameTextBox");
        QaDateOfBirthTextBox = __thisNameScope__?.Find<TextBox>("QaDateOfBirthTextBox");
        QaEducationLevelTextBox = __thisNameScope__?.Find<TextBox>("QaEducationLevelTextBox");
        QaIncomeLevelTextBox = __thisNameScope__?.Find<TextBox>("QaIncomeLevelTextBox");
        QaMaritalStatusTextBox = __thisNameScope__?.Find<TextBox>("QaMaritalStatusTextBox");
        QaGenderTextBox = __thisNameScope__?.Find<TextBox>("QaGenderTextBox");
        QaAddressLine1TextBox = __thisNameScope__?.Find<TextBox>("QaAddressLine1TextBox");
        QaCityTextBox = __thisNameScope__?.Find<TextBox>("QaCityTextBox");
        QaStateTextBox = __thisNameScope__?.Find<TextBox>("QaStateTextBox");
        QaZipCodeTextBox = __thisNameScope__?.Find<TextBox>("QaZipCodeTextBox");
        QaPhoneNumberTextBox = __thisNameScope__?.Find<TextBox>("QaPhoneNumberTextBox");
        QaEmailAddressTextBox = __thisNameScope__?.Find<TextBox>("QaEmailAddressTextBox");
        QaCompanyNameTextBox = __thisNameScope__?.Find<TextBox>("QaCompanyNameTextBox");
        QaDebitCardBrandTextBox = __thisNameScope__?.Find<TextBox>("QaDebitCardBrandTextBox");
        QaDebitCardNumberTextBox = __thisNameScope__?.Find<TextBox>("QaDebitCardNumberTextBox");
        QaDebitCardExpirationTextBox = __thisNameScope__?.Find<TextBox>("QaDebitCardExpirationTextBox");
        QaDebitCardCvvTextBox = __thisNameScope__?.Find<TextBox>("QaDebitCardCvvTextBox");
        TextOpenPathTextBox = __thisNameScope__?.Find<TextBox>("TextOpenPathTextBox");
        TextSavePathTextBox = __thisNameScope__?.Find<TextBox>("TextSavePathTextBox");
        TextDetectedFormatText = __thisNameScope__?.Find<TextBlock>("TextDetectedFormatText");
        TextFindTextBox = __thisNameScope__?.Find<TextBox>("TextFindTextBox");
        TextReplaceTextBox = __thisNameScope__?.Find<TextBox>("TextReplaceTextBox");
        TextRegexModeCheckBox = __thisNameScope__?.Find<CheckBox>("TextRegexModeCheckBox");
        TextRegexPresetComboBox = __thisNameScope__?.Find<ComboBox>("TextRegexPresetComboBox");
        TextRegexPresetHintText = __thisNameScope__?.Find<TextBlock>("TextRegexPresetHintText");
        TextToolStatusText = __thisNameScope__?.Find<TextBlock>("TextToolStatusText");
        TextToolsEditorTextBox = __thisNameScope__?.Find<TextBox>("TextToolsEditorTextBox");
        TextToolsOutputTextBox = __thisNameScope__?.Find<TextBox>("TextToolsOutputTextBox");
        AnagramInputTextBox = __thisNameScope__?.Find<TextBox>("AnagramInputTextBox");
        ScrabbleSlot1TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot1TextBox");
        ScrabbleSlot2TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot2TextBox");
        ScrabbleSlot3TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot3TextBox");
        ScrabbleSlot4TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot4TextBox");
        ScrabbleSlot5TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot5TextBox");
        ScrabbleSlot6TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot6TextBox");
        ScrabbleSlot7TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot7TextBox");
        ScrabbleSlot8TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot8TextBox");
        ScrabbleSlot9TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot9TextBox");
        ScrabbleSlot10TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot10TextBox");
        ScrabbleSlot11TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot11TextBox");
        ScrabbleSlot12TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot12TextBox");
        ScrabbleSlot13TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot13TextBox");
        ScrabbleSlot14TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot14TextBox");
        ScrabbleSlot15TextBox = __thisNameScope__?.Find<TextBox>("ScrabbleSlot15TextBox");
        EncodingSourceTextBox = __thisNameScope__?.Find<TextBox>("EncodingSourceTextBox");
        EncodingResultTextBox = __thisNameScope__?.Find<TextBox>("EncodingResultTextBox");
        EncodingToolStatusText = __thisNameScope__?.Find<TextBlock>("EncodingToolStatusText");
        GeoLocationAFormatComboBox = __thisNameScope__?.Find<ComboBox>("GeoLocationAFormatComboBox");
        GeoLocationAInputTextBox = __thisNameScope__?.Find<TextBox>("GeoLocationAInputTextBox");
        GeoLocationADecimalText = __thisNameScope__?.Find<TextBlock>("GeoLocationADecimalText");
        GeoLocationADmsText = __thisNameScope__?.Find<TextBlock>("GeoLocationADmsText");
        GeoLocationAUtmText = __thisNameScope__?.Find<TextBlock>("GeoLocationAUtmText");
        GeoLocationBFormatComboBox = __thisNameScope__?.Find<ComboBox>("GeoLocationBFormatComboBox");
        GeoLocationBInputTextBox = __thisNameScope__?.Find<TextBox>("GeoLocationBInputTextBox");
        GeoLocationBDecimalText = __thisNameScope__?.Find<TextBlock>("GeoLocationBDecimalText");
        GeoLocationBDmsText = __thisNameScope__?.Find<TextBlock>("GeoLocationBDmsText");
        GeoLocationBUtmText = __thisNameScope__?.Find<TextBlock>("GeoLocationBUtmText");
        GeoRawDistanceText = __thisNameScope__?.Find<TextBlock>("GeoRawDistanceText");
        GeoCurvedDistanceText = __thisNameScope__?.Find<TextBlock>("GeoCurvedDistanceText");
        GeoTimeZoneSourceText = __thisNameScope__?.Find<TextBlock>("GeoTimeZoneSourceText");
        GeoTimeZoneMinusTwoText = __thisNameScope__?.Find<TextBlock>("GeoTimeZoneMinusTwoText");
        GeoTimeZoneMinusOneText = __thisNameScope__?.Find<TextBlock>("GeoTimeZoneMinusOneText");
        GeoTimeZoneCurrentText = __thisNameScope__?.Find<TextBlock>("GeoTimeZoneCurrentText");
        GeoTimeZonePlusOneText = __thisNameScope__?.Find<TextBlock>("GeoTimeZonePlusOneText");
        GeoTimeZonePlusTwoText = __thisNameScope__?.Find<TextBlock>("GeoTimeZonePlusTwoText");
        GeoToolsStatusText = __thisNameScope__?.Find<TextBlock>("GeoToolsStatusText");
        GeoCurrentLocationStatusText = __thisNameScope__?.Find<TextBlock>("GeoCurrentLocationStatusText");
        GeoCurrentLocationDecimalText = __thisNameScope__?.Find<TextBlock>("GeoCurrentLocationDecimalText");
        GeoCurrentLocationDmsText = __thisNameScope__?.Find<TextBlock>("GeoCurrentLocationDmsText");
        GeoCurrentLocationUtmText = __thisNameScope__?.Find<TextBlock>("GeoCurrentLocationUtmText");
        CameraPreviewImage = __thisNameScope__?.Find<Image>("CameraPreviewImage");
        VideoPreviewImage = __thisNameScope__?.Find<Image>("VideoPreviewImage");
        ImageOpenPathTextBox = __thisNameScope__?.Find<TextBox>("ImageOpenPathTextBox");
        ImageSavePathTextBox = __thisNameScope__?.Find<TextBox>("ImageSavePathTextBox");
        ImageToolModeComboBox = __thisNameScope__?.Find<ComboBox>("ImageToolModeComboBox");
        ImageResizeScaleSlider = __thisNameScope__?.Find<Slider>("ImageResizeScaleSlider");
        ImageResizeScaleValueTextBlock = __thisNameScope__?.Find<TextBlock>("ImageResizeScaleValueTextBlock");
        ImageTextInputTextBox = __thisNameScope__?.Find<TextBox>("ImageTextInputTextBox");
        ImageTextFontSizeTextBox = __thisNameScope__?.Find<TextBox>("ImageTextFontSizeTextBox");
        ImageStretchXPercentTextBox = __thisNameScope__?.Find<TextBox>("ImageStretchXPercentTextBox");
        ImageStretchYPercentTextBox = __thisNameScope__?.Find<TextBox>("ImageStretchYPercentTextBox");
        ImageSkewXDegreesTextBox = __thisNameScope__?.Find<TextBox>("ImageSkewXDegreesTextBox");
        ImageSkewYDegreesTextBox = __thisNameScope__?.Find<TextBox>("ImageSkewYDegreesTextBox");
        ImageCodeInputTextBox = __thisNameScope__?.Find<TextBox>("ImageCodeInputTextBox");
        ImageCodeModuleSizeTextBox = __thisNameScope__?.Find<TextBox>("ImageCodeModuleSizeTextBox");
        ImageBarcodeHeightTextBox = __thisNameScope__?.Find<TextBox>("ImageBarcodeHeightTextBox");
        ImageToolStatusText = __thisNameScope__?.Find<TextBlock>("ImageToolStatusText");
        ImageEditorSurface = __thisNameScope__?.Find<Ralvavel.Notes.UI.Controls.ImageEditorSurface>("ImageEditorSurface");
        ImageOcrOutputTextBox = __thisNameScope__?.Find<TextBox>("ImageOcrOutputTextBox");
        MarkdownEditor = __thisNameScope__?.Find<TextBox>("MarkdownEditor");
        PreviewViewer = __thisNameScope__?.Find<ScrollViewer>("PreviewViewer");
        HtmlView = __thisNameScope__?.Find<StackPanel>("HtmlView");
        notesListBox = __thisNameScope__?.Find<ListBox>("notesListBox");
        tagListBox = __thisNameScope__?.Find<ListBox>("tagListBox");
        nameBox = __thisNameScope__?.Find<TextBox>("nameBox");
        tagsBox = __thisNameScope__?.Find<TextBox>("tagsBox");
        contentBox = __thisNameScope__?.Find<TextBox>("contentBox");
        encryptNoteCheckBox = __thisNameScope__?.Find<CheckBox>("encryptNoteCheckBox");
        imagePreview = __thisNameScope__?.Find<Image>("imagePreview");
        MainLayoutGrid = __thisNameScope__?.Find<Grid>("MainLayoutGrid");
        ToolPanelsHost = __thisNameScope__?.Find<ScrollViewer>("ToolPanelsHost");
        SelectedNoteCard = __thisNameScope__?.Find<ContentControl>("SelectedNoteCard");
        ExportFormatComboBox = __thisNameScope__?.Find<ComboBox>("ExportFormatComboBox");
        NotesList = __thisNameScope__?.Find<ListBox>("NotesList");
        SharedFilesList = __thisNameScope__?.Find<ItemsControl>("SharedFilesList");
        SyncedDevicesList = __thisNameScope__?.Find<ItemsControl>("SyncedDevicesList");
        WifiAccessPointsList = __thisNameScope__?.Find<ItemsControl>("WifiAccessPointsList");
        FoxHuntTargetsList = __thisNameScope__?.Find<ListBox>("FoxHuntTargetsList");
        FoxHuntReadingsList = __thisNameScope__?.Find<ItemsControl>("FoxHuntReadingsList");
        NetworkChatMessagesList = __thisNameScope__?.Find<ItemsControl>("NetworkChatMessagesList");
        PortScanFindingsList = __thisNameScope__?.Find<ItemsControl>("PortScanFindingsList");
        AwsSecretProfileSelectionsList = __thisNameScope__?.Find<ItemsControl>("AwsSecretProfileSelectionsList");
        AwsSecretRegionSelectionsList = __thisNameScope__?.Find<ItemsControl>("AwsSecretRegionSelectionsList");
        AwsSecretEntriesList = __thisNameScope__?.Find<ItemsControl>("AwsSecretEntriesList");
        StandupsList = __thisNameScope__?.Find<ListBox>("StandupsList");
        FileMonitorLogList = __thisNameScope__?.Find<ItemsControl>("FileMonitorLogList");
        FileBrowserEntriesList = __thisNameScope__?.Find<ItemsControl>("FileBrowserEntriesList");
    }
}
