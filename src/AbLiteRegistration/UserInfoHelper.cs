using System;
using System.IO;
using System.Text.Json;

namespace AbLiteRegistration
{
    public static class UserInfoHelper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Writes userInfo to the user info file that the apps share and returns it; if userInfo is null, returns what the file holds.
        /// </summary>
        /// <param name="keepExistingFile">If true, an existing file is left as it is</param>
        /// <param name="folder">Folder of the file; null for the Obrotia folder under the user's application-data folder</param>
        public static AbUserInfo SetAndReturnUserInfoFromObrotiaFolderFile(AbUserInfo userInfo, bool keepExistingFile, string folder)
        {
            if (folder == null)
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia");
            string file = Path.Combine(folder, "userinfo.json");

            if (userInfo != null && !(keepExistingFile && File.Exists(file)))
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, JsonSerializer.Serialize(userInfo, options));
                return userInfo;
            }
            if (!File.Exists(file))
                return new AbUserInfo();
            return JsonSerializer.Deserialize<AbUserInfo>(File.ReadAllText(file), options);
        }
    }
}
