using System.Globalization;

namespace item.Translation
{
    /// <summary>
    /// Represents a container for a language
    /// </summary>
    public class LanguageModel
    {
        /// <summary>
        /// The culture info for the associated language
        /// </summary>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Gets the native language name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Creates a language model using a language culture code
        /// </summary>
        /// <param name="cultureCode">a culture string (ex: en-CA)</param>
        public LanguageModel(string cultureCode)
        {
            // An unknown culture code makes the CultureInfo constructor throw, so the model is
            // never created.
            Culture = new CultureInfo(cultureCode);
            // NativeName gives the language in its own script, suited to a language picker.
            Name = Culture.NativeName;
        }
    }
}
