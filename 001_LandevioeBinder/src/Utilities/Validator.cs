/*
 * Argument guards that throw on failure and return nothing on success. The hex check rejects blank
 * input, an optional wrong length, then any character outside 0-9, a-f and A-F. The optional
 * variant only lets null through. The string check applies the same blank and length rules without
 * inspecting characters.
 */
using System;


namespace Landevio.eBinder.Utilities
{
    internal static class Validator
    {
        internal static void ValidateHex(string argument, string argumentName, int expectedLength = -1)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentNullException(argumentName);
            }

            // An expectedLength of -1 (the default) or below skips this check; e.g. 32 rejects a
            // 31-character string before any character is inspected.
            if (expectedLength > -1 && argument.Length != expectedLength)
            {
                throw new ArgumentException($"The length of the argument is invalid. Expecting lenght of {expectedLength}", argumentName);
            }

            foreach (var c in argument.ToCharArray())
            {
                var isHex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');

                if (!isHex)
                {
                    throw new ArgumentException("Not a valid Hex string.", argumentName);
                }
            }
        }

        internal static void ValidateOptionalHex(string argument, string argumentName, int expectedLength = -1)
        {
            // Only null is let through; an empty or whitespace string still reaches ValidateHex
            // and throws ArgumentNullException.
            if (argument == null) return;
            ValidateHex(argument, argumentName, expectedLength);
        }

        internal static void ValidateNonNullString(string argument, string argumentName, int expectedLength = -1)
        {
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentNullException(argumentName, "Cannot be a null, empty, or whitespace string.");
            }

            if (expectedLength > -1 && argument.Length != expectedLength)
            {
                throw new ArgumentException("The length of the argument is invalid.", argumentName);
            }
        }

        internal static void ValidateNonNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName, "Cannot be a null argument.");
            }
        }
    }
}
