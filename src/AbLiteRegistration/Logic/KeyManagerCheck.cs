namespace AbLiteRegistration.Logic
{
    public class KeyManagerCheck
    {
        /// <summary>
        /// Checks whether the sum of the key's character values matches the checksum of the app name or of the fallback name
        /// </summary>
        public static bool IsValid(string key, string appName)
        {
            // A null key throws here. An empty key sums to 0 and can never match, because
            // GetQuersumme never returns less than 10.
            int s = 0;
            for (int i = 0; i < key.Length; i++)
                s += KeyManager.GetValueOfChar(key[i]);
            bool res1 = s == KeyManager.GetQuersumme(appName);
            // A key summing to the checksum of "Obrotia" is accepted for every app name.
            bool res2 = s == KeyManager.GetQuersumme("Obrotia");
            return res1 || res2;
        }
    }
}
