using System;
using System.Collections.Generic;
using System.IO;
using AbCommons.Collections;
using AbCommons.Internet;
using AbFlexTrans.Tests;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;

namespace AbFlexTrans.Tests
{
    /// <summary>
    /// Insert some common unittest runtime routines, to prevent duplicate code in you abflextrans projects. Just make sure you copy a current version of this file over from AbLite.
    /// </summary>
    public class UnitTestHelper : AbCommons.Tests.UnitTestHelperBase
    {
		#region Problemchecks

		/// <summary>
		/// Check the PAD-Files on the registration servers
		/// </summary>
		/// <param name="Problems">Key = Short description of error; value = longer description of error</param>
		/// <param name="version">Version/year to look for</param>
		/// <param name="year">Alternative version/year to look for (for example year of version, if version is e.g. 2008; may be null/empty)</param>
		/// <param name="myAppName">Name of Product that should be found in PAD file</param>
        public static void CheckValidityOfPadFiles(ref Dictionary<string, string> Problems,string version, string year, string myAppName, AbFlexTrans abflextrans)
		{
			// Turns an empty year into null so it never matches a PAD version and prints as empty
			// in the message.
			if (String.IsNullOrEmpty(year)) year = null;
            if (abflextrans == null) abflextrans = new AbFlexTrans();

            // These values build the PAD URL and the version check, so nothing useful can run
            // without them.
            if ( String.IsNullOrEmpty(myAppName) || String.IsNullOrEmpty(version))
                throw new ApplicationException("Please make sure that at least the variables 'myAppName' and 'version' at the beginning of this UnitTest are properly configured");
                                
            // Both hosts are checked independently. Keys carry the host name, so the same problem
            // found on each site stays a separate entry.
            DictionaryHelper<string, string>.Merge(GetPadProblems("obrotia.de", year, abflextrans, myAppName, version), ref Problems);
            DictionaryHelper<string, string>.Merge(GetPadProblems("obrotia.net", year, abflextrans, myAppName, version), ref Problems);            
		}

        /// <summary>
        /// Use this to get the problems with the specified PAD file at specified host
        /// </summary>
        /// <param name="version">Version/year to look for</param>
        /// <param name="year">Alternative version/year to look for (for example year of version, if version is e.g. 2008; may be null/empty)</param>
        /// <param name="myAppName">Name of Product that should be found in PAD file</param>
        private static Dictionary<string, string> GetPadProblems(string hostUrl,string year, AbFlexTrans abflextrans, string myAppName, string version)
        {
            //Problems found
            Dictionary<string, string> Problems = new Dictionary<string, string>();

            bool applicationInfoUrlInvalid = false;
            bool mainWebsiteUrlInvalid = false;


            //Validate UrlsInPad
            var padUrl = String.Concat("http://", hostUrl, "/pad/",myAppName.ToLower(), ".xml");
            var padContents = InternetTools.DownloadURL(padUrl);

            // A missing download or a non-XML page, such as an error page, is reported as a
            // missing PAD rather than as a parse exception.
            if (String.IsNullOrEmpty (padContents) || !padContents.TrimStart().StartsWith("<?xml"))
            {
                Problems.Add("No PAD at" + hostUrl, "Make sure you have a padfile under " +padUrl + " or that your UnitTest looks for the right place.");
            }
            else
                try
                {

                  #region XmlValidation

                  //Get XmlDocument from downloaded contents
				  XmlDocument xmlDoc = new XmlDocument();
				  // Stops the parser from fetching external DTDs or entities that the downloaded
				  // PAD refers to.
				  xmlDoc.XmlResolver = null;
				  xmlDoc.LoadXml(padContents);		

                  // Look if the PAD-File has a valid URL in the Application_Info_URL-Tag
                  #region Application_Info_URL Check
                  var ApplicationInfoUrlNodes = xmlDoc.GetElementsByTagName("Application_Info_URL");
                  if (ApplicationInfoUrlNodes.Count >= 1)
                  {
                      var websiteUrl = ApplicationInfoUrlNodes[0].InnerText;
                      if (String.IsNullOrEmpty(websiteUrl) || !InternetTools.IsValidUrl(websiteUrl))
                      {
                          applicationInfoUrlInvalid = true;
                      }
                  }
                  else
                  {
                      applicationInfoUrlInvalid = true;  
                  }           
                                      
                  #endregion



                  #region Site_Site_URL Check
                  // Check, if the website of the application (so the home page of it, not the PAD url) is a valid URL
                  var MainSiteUrlNodes = xmlDoc.GetElementsByTagName("Site_Site_URL");

                  // Site_Site_URL is read only when Application_Info_URL is missing or invalid, so
                  // a problem is reported only when neither element holds a valid URL.
                  if (applicationInfoUrlInvalid)
                  {
                      if (MainSiteUrlNodes.Count > 0)
                      {
                          var websiteUrl = MainSiteUrlNodes[0].InnerText;
                          if (String.IsNullOrEmpty(websiteUrl) || !InternetTools.IsValidUrl(websiteUrl))
                              mainWebsiteUrlInvalid = true;
                      }
                      else
                          mainWebsiteUrlInvalid = true;                
                  }

                  if (mainWebsiteUrlInvalid)
                  {
                      Problems.Add("Website references in " + hostUrl + " not valid URLs", "Make sure your PAD under " + padUrl + " has a valid URL mentioned in the Element 'Site_Site_URL' or 'Application_Info_URL', like http://www." + hostUrl + "/" + myAppName.ToLower()+ ".php");
                  }
                  #endregion




                  #region Product-Version

                  // If the document has no Program_Version element, the indexer returns null and
                  // the NullReferenceException ends in the catch below. The Program_Language
                  // lookup after this behaves the same way.
                  var ProductVersion =  xmlDoc.GetElementsByTagName("Program_Version")[0].InnerText;

                  // Because an empty year was turned into null, a PAD holding an empty version
                  // string still fails this check unless the expected version is empty too.
                  if (ProductVersion != version && ProductVersion != year)
                  {
                          Problems.Add(hostUrl + ": Version doesn't match Pad-Version", "Neither Version '" + version
                              + "', nor Year '"
                              +  year 
                              + "' match PAD-Version '"
                              + ProductVersion + "'");
                  }

                #endregion
              

              
                  #region Product-Languages
                  //Validate Language Version(requires AbFlexTrans and having mentioned all available languages in pad file)
                  XmlNode LanguagesNode = xmlDoc.GetElementsByTagName("Program_Language")[0];
                  // An element that is present but empty is reported once as a whole, not once for
                  // each language.
                  if (!string.IsNullOrEmpty(LanguagesNode.InnerText))
                  {
                      List<string> PadLanguages = new List<string>(LanguagesNode.InnerText.ToLower().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));


                      // Every language known to abflextrans must appear in the PAD. Languages
                      // listed only in the PAD are not reported.
                      foreach (LanguageInfo info in abflextrans.AllLanguages)
                      {
                          bool Found = false;
                          string lang = info.LanguageName.ToLower();
                          int bracketpos = lang.IndexOf('[');
                          if (bracketpos >= 1)
                          {
                              // Drops the bracketed suffix together with the character before it,
                              // so "german [de]" (bracket at 7) becomes "german". The check for at
                              // least 1 keeps Remove from getting -1 when the bracket comes first.
                              lang = lang.Remove(bracketpos-1);
                          }
                          foreach (string padLang in PadLanguages)
                          {
                              // This is a substring match. A PAD entry of "german" also counts for
                              // a longer name that contains it. Entries are trimmed and empty ones
                              // (from ",,") dropped, so they can't match every language.
                              if (lang.Contains(padLang))
                              {
                                  Found = true;
                              }
                          }

                          if (!Found)
                          {
                              Problems.Add(hostUrl + ":" + info.LanguageName + " not in PAD file", info.LanguageName + " should be mentioned in Element Program_Language of PAD file located at " + padUrl);
                          }
                      }
                  }
                  else
                  {
                      Problems.Add(hostUrl + ": No languages in PAD file", "There should be " + abflextrans.AllLanguages.Count + " languages in PAD file under " + padUrl);
                  } 
	             
                #endregion
              #endregion
             } 
             catch (Exception )
             {                   
                 
                // Any failure after parsing starts lands here, including a duplicate key from two
                // languages with the same name. Problems already added for this host stay in the
                // result.
                Problems.Add(hostUrl + ": Exception reading PAD", "Make sure you have a valid padfile under " + padUrl +  " or that your UnitTest works correctly.");
             }

            return Problems;
        }
		#endregion
	}

}
