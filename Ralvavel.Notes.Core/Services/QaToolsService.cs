using System.Globalization;
using System.Text;
using Ralvavel.Notes.Core.Models;

namespace Ralvavel.Notes.Core.Services;

public sealed class QaToolsService
{
    private static readonly string[] FirstNames =
    [
        "Avery", "Blake", "Casey", "Dana", "Elliot", "Finley", "Harper", "Jordan",
        "Kendall", "Logan", "Morgan", "Parker", "Quinn", "Riley", "Sawyer", "Taylor"
    ];

    private static readonly string[] LastNames =
    [
        "Anderson", "Brooks", "Carter", "Dalton", "Ellis", "Foster", "Garcia", "Hughes",
        "Jensen", "Keller", "Lawson", "Morales", "Nolan", "Porter", "Reyes", "Sullivan"
    ];

    private static readonly string[] StreetNames =
    [
        "Maple", "Oak", "Cedar", "Pine", "Elm", "Willow", "Lakeview", "Sunset", "Highland", "River"
    ];

    private static readonly string[] StreetSuffixes = ["Street", "Avenue", "Road", "Lane", "Drive", "Court", "Way"];

    /// <summary>
    /// Each city carries its state and the first three digits of a ZIP code used there, so the
    /// generated address stays plausible.
    /// </summary>
    private static readonly (string City, string State, string ZipPrefix)[] Cities =
    [
        ("Springfield", "IL", "627"),
        ("Madison", "WI", "537"),
        ("Boulder", "CO", "803"),
        ("Austin", "TX", "787"),
        ("Portland", "OR", "972"),
        ("Raleigh", "NC", "276"),
        ("Columbus", "OH", "432"),
        ("Tucson", "AZ", "857"),
        ("Albany", "NY", "122"),
        ("Tampa", "FL", "336")
    ];

    private static readonly string[] EducationLevels =
    [
        "High School Diploma", "Some College", "Associate Degree", "Bachelor's Degree",
        "Master's Degree", "Doctorate"
    ];

    private static readonly string[] IncomeLevels =
    [
        "Under $25,000", "$25,000 - $49,999", "$50,000 - $74,999", "$75,000 - $99,999",
        "$100,000 - $149,999", "$150,000 or more"
    ];

    private static readonly string[] MaritalStatuses = ["Single", "Married", "Divorced", "Widowed", "Separated"];

    private static readonly string[] Genders = ["Female", "Male", "Non-binary"];

    private static readonly string[] CompanyWords =
    [
        "Summit", "Harbor", "Bright", "Northwind", "Blue Ridge", "Ironwood", "Clearwater", "Silverline"
    ];

    private static readonly string[] CompanySuffixes = ["Labs", "Logistics", "Solutions", "Systems", "Partners", "Foods"];

    private static readonly string[] EmailDomains = ["example.com", "example.net", "example.org"];

    /// <summary>
    /// Card-processor test BINs published for debit testing (Stripe's Visa debit 4000 0566... and
    /// Mastercard debit 5200 8282...). Only the prefix is fixed; the rest is random plus a Luhn
    /// check digit.
    /// </summary>
    private static readonly (string Brand, string Bin)[] DebitCardBins =
    [
        ("Visa Debit", "400056"),
        ("Mastercard Debit", "520082")
    ];

    /// <summary>
    /// Every value is freshly randomized. Phone numbers use the fictional 555-01xx range and email
    /// addresses use the reserved example.* domains, so nothing points at a real contact.
    /// </summary>
    public QaTestDataRecord GenerateTestData()
    {
        var random = Random.Shared;
        var firstName = Pick(FirstNames);
        var lastName = Pick(LastNames);
        var (city, state, zipPrefix) = Pick(Cities);
        var (brand, bin) = Pick(DebitCardBins);
        var today = DateTime.Today;
        var dateOfBirth = today.AddYears(-random.Next(18, 81)).AddDays(-random.Next(0, 365));
        var expiration = today.AddMonths(random.Next(12, 61));

        return new QaTestDataRecord
        {
            FirstName = firstName,
            LastName = lastName,
            DateOfBirth = dateOfBirth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            EducationLevel = Pick(EducationLevels),
            IncomeLevel = Pick(IncomeLevels),
            MaritalStatus = Pick(MaritalStatuses),
            Gender = Pick(Genders),
            AddressLine1 = $"{random.Next(100, 10000)} {Pick(StreetNames)} {Pick(StreetSuffixes)}",
            City = city,
            State = state,
            ZipCode = zipPrefix + random.Next(0, 100).ToString("D2", CultureInfo.InvariantCulture),
            PhoneNumber = $"({random.Next(201, 990)}) 555-01{random.Next(0, 100):D2}",
            EmailAddress = $"{firstName}.{lastName}{random.Next(1, 100)}@{Pick(EmailDomains)}".ToLowerInvariant(),
            CompanyName = $"{Pick(CompanyWords)} {Pick(CompanySuffixes)}",
            DebitCardBrand = brand,
            DebitCardNumber = BuildLuhnNumber(bin, 16),
            DebitCardExpiration = expiration.ToString("MM/yy", CultureInfo.InvariantCulture),
            DebitCardCvv = random.Next(0, 1000).ToString("D3", CultureInfo.InvariantCulture)
        };
    }

    private static T Pick<T>(T[] values) => values[Random.Shared.Next(values.Length)];

    /// <summary>
    /// Fills random digits after the prefix, then appends the digit that makes the Luhn sum a
    /// multiple of 10.
    /// </summary>
    private static string BuildLuhnNumber(string prefix, int length)
    {
        var builder = new StringBuilder(prefix, length);
        while (builder.Length < length - 1)
        {
            builder.Append((char)('0' + Random.Shared.Next(10)));
        }

        // Walking from the right of the partial number, the digits that will sit in even
        // positions once the check digit is appended are the ones doubled.
        var sum = 0;
        for (var position = 0; position < builder.Length; position++)
        {
            var digit = builder[builder.Length - 1 - position] - '0';
            if (position % 2 == 0)
            {
                digit *= 2;
                if (digit > 9)
                {
                    digit -= 9;
                }
            }

            sum += digit;
        }

        builder.Append((char)('0' + (10 - sum % 10) % 10));
        return builder.ToString();
    }
}
