using System;
using System.Collections.Generic;
using System.IO;
using AbFlexTrans.Tests;
using Xunit;

namespace AbLiteRegistration.Tests
{
    /// <summary>
    /// Runs through stubs/run: the PAD files are put under STUBS_WWW for both hosts
    /// </summary>
    public class PadFileTests
    {
        /// <summary>
        /// A PAD that passes every check: version 2.1, English among the languages and a valid
        /// https info URL.
        /// </summary>
        private const string Good = "<?xml version=\"1.0\"?><XML_DIZ_INFO><Program_Version>2.1</Program_Version><Program_Language>English,German</Program_Language>"
            + "<Application_Info_URL>https://padapp.example/info</Application_Info_URL></XML_DIZ_INFO>";

        private static Dictionary<string, string> Check(string appName, string padOnDe, string padOnNet, string year = null)
        {
            string www = Environment.GetEnvironmentVariable("STUBS_WWW");
            foreach (KeyValuePair<string, string> pad in new Dictionary<string, string> { { "obrotia.de", padOnDe }, { "obrotia.net", padOnNet } })
            {
                // A null PAD writes no file, so that host answers 404.
                if (pad.Value == null)
                    continue;
                Directory.CreateDirectory(Path.Combine(www, pad.Key, "pad"));
                File.WriteAllText(Path.Combine(www, pad.Key, "pad", appName.ToLower() + ".xml"), pad.Value);
            }
            Dictionary<string, string> problems = new Dictionary<string, string>();
            UnitTestHelper.CheckValidityOfPadFiles(ref problems, "2.1", year, appName, new AbFlexTrans.AbFlexTrans());
            return problems;
        }

        [Fact]
        public void GoodPadOnBothHostsHasNoProblem()
        {
            Assert.Empty(Check("GoodPad", Good, Good));
        }

        [Fact]
        public void MissingOrNonXmlPadIsReported()
        {
            // A missing file and an HTML page are each reported for their host, under keys written
            // as they stand.
            Assert.Equal(new[] { "No PAD atobrotia.net" }, Check("HalfPad", Good, null).Keys);
            Assert.Equal(new[] { "No PAD atobrotia.de" }, Check("HtmlPad", "<html>not found</html>", Good).Keys);
        }

        [Fact]
        public void VersionMustMatchVersionOrYear()
        {
            string old = Good.Replace("2.1", "2009");
            Assert.Equal(new[] { "obrotia.de: Version doesn't match Pad-Version", "obrotia.net: Version doesn't match Pad-Version" }, Check("OldPad", old, old).Keys);
            // When year 2009 is passed, a PAD version equal to the year is accepted.
            Assert.Empty(Check("YearPad", old, old, "2009"));
        }

        [Fact]
        public void EveryLanguageMustBeInThePad()
        {
            Assert.Equal(new[] { "obrotia.de:English [en] not in PAD file" }, Check("GermanPad", Good.Replace("English,", ""), Good).Keys);
            // A space after a comma still finds English, while empty items between commas don't
            // count as languages.
            Assert.Equal(new[] { "obrotia.net:English [en] not in PAD file" }, Check("CommaPad", Good.Replace("English,German", "German, English"), Good.Replace("English,German", "German,,")).Keys);
            Assert.Equal(new[] { "obrotia.net: No languages in PAD file" }, Check("EmptyLanguagePad", Good, Good.Replace("English,German", "")).Keys);
        }

        [Fact]
        public void PadNeedsAValidWebsiteUrl()
        {
            string neither = Good.Replace("https://padapp.example/info", "not a url");
            string siteOnly = neither.Replace("</XML_DIZ_INFO>", "<Site_Site_URL>http://padapp.example/</Site_Site_URL></XML_DIZ_INFO>");
            // A valid Site_Site_URL is enough when the info URL is not a URL; with neither, that
            // host is reported.
            Assert.Empty(Check("SitePad", siteOnly, siteOnly));
            Assert.Equal(new[] { "Website references in obrotia.de not valid URLs" }, Check("NoUrlPad", neither, Good).Keys);
        }
    }
}
