using System.Globalization;

namespace browserClient
{
    internal class UtilStrByteMode
    {
        /// <summary>
        /// True when the current culture's language is Japanese. The culture is read on every
        /// call, so a change of the default language applies to the next lookup.
        /// </summary>
        protected internal virtual bool isLocaleDefLangJPN()
        {
            return CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ja");
        }
    }
}
