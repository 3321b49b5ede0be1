using System;

namespace ixrinia.ApplicationContext
{
    public static class TransactionExtensions
    {
        /// <summary>
        /// Throws for a null input; an index outside the string throws from the array write.
        /// </summary>
        public static string ReplaceAt(this string input, int index, char newChar)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            char[] chars = input.ToCharArray();
            chars[index] = newChar;
            return new string(chars);
        }
        
        /// <summary>
        /// Validates the alphanumeric name by ensuring that the first character is a letter,
        /// and the remainder of the string is letters, digits, or underscores.
        /// </summary>
        /// <param name="name">The Name to Validate.</param>
        /// <returns>True if the name is alphanumeric, otherwise false.</returns>
        public static bool ValidateName(this string name)
        {
            // An empty name passes, since the loop never runs; a null name throws.
            for (int i = 0; i < name.Length; i++)
            {
                var c = name[i];

                // Letters and underscores are allowed anywhere, including first, while digits are
                // rejected only in the first position.
                if (!char.IsLetter(c) && (c != '_') && !((char.IsDigit(c) && i > 0)))
                    return false;
            }

            return true;
        }
    }
}
