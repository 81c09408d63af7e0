/*
 * Pairs one character with its Morse code string as a record, so entries compare by value.
 */
namespace Ralvavel.Notes.Core.Models;

public sealed record MorseCodeEntry(char Symbol, string Code);
