/*
 * xUnit tests of LiteRegistrationManager and KeyManager covering argument checks, localized e-mail
 * feedback, the registration URL, rejected keys, registration stored through SettingsKeeper and
 * user info shared between apps. Expected texts come from the first language file, so they follow
 * whatever that file holds. Most managers are built by TestEnvironment.NewManager, whose module
 * initializer points application data at a fresh temporary folder.
 */
using System;
using AbFlexTrans;
using AbLiteRegistration.Logic;
using AbSettingsKeeper;
using Xunit;

namespace AbLiteRegistration.Tests
{
    public class LiteRegistrationManagerTests
    {
        private readonly LanguageInfo english = new AbFlexTrans.AbFlexTrans().AllLanguages[0];

        [Fact]
        public void ConstructorsRejectMissingArguments()
        {
            SettingsKeeper keeper = new SettingsKeeper("CtorApp");
            // Each missing argument throws ApplicationException: null language, null settings,
            // empty affiliate, null app name and an empty fifth argument.
            Assert.Throws<ApplicationException>(() => new LiteRegistrationManager(null, keeper, "af"));
            Assert.Throws<ApplicationException>(() => new LiteRegistrationManager(english, null, "af"));
            Assert.Throws<ApplicationException>(() => new LiteRegistrationManager(english, keeper, ""));
            Assert.Throws<ApplicationException>(() => new LiteRegistrationManager(english, keeper, "af", null));
            Assert.Throws<ApplicationException>(() => new LiteRegistrationManager(english, keeper, "af", "Short", ""));
        }

        [Fact]
        public void EmailInfoFeedbackGivesTheLocalizedProblem()
        {
            LiteRegistrationManager manager = new LiteRegistrationManager(english, new SettingsKeeper("MailApp"), "af");
            Assert.Equal(english.GetEntry("AbCore.AbNewsletterAbo.EmptyEmail"), manager.EmailInfoFeedback(""));
            Assert.Equal(english.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail"), manager.EmailInfoFeedback("no-at-sign.com"));
            // This address matches the pattern of InternetTools.IsEmailValidRegex, yet it is still
            // expected to be reported invalid.
            Assert.Equal(english.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail"), manager.EmailInfoFeedback("a@b.de"));
            Assert.Equal(english.GetEntry("AbCore.AbNewsletterAbo.SpamEmail"), manager.EmailInfoFeedback("someone@mailinator.com"));
            Assert.Equal(english.GetEntry("AbCore.AbNewsletterAbo.ShouldntStartWithWww"), manager.EmailInfoFeedback("www.someone@example.com"));
            Assert.Equal(string.Empty, manager.EmailInfoFeedback("someone@example.com"));
        }

        [Fact]
        public void GetRegistrationURLFillsAppCultureAndAffiliate()
        {
            // The app name, the language's culture and the affiliate passed to NewManager end up
            // in the query as a, l and af.
            Assert.Equal("https://www.regservice.example/register.php?a=UrlApp&l=en&af=testaffiliate", TestEnvironment.NewManager("UrlApp").GetRegistrationURL());
        }

        [Fact]
        public void RegisterWithWrongKeysStoresNothing()
        {
            LiteRegistrationManager manager = TestEnvironment.NewManager("KeyApp");
            Assert.False(manager.Register("WRONG-KEY"));
            Assert.False(manager.Register("zz"));
            // A fresh manager over a fresh SettingsKeeper shows that the failed keys left nothing
            // in the settings file.
            Assert.False(TestEnvironment.NewManager("KeyApp").IsRegistered(false, null, false));
        }

        [Fact]
        public void KeyManagerRules()
        {
            // Lower and upper case count the same, digits count their own value, and zero and the
            // separators count nothing. These values are pinned here so any change to the mapping
            // breaks the test.
            Assert.Equal(1, KeyManager.GetValueOfChar('i'));
            Assert.Equal(1, KeyManager.GetValueOfChar('I'));
            Assert.Equal(7, KeyManager.GetValueOfChar('7'));
            Assert.Equal(0, KeyManager.GetValueOfChar('0'));
            Assert.Equal(0, KeyManager.GetValueOfChar('-'));
            Assert.Equal(0, KeyManager.GetValueOfChar(' '));
            Assert.Equal(0, KeyManager.GetValueOfChar('_'));
            Assert.Equal(8, KeyManager.GetValueOfChar('C'));
            Assert.Equal(25 + 10, KeyManager.GetQuersumme("ZK"));
            Assert.Equal(50, KeyManager.GetQuersumme("AB"));
        }

        [Fact]
        public void RegistrationInSettingsKeeperIsSeenByANewSettingsKeeper()
        {
            TestEnvironment.NewManager("StoredApp").DoRegisterInSettingsKeeper();
            // Registration is read from the saved settings file of that app name only, and
            // unregistering clears it again.
            Assert.True(TestEnvironment.NewManager("StoredApp").IsRegistered(false, null, false));
            Assert.False(TestEnvironment.NewManager("OtherApp").IsRegistered(false, null, false));

            TestEnvironment.NewManager("StoredApp").DoUnRegisterInSettingsKeeper();
            Assert.False(TestEnvironment.NewManager("StoredApp").IsRegistered(false, null, false));
        }

        [Fact]
        public void UserInfoIsKeptForANewManager()
        {
            AbUserInfo info = new AbUserInfo { abid = "42", email = "jane@example.com", firstName = "Jane", lastName = "Doe" };
            info.entries["company"] = "Doe Ltd";
            TestEnvironment.NewManager("InfoApp").UserInfo = info;

            // A manager for another app reads the same data back, including the entries
            // dictionary, so the info is kept outside each app's settings.
            AbUserInfo read = new LiteRegistrationManager(english, new SettingsKeeper("OtherInfoApp"), "af").UserInfo;
            Assert.Equal("42", read.abid);
            Assert.Equal("jane@example.com", read.email);
            Assert.Equal("Jane", read.firstName);
            Assert.Equal("Doe", read.lastName);
            Assert.Equal("Doe Ltd", read.entries["company"]);
        }
    }
}
