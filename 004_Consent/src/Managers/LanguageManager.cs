using System;
using System.Collections.Generic;
using System.Linq;
using ConsentModule.Models;

namespace ConsentModule.Managers
{
    // The languages the consent texts are kept in (LCID), and the one the pages show and edit.
    public class LanguageManager
    {
        public event Action OnChange;

        public IEnumerable<Language> Languages { get; } = new List<Language>
        {
            new Language { LCID = 1030, Description = "Dansk", Culture = "da-DK", IsSelected = true },
            new Language { LCID = 1033, Description = "English", Culture = "en-US" }
        };

        public Language SelectedLanguage => Languages.First(x => x.IsSelected);

        public void SetLanguage(int lcid)
        {
            foreach (var language in Languages)
            {
                language.IsSelected = language.LCID == lcid;
            }
            OnChange?.Invoke();
        }
    }
}
