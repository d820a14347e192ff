using System;
using System.Collections.Generic;
using System.IO;

namespace AbFlexTrans
{
    /// <summary>
    /// Holds the translations of every language file in the folder "languages" beside the program
    /// </summary>
    public class AbFlexTrans
    {
        public List<LanguageInfo> AllLanguages { get; private set; }

        public AbFlexTrans()
        {
            AllLanguages = new List<LanguageInfo>();
            string folder = Path.Combine(AppContext.BaseDirectory, "languages");
            if (!Directory.Exists(folder))
                return;
            string[] files = Directory.GetFiles(folder, "*.xml");
            Array.Sort(files);
            foreach (string file in files)
                AllLanguages.Add(new LanguageInfo(file));
        }
    }
}
