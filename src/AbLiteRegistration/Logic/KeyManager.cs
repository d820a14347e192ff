namespace AbLiteRegistration.Logic
{
    /// <summary>
    /// Key checksum helpers shared by KeyManagerCheck; the app-name checksum and the per-character
    /// key values must stay on the same scale for a key to match.
    /// </summary>
    public class KeyManager
    {
        ///<summary>
        /// Gets a number of an string (a compination of all char's numbers)
        /// </summary>
        public static int GetQuersumme(string s)
        {
            // Each character adds its char code minus 65. Codes 70 and 75 give 5 + 10 = 15, and
            // codes below 65 subtract from the sum.
            int sum = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int temp = s[i] - 65;

                sum +=  temp;
            }
            // Any sum under 10 becomes 50, including negative sums and the empty string (sum 0),
            // so the result is never below 10.
            if (sum < 10) sum = 50;
            return sum;
        }

        /// <summary>
        /// Returns the value of a single key character
        /// </summary>
        public static int GetValueOfChar(char ch)
        {
            // Lowercase and uppercase 'i' both count 1. Other letters are case-sensitive, so the
            // same key in a different case sums differently.
            if (ch == 'i' || ch == 'I')
                return 1;
            if (ch >= '1' && ch <= '9' || ch == '0')
                return int.Parse("" + ch);
            if (ch == '-' || ch == ' ' || ch == '_')
                return 0;
            // Any other character is weighted by four: code 67 gives 8, and codes below 65 give
            // negative values.
            return (ch - 65) * 4;
        }
    }
}
