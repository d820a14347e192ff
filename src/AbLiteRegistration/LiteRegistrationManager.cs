/*
 * Tracks whether a lite-version app counts as registered and talks to a remote registration
 * service over HTTP. The registration flag lives in one SettingsKeeper entry: IsRegistered reads
 * it first and only then queries the server for newsletter membership and a previous activation.
 * Any successful check writes the flag through DoRegisterInSettingsKeeper, and Register does the
 * same after a local key check. User data is loaded lazily through UserInfoHelper, and its email
 * is the default for most server queries. Server answers are read by searching the downloaded text
 * for marker words, not by parsing it.
 */
using System;

using AbCommons.Internet;
using AbLiteRegistration.Properties;
using AbSettingsKeeper;
using AbFlexTrans;
using AbLiteRegistration.Logic;

namespace AbLiteRegistration
{
    /// <summary>
    /// This class provides features which makes licensing easier for lite-applications
    /// </summary>
    public class LiteRegistrationManager
    {
        /// <summary>
        /// Supplies localized messages and the culture name that is sent as the l parameter in
        /// registration URLs.
        /// </summary>
        private LanguageInfo language;
        private SettingsKeeper settingsKeeper;
        /// <summary>
        /// Comes from settingsKeeper.AppName in the first constructor and from the caller in the
        /// others; it is used for key validation and server queries.
        /// </summary>
        private string appName; // short
        private string affiliate;
        /// <summary>
        /// Cache behind UserInfo; it stays null until that property is first read or set.
        /// </summary>
        private AbUserInfo _userInfo;
        /// <summary>
        /// Backing field for UniqueKey, filled with a GUID on first read.
        /// </summary>
        private string _uniqueKey;
        /// <summary>
        /// Contains the customer's user data (can be empty if not yet filled by user). Is filled with the user data from the user info file by default
        /// </summary>
        public AbUserInfo UserInfo
        {
            get
            {
                // Lazy load: the helper runs only while the cache is null, so later reads return
                // the same object without touching the file again.
                if (_userInfo == null)
                    _userInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, false, null);
                return _userInfo;
            }
            // Stores what the helper returns for the given value, which is not necessarily the
            // object the caller passed.
            set { _userInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(value, false, null); }
        }

        /// <summary>
        /// Stays empty unless the five-argument constructor is used, in which case it is sent as
        /// longappid when requesting the activation mail.
        /// </summary>
        private string longAppName = string.Empty;

        /// <summary>
        /// Takes appName from the settings keeper; user info is not loaded here but on first access
        /// to UserInfo.
        /// </summary>
        public LiteRegistrationManager(LanguageInfo language, SettingsKeeper settingsKeeper, string affiliate)
        {
            // A language with zero entries is rejected too, because messages and the manual
            // registration URL are looked up from it.
            if (language == null || language.Entries.Count == 0)
                throw new ApplicationException("lang parameter is null or has no entries!");
            if (settingsKeeper == null)
                throw new ApplicationException("settingKeeper parameter is null!");
            if (string.IsNullOrEmpty(affiliate))
                throw new ApplicationException("affiliate parameter is null or empty!");

            this.language = language;
            this.settingsKeeper = settingsKeeper;
            this.appName = this.settingsKeeper.AppName;
            this.affiliate = affiliate;
        }

        public LiteRegistrationManager(LanguageInfo language, SettingsKeeper settingsKeeper, string affiliate, string appName)
        {
            if (language == null || language.Entries.Count == 0)
                throw new ApplicationException("lang parameter is null or has no entries!");
            if (settingsKeeper == null)
                throw new ApplicationException("settingKeeper parameter is null!");
            if (string.IsNullOrEmpty(affiliate))
                throw new ApplicationException("affiliate parameter is null or empty!");
            if (string.IsNullOrEmpty(appName))
                throw new ApplicationException("appName parameter is null or empty!");

            this.language = language;
            this.settingsKeeper = settingsKeeper;
            this.appName = appName;
            this.affiliate = affiliate;
            // Loads user info eagerly; the assignment goes through the setter, which hands the
            // loaded object to the helper a second time.
            UserInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, false, null);
        }

        public LiteRegistrationManager(LanguageInfo language, SettingsKeeper settingsKeeper, string affiliate, string shortAppName, string visibleLongAppName)
        {
            if (language == null || language.Entries.Count == 0)
                throw new ApplicationException("lang parameter is null or has no entries!");
            if (settingsKeeper == null)
                throw new ApplicationException("settingKeeper parameter is null!");
            if (string.IsNullOrEmpty(affiliate))
                throw new ApplicationException("affiliate parameter is null or empty!");
            if (string.IsNullOrEmpty(shortAppName))
                throw new ApplicationException("shortAppName parameter is null or empty!");
            if (string.IsNullOrEmpty(visibleLongAppName))
                throw new ApplicationException("visibleLongAppName parameter is null or empty!");

            this.language = language;
            this.settingsKeeper = settingsKeeper;
            this.appName = shortAppName;
            // The only place longAppName gets a value.
            this.longAppName = visibleLongAppName;
            this.affiliate = affiliate;
            UserInfo = UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, false, null);
        }

        /// <summary>
        /// Is true if DoRegisterInSettingsKeeper() has been called before.
        /// Otherwise the newsletter membership and the activation database are checked (if enabled)
        /// and on success the registration is stored in settingsKeeper.
        /// </summary>
        public bool IsRegistered(bool alsoCheckNewsletterMembershipFromAbUserInfoRegisteringInSettingsKeeperIfEmailInNewsletter = true, string usingNonDefaultEmail = null, bool alsoCheckDBforPreviousActivationClick = true)
        {
            bool value = false;
            // The flag counts only if the entry exists and its value is exactly "performed"; any
            // other value falls through to the online checks.
            SettingEntry e = settingsKeeper.GetEntry("abcore.literegistration.performed", "abcore");
            if (e != null && e.Value != null && e.Value.Equals("performed"))
            {
                value = true;
            }
            else
            {
                // Reading UserInfo here may trigger the lazy load; an explicit email argument
                // always wins over the stored one.
                if (usingNonDefaultEmail == null && UserInfo != null && !string.IsNullOrEmpty(UserInfo.email))
                {
                    usingNonDefaultEmail = UserInfo.email;
                }

                // Newsletter membership is tried first, and the check-reg query runs only when
                // that is disabled or fails. Either success persists the flag, so the next call
                // returns true without network access.
                if (alsoCheckNewsletterMembershipFromAbUserInfoRegisteringInSettingsKeeperIfEmailInNewsletter && IsRegisteredInNewsletter(usingNonDefaultEmail))
                {
                    DoRegisterInSettingsKeeper();
                    value = true;
                }
                else
                {
                    // Passes the appName field, not a per-call name.
                    if (alsoCheckDBforPreviousActivationClick && CallCheckRegPhp(usingNonDefaultEmail, appName))
                    {
                        DoRegisterInSettingsKeeper();
                        value = true;
                    }
                }
            }
            // False when every enabled check fails; nothing is written to the settings on failure.
            return value;
        }

        /// <summary>
        /// Is non empty if the parameter email is invalid.
        /// The returning string is localized with the language of the LiteRegistration Manager
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public string EmailInvalidFeedback(string email)
        {
            string message = string.Empty;
            if (email == null || string.IsNullOrEmpty(email)) message = language.GetEntry("AbCore.AbNewsletterAbo.EmptyEmail"); // muss angegeben werden
            else
                if (!InternetTools.IsEmailValidRegex(email) || email.Length < 7) message = language.GetEntry("AbCore.AbNewsletterAbo.InvalidEmail"); // email ist nicht gültig, bitte korrigieren
            else
                    if (InternetTools.IsEmailSpam(email)) message = language.GetEntry("AbCore.AbNewsletterAbo.SpamEmail"); // email ist gesperrt
            return message;
        }

        /// <summary>
        /// Similar to EmailInvalidFeedback but checks for www-account too
        /// The returning string is localized with the language of the LiteRegistration Manager
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public string EmailInfoFeedback(string email)
        {
            string message = EmailInvalidFeedback(email);

            // A null email already gets the empty-email message above, so StartsWith is reached
            // only for non-null input.
            if ((message == null || string.IsNullOrEmpty(message)) && email.StartsWith("www.")) message = language.GetEntry("AbCore.AbNewsletterAbo.ShouldntStartWithWww"); // www kann kein Benutzername sein

            return message;
        }

        public bool UnRegisterNewsletter(string email = null)
        {
            // Defaults to the stored user's email when none is given.
            if (email == null)
                email = UserInfo.email;

            string url = "https://key.regservice.example/api.php?method=unsubscribe&email=" + email + "&unsubscribe=true";

            // True means the request was sent after the regex check; the server's answer is not
            // read.
            if (InternetTools.IsEmailValidRegex(email))
            {
                InternetTools.DownloadURL(url);
                return true;
            }
            return false;
        }

        public bool CallCheckRegPhp(string email, string appName)
        {
            // Returns false without any network call when the email fails IsEmailValid or the app
            // name is empty.
            if (!InternetTools.IsEmailValid(email) || string.IsNullOrEmpty(appName)) return false;

            string url = null;

            url = "https://www.regservice.example/checkreg.php?cm=" + email + "&a=" + appName;

            string readHtml = InternetTools.DownloadURL(url);
            // Any response text containing "isvalid" counts as a previous activation.
            if (!(String.IsNullOrEmpty(readHtml)) && readHtml.Contains("isvalid"))
            {
                return true;
            }
            return false;
        }

        public enum ClickedStatus { NotInDb, InDbButNotClickedLink, InDbAndClickedLink, ERROR }

        public ClickedStatus IsInClickedDb(string email, string appName, string key = null)
        {
            // ERROR is also returned below for a null or empty response and for a response
            // containing none of the marker words.
            if (!InternetTools.IsEmailValid(email) || string.IsNullOrEmpty(appName)) return ClickedStatus.ERROR;

            string url = null;

            url = "https://key.regservice.example/api.php?method=isActivated&email=" + email + "&appName=" + appName;

            string readHtml = InternetTools.DownloadURL(url);
            if (!string.IsNullOrEmpty(readHtml))
            {

                // { isvalid|invalid }
                if (readHtml.Contains("isvalid") && readHtml.Contains("invalid"))
                {
                    return ClickedStatus.InDbAndClickedLink;
                }
                else if (readHtml.Contains("isvalid"))
                {
                    return ClickedStatus.InDbAndClickedLink;
                }
                else if (readHtml.Contains("invalid"))
                {
                    return ClickedStatus.InDbButNotClickedLink;
                }
                else if (readHtml.Contains("notfound"))
                {
                    return ClickedStatus.NotInDb;
                }
            }
            return ClickedStatus.ERROR;
        }

        public bool IsRegisteredInNewsletter(string email = null)
        {
            if (email == null && UserInfo != null && !string.IsNullOrEmpty(UserInfo.email))
                email = UserInfo.email;
            // An invalid or still-null email returns false without a request.
            if (!InternetTools.IsEmailValid(email)) return false;
            string url = "https://key.regservice.example/api.php?method=isEnabled&email=" + email;

            string readHtml = InternetTools.DownloadURL(url);
            if (string.IsNullOrEmpty(readHtml)) return false;
            // The match ignores case, so "True" or "TRUE" anywhere in the response counts as
            // enabled.
            return readHtml.ToLower().Contains("true");
        }

        /// <summary>
        /// Registers the lite version by checking if @registrationKey is valid in app "appName"
        /// </summary>
        /// <param name="registrationKey"></param>
        /// <returns></returns>
        public bool Register(string registrationKey)
        {
            // The key is tried as given and then upper-cased, because letter values differ by
            // case: GetValueOfChar gives 'A' (65-65)*4 = 0 but 'a' (97-65)*4 = 128. The character
            // sum must equal the checksum of appName or of a fixed name.
            bool b = KeyManagerCheck.IsValid(registrationKey, appName);

            if (!b)
                b = KeyManagerCheck.IsValid(registrationKey.ToUpper(), appName);

            if (b)
                DoRegisterInSettingsKeeper();
            return b;
        }

        /// <summary>
        /// Don't call from your internal code, only call from "outside" if you know what you're doing
        /// </summary>
        public void DoRegisterInSettingsKeeper()
        {
            // Writes exactly the value that IsRegistered compares against in its first step.
            settingsKeeper.SetEntry("abcore.literegistration.performed", "abcore", "performed");
        }

        public void DoUnRegisterInSettingsKeeper()
        {
            // Removes by key alone, without passing the group used when writing.
            settingsKeeper.RemoveEntry("abcore.literegistration.performed");
        }

        /// <summary>
        /// Returns the localized URL for the manual registration
        /// </summary>
        /// <returns></returns>
        public string GetRegistrationURL()
        {
            // Parameter order matters to the localized template: app name, culture name, then
            // affiliate.
            string[] s = { appName, language.LanguageCultureName, affiliate };
            return language.GetEntryWithParameter("AbCore.AbLiteRegistrationGUI.ManualURL", s);
        }

        /// <summary>
        /// requests an activation link by email from the registration server.
        /// The words "activation link" are not present in the transmitted url
        /// </summary>
        /// <returns></returns>
        public RegistrationCodeQualifier RequestRegistrationEmailWithActivationLink(AbUserInfo ui, string differentEmailTemplateNeeded = null)
        {
            // Only the regex check is applied here; an invalid address returns without a request.
            if (!InternetTools.IsEmailValidRegex(ui.email))
                return RegistrationCodeQualifier.InvalidEmailAdress;

            string[] s = null;
            // Placeholders 0 to 8 always exist; {9} is appended only when a template name is
            // given, so both arrays match the frame they are used with.
            string frame = "http://www.regservice.example/register.php?mail=true&a={0}&l={1}&af={2}&cm={3}&cf={4}&cl={5}&k={6}&uid={7}&longappid={8}";

            if (differentEmailTemplateNeeded != null)
            {
                frame += "&emtemplate={9}";
                s = new string[] { appName, language.LanguageCultureName, affiliate, ui.email, ui.firstName, ui.lastName, UniqueKey, ui.abid, longAppName, differentEmailTemplateNeeded };
            }
            else
                s = new string[] { appName, language.LanguageCultureName, affiliate, ui.email, ui.firstName, ui.lastName, UniqueKey, ui.abid, longAppName };

            // The string array binds to String.Format's params object[]. EscapeUriString then
            // escapes characters such as spaces in names while leaving the & and = that separate
            // the parameters.
            string url = String.Format(frame, s);
            url = System.Uri.EscapeUriString(url);

            string readHtml = InternetTools.DownloadURL(url);

            // A null response means no connection. Otherwise "registered" is checked first, then
            // responses shorter than 2 characters, then "isvalid"; everything else is Invalid.
            if (readHtml != null)
            {
                if (readHtml.Contains("registered"))
                    return RegistrationCodeQualifier.AlreadyRegistered;

                if (readHtml.Length < 2)
                    return RegistrationCodeQualifier.Invalid; // malformed
                if (readHtml.Contains("isvalid"))
                    return RegistrationCodeQualifier.Valid;
                return RegistrationCodeQualifier.Invalid;
            }
            else
                return RegistrationCodeQualifier.NoInternetConnection;
        }

        /// <summary>
        /// Is required by the registration server to generate mail for user after automatic lite registration
        /// </summary>
        public string UniqueKey
        {
            get
            {
                // A null or empty value, including one set by the caller, is replaced by a new
                // GUID. The key then stays stable for this instance and is sent as the k
                // parameter.
                if (string.IsNullOrEmpty(_uniqueKey))
                    _uniqueKey = Guid.NewGuid().ToString();
                return _uniqueKey;
            }
            set
            {
                _uniqueKey = value;
            }
        }

        public void ClickEmailLinkByCode(string email, string appname, string key)
        {
            string url = null;
            // Sends the request and ignores the response.
            url = "http://www.regservice.example/a.php?cm=" + email + "&a=" + appname + "&k=" + key;
            InternetTools.DownloadURL(url);
        }

        [Obsolete("Do not use anymore, is now done server side when the link in the mail is clicked")]
        public void RegisterAffiliateAndRegisterInNewsletter(AbUserInfo ui = null)
        {
            string url;
            // Uses the stored UserInfo when no user object is passed.
            if (ui == null)
                url = "https://regservice.example/k/regLiteAuto.do?mail=false&a=" + appName + "&l=" + language.LanguageCultureName + "&af=" + affiliate + "&cm=" + UserInfo.email + "&cf=" + UserInfo.firstName + "&cl=" + UserInfo.lastName;
            else
                url = "https://regservice.example/k/regLiteAuto.do?mail=false&a=" + appName + "&l=" + language.LanguageCultureName + "&af=" + affiliate + "&cm=" + ui.email + "&cf=" + ui.firstName + "&cl=" + ui.lastName;
            InternetTools.DownloadURL(url);
        }

        [Obsolete("Duplicated code, will be removed sooner or later")]
        public void RegisterAffiliateAndRegisterInNewsletter2(AbUserInfo ui)
        {
            string url;
            url = "https://regservice.example/k/regLiteAuto.do?mail=false&a=" + appName + "&l=" + language.LanguageCultureName + "&af=" + affiliate + "&cm=" + ui.email + "&cf=" + ui.firstName + "&cl=" + ui.lastName;
            InternetTools.DownloadURL(url);
        }

        /// <summary>
        /// Provides administrative options to remove emails from the server database
        /// Don't call from your app,
        /// just through AppTester or use command line
        /// </summary>
        [Obsolete("Don't use in client apps, just for unit tests and the apptester")]
        public void DeleteClickedFromDb(string email)
        {
            // Sends the remove command and ignores the response.
            string url = "https://regservice.example/liteapi.php?command=remove&cm=" + email;
            InternetTools.DownloadURL(url);
        }

        /// <summary>
        /// Removes old data of the current user from the server database
        /// </summary>
        [Obsolete("Don't use in client apps, just for unit tests and the apptester")]
        public void DeleteOldDataFromDb()
        {
            // Identifies the data to remove by app, culture, affiliate and the stored user's name
            // and email; the response is ignored.
            string url = "https://regservice.example/liteapi.php?remove=old&a=" + appName + "&l=" + language.LanguageCultureName + "&af=" + affiliate + "&cm=" + UserInfo.email + "&cf=" + UserInfo.firstName + "&cl=" + UserInfo.lastName;
            InternetTools.DownloadURL(url);
        }

    }

}
