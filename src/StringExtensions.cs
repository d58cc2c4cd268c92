/*
 * Adds a character Contains test and an order-keeping removal of repeated characters to strings.
 */
using UnityEngine;
using System;

public static class StringExtensions {

	public static bool Contains(this string str, char character)
    {
        return str.IndexOf(character) != -1;
    }

    /// <summary>
    /// Keeps first occurrences only: "banana" becomes "ban".
    /// </summary>
    public static string GetUniqueCharacters(this string str)
    {
        var uniqueCharacters = string.Empty;
        foreach (var character in str)
        {
            if (!uniqueCharacters.Contains(character))
            {
                uniqueCharacters += character;
            }
        }
        return uniqueCharacters;
    }
}
