/*
 * Looks up localized strings from an embedded resource set through one shared instance, which
 * Initialize creates and Engine exposes; Engine stays null until Initialize runs. SetCulture
 * stores the UI culture and raises CultureChanged, and the one-argument TranslateString reads that
 * culture on each call. A key with no entry comes back as text instead of an error.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Resources;
using System.Threading;
using System.Reflection;

namespace item.Translation
{
    public class TranslationEngine
    {
        private ResourceManager _TranslationProvider;
        private static TranslationEngine _engine;

        public event EventHandler CultureChanged;

        public CultureInfo CurrentCulture
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }
            private set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                // Setting the default as well lets threads that have not set their own UI culture
                // use the same language.
                CultureInfo.DefaultThreadCurrentUICulture = value;
            }
        }

        public static TranslationEngine Engine
        {
            get { return _engine; }
            private set { _engine = value; }
        }

        private TranslationEngine()
        {
            _TranslationProvider = new ResourceManager("item.ControllerCore.Translation.TextResources.Resources", Assembly.GetExecutingAssembly());
        }

        public static void Initialize()
        {
            Engine = new TranslationEngine();
        }

        public void SetCulture(CultureInfo culture)
        {
            CurrentCulture = culture;
            // Handlers run after the culture is stored, so CurrentCulture already returns the new
            // value inside them.
            OnCultureChanged();
        }

        public string TranslateString(string key)
        {
            return TranslateString(key, CurrentCulture);
        }

        public string TranslateString(string key, CultureInfo culture)
        {
            try
            {
                // Any exception from the resource lookup leaves val null, so the key fallback
                // below is used.
                string val = null;
                try
                {
                    val = _TranslationProvider.GetString(key, culture);
                }
                catch
                {

                }
                // An empty or whitespace-only value counts as missing, the same as no entry. A
                // missing key falls back to its part after the last '_', or to the key itself.
                if (string.IsNullOrWhiteSpace(val))
                {
                    try
                    {
                        if(key.Contains('_'))
                        {
                            // Example: a key "Menu_File_Open" with no entry returns "Open".
                            return key.Substring(key.LastIndexOf('_') + 1);
                        }
                    }
                    catch (Exception){ }

                    return key;
                }
                // The resource text holds escapes as literal backslash sequences, and these become
                // real newline, carriage return and tab characters.
                return val.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t");
            }
            catch
            {
                if (!string.IsNullOrWhiteSpace(key))
                    throw new Exception("Missing translation key: " + key + " in culture: " + culture.DisplayName);
                return key;
            }
        }

        private void OnCultureChanged()
        {
            CultureChanged?.Invoke(this, new EventArgs());
        }
    }
}
