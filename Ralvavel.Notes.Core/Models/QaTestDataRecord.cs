/*
 * Holds one record of string fields and renders it three ways: a one-line pipe-separated summary,
 * indented JSON, and nested XML. All three output every field, and none validates or formats the
 * values, so empty fields still produce their labels or elements. The record is init-only, so each
 * rendering reflects the values it was built with.
 */
using System.Text.Json;
using System.Xml.Linq;

namespace Ralvavel.Notes.Core.Models;

public sealed class QaTestDataRecord
{
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string DateOfBirth { get; init; } = string.Empty;
    public string EducationLevel { get; init; } = string.Empty;
    public string IncomeLevel { get; init; } = string.Empty;
    public string MaritalStatus { get; init; } = string.Empty;
    public string Gender { get; init; } = string.Empty;
    public string AddressLine1 { get; init; } = string.Empty;
    public string City { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    public string ZipCode { get; init; } = string.Empty;
    public string PhoneNumber { get; init; } = string.Empty;
    public string EmailAddress { get; init; } = string.Empty;
    public string CompanyName { get; init; } = string.Empty;
    public string DebitCardBrand { get; init; } = string.Empty;
    public string DebitCardNumber { get; init; } = string.Empty;
    public string DebitCardExpiration { get; init; } = string.Empty;
    public string DebitCardCvv { get; init; } = string.Empty;

    /// <summary>
    /// Joins eleven labelled parts with " | ". Trim only strips outer spaces, so with empty names
    /// the Name part becomes "Name:", and empty address fields leave "Address: , ," in the text.
    /// </summary>
    public string ToInlineText() =>
        string.Join(
            " | ",
        [
            $"Name: {FirstName} {LastName}".Trim(),
            $"DOB: {DateOfBirth}",
            $"Education: {EducationLevel}",
            $"Income: {IncomeLevel}",
            $"Marital Status: {MaritalStatus}",
            $"Gender: {Gender}",
            $"Address: {AddressLine1}, {City}, {State} {ZipCode}".Trim(),
            $"Phone: {PhoneNumber}",
            $"Email: {EmailAddress}",
            $"Company: {CompanyName}",
            $"Debit Card: {DebitCardBrand} {DebitCardNumber} Exp {DebitCardExpiration} CVV {DebitCardCvv}"
        ]);

    /// <summary>
    /// Uses System.Text.Json defaults except for indentation, so property names keep their
    /// PascalCase spelling; a new options instance is built on every call.
    /// </summary>
    public string ToJson() =>
        JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });

    /// <summary>
    /// Builds a qaTestData root with one camelCase child per field, grouping the four card fields
    /// under a debitCard element; XDocument.ToString gives indented XML without a declaration.
    /// </summary>
    public string ToXml() =>
        new XDocument(
            new XElement("qaTestData",
                new XElement("firstName", FirstName),
                new XElement("lastName", LastName),
                new XElement("dateOfBirth", DateOfBirth),
                new XElement("educationLevel", EducationLevel),
                new XElement("incomeLevel", IncomeLevel),
                new XElement("maritalStatus", MaritalStatus),
                new XElement("gender", Gender),
                new XElement("addressLine1", AddressLine1),
                new XElement("city", City),
                new XElement("state", State),
                new XElement("zipCode", ZipCode),
                new XElement("phoneNumber", PhoneNumber),
                new XElement("emailAddress", EmailAddress),
                new XElement("companyName", CompanyName),
                new XElement("debitCard",
                    new XElement("brand", DebitCardBrand),
                    new XElement("number", DebitCardNumber),
                    new XElement("expiration", DebitCardExpiration),
                    new XElement("cvv", DebitCardCvv)))).ToString();
}
