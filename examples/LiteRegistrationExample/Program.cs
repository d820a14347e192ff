/*
 * Runs a LiteRegistrationManager for the app named on the command line, using the first language
 * file and that app's settings, and prints the result of each call. It then checks the app's PAD
 * files for the given version. All manager calls happen before the PAD check, and the exit code is
 * 0 even when PAD problems are listed.
 */
using System;
using System.Collections.Generic;
using AbFlexTrans;
using AbFlexTrans.Tests;
using AbLiteRegistration;
using AbSettingsKeeper;

namespace LiteRegistrationExample
{
    /// <summary>
    /// Usage: LiteRegistrationExample APPNAME VERSION EMAIL [KEY]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than three arguments end the run with exit code 2 before anything is loaded.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: LiteRegistrationExample APPNAME VERSION EMAIL [KEY]");
                return 2;
            }
            string appName = args[0], version = args[1], email = args[2];

            AbFlexTrans.AbFlexTrans abflextrans = new AbFlexTrans.AbFlexTrans();
            // This is the first file in sorted order; if there is no language file, the index
            // throws.
            LanguageInfo language = abflextrans.AllLanguages[0];
            SettingsKeeper settingsKeeper = new SettingsKeeper(appName);
            LiteRegistrationManager manager = new LiteRegistrationManager(language, settingsKeeper, "example", appName);

            Console.WriteLine("E-mail feedback: " + manager.EmailInfoFeedback(email));
            Console.WriteLine("Registration URL: " + manager.GetRegistrationURL());
            Console.WriteLine("Registered: " + manager.IsRegistered());
            // The key is tried only when a fourth argument is given.
            if (args.Length > 3)
                Console.WriteLine("Register with key: " + manager.Register(args[3]));
            AbUserInfo userInfo = new AbUserInfo { email = email };
            Console.WriteLine("Activation link request: " + manager.RequestRegistrationEmailWithActivationLink(userInfo));

            Dictionary<string, string> problems = new Dictionary<string, string>();
            // A null year means the PAD version must match version itself; problems are filled in
            // through ref.
            UnitTestHelper.CheckValidityOfPadFiles(ref problems, version, null, appName, abflextrans);
            Console.WriteLine("PAD problems: " + problems.Count);
            foreach (KeyValuePair<string, string> problem in problems)
                Console.WriteLine("  " + problem.Key + ": " + problem.Value);
            return 0;
        }
    }
}
