/*
 * Supplies the languages the app's texts come in, for the language setting.
 */
using System.Collections.Generic;
using BarcodeScanner.Models;

namespace BarcodeScanner.Helpers
{
    public class LanguageSupport
    {
        private LanguageSupport()
        {
        }

        public static LanguageSupport Instance { get; } = new LanguageSupport();

        // AppResources.resx (English) is the only resource set.
        public List<LanguageModel> LanguageList { get; } = new List<LanguageModel>
        {
            new LanguageModel { DisplayName = "English", ShortName = "en" }
        };
    }
}
