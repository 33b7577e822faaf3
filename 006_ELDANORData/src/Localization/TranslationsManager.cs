/*
 * Turns translation XML into a Translation. The root element must be named root in any letter
 * case, its culture attribute becomes the culture, and each entry element's key attribute maps to
 * that element's trimmed text.
 */
using ELDANOR.Data.Models.Localization;
using System.Xml.Linq;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ELDANOR.Data.Controllers.Localization
{
    public static class TranslationsManager
    {
        public static Translation LoadTranslation(string xmlContent)
        {
            var root = XDocument.Parse(xmlContent);
            if (!string.Equals(root.Root?.Name.LocalName, "root", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new XmlException("Invalid root element: '" + (root.Root?.Name.LocalName ?? "NULL") + "', should be 'root'");
            }
            return ReadTranslationFromXml(root.Root);
        }
        private static Translation ReadTranslationFromXml(XElement rootElement)
        {
            var culture = rootElement.Attribute("culture")!.Value;

            // Child names are matched case-sensitively here, unlike the root check; a missing
            // culture or key attribute throws through the null-forgiving access.
            var entryElements = rootElement.Elements("entry").ToArray();
            if (entryElements.Length == 0)
            {
                throw new XmlException("Missing 'entry' elements");
            }

            var translations = new Dictionary<string, string>();
            foreach (var entryElement in entryElements)
            {
                var key = entryElement.Attribute("key")!.Value;
                var value = entryElement.Value.Trim();
                // For example, two entry elements with key "a" raise an XmlException instead of
                // the second one overwriting the first.
                if (translations.ContainsKey(key))
                {
                    throw new XmlException("Contains duplicate keys");
                }
                translations.Add(key, value);
            }
            return new Translation
            {
                Culture = culture,
                Entries = translations
            };
        }
    }
}
