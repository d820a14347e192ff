using System;
using System.IO;
using System.Runtime.CompilerServices;
using AbLiteRegistration;
using AbSettingsKeeper;
using Xunit;

// The tests share the user info file
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AbLiteRegistration.Tests
{
    public static class TestEnvironment
    {
        /// <summary>
        /// Points the user's application-data folder at a new temporary folder, so no test touches the real user's folders
        /// </summary>
        [ModuleInitializer]
        public static void UseTemporaryApplicationDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ablite-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public static LiteRegistrationManager NewManager(string appName)
        {
            return new LiteRegistrationManager(new AbFlexTrans.AbFlexTrans().AllLanguages[0], new SettingsKeeper(appName), "testaffiliate", appName);
        }
    }
}
