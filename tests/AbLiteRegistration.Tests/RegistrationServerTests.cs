/*
 * Runs the registration calls against the stub proxy, which answers every registration-server
 * request with notfound and logs each request's host, path and query as one line. The tests check
 * both the results under that refusal and the exact requests sent.
 */
using System;
using System.IO;
using Xunit;

namespace AbLiteRegistration.Tests
{
    /// <summary>
    /// Runs through stubs/run: the stand-in for the registration server always refuses
    /// </summary>
    public class RegistrationServerTests
    {
        private static string RequestLog()
        {
            // The log holds the requests of the whole run, so tests use distinct app names and
            // addresses and only check that a line is contained.
            return File.ReadAllText(Environment.GetEnvironmentVariable("STUBS_LOG"));
        }

        [Fact]
        public void IsRegisteredAsksTheServerForTheSavedEmail()
        {
            LiteRegistrationManager manager = TestEnvironment.NewManager("ServerApp");
            manager.UserInfo = new AbUserInfo { email = "saved@example.com" };

            // A fresh manager called with no arguments asks the server about the saved e-mail at
            // two addresses, and the refusal means not registered.
            Assert.False(TestEnvironment.NewManager("ServerApp").IsRegistered());
            Assert.Contains("key.regservice.example/api.php?method=isEnabled&email=saved@example.com\n", RequestLog());
            Assert.Contains("www.regservice.example/checkreg.php?cm=saved@example.com&a=ServerApp\n", RequestLog());
        }

        [Fact]
        public void IsInClickedDbIsNotInDbAndErrorForAnInvalidEmail()
        {
            LiteRegistrationManager manager = TestEnvironment.NewManager("ClickedApp");
            Assert.Equal(LiteRegistrationManager.ClickedStatus.NotInDb, manager.IsInClickedDb("clicked@example.com", "ClickedApp"));
            Assert.Contains("key.regservice.example/api.php?method=isActivated&email=clicked@example.com&appName=ClickedApp\n", RequestLog());

            // An address without @ gives ERROR without any request, as the log shows.
            Assert.Equal(LiteRegistrationManager.ClickedStatus.ERROR, manager.IsInClickedDb("no-email", "ClickedApp"));
            Assert.DoesNotContain("no-email", RequestLog());
        }

        [Fact]
        public void ActivationLinkRequestIsRefused()
        {
            LiteRegistrationManager manager = TestEnvironment.NewManager("LinkApp");
            Assert.Equal(RegistrationCodeQualifier.Invalid, manager.RequestRegistrationEmailWithActivationLink(new AbUserInfo { email = "link@example.com" }, "short"));
            // The template name goes last in the query.
            Assert.Contains("&cm=link@example.com&", RequestLog());
            Assert.Contains("&emtemplate=short\n", RequestLog());
            Assert.Equal(RegistrationCodeQualifier.InvalidEmailAdress, manager.RequestRegistrationEmailWithActivationLink(new AbUserInfo { email = "bad" }));
        }

        [Fact]
        public void CallsSendTheirValues()
        {
            LiteRegistrationManager manager = TestEnvironment.NewManager("CallApp");
            Assert.True(manager.UnRegisterNewsletter("leave@example.com"));
            manager.ClickEmailLinkByCode("click@example.com", "OtherApp", "KEY1");
#pragma warning disable CS0618
            manager.RegisterAffiliateAndRegisterInNewsletter(new AbUserInfo { email = "affiliate@example.com", firstName = "Ann", lastName = "Lee" });
            manager.DeleteClickedFromDb("delete@example.com");
#pragma warning restore CS0618

            string log = RequestLog();
            Assert.Contains("key.regservice.example/api.php?method=unsubscribe&email=leave@example.com&unsubscribe=true\n", log);
            // The app name passed to the call is sent, not the manager's own.
            Assert.Contains("www.regservice.example/a.php?cm=click@example.com&a=OtherApp&k=KEY1\n", log);
            // Sends the manager's app name, culture and affiliate together with the user's e-mail
            // and names.
            Assert.Contains("regservice.example/k/regLiteAuto.do?mail=false&a=CallApp&l=en&af=testaffiliate&cm=affiliate@example.com&cf=Ann&cl=Lee\n", log);
            Assert.Contains("regservice.example/liteapi.php?command=remove&cm=delete@example.com\n", log);
        }
    }
}
