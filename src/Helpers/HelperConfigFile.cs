/*
 * Loads and saves the app's language setting in a JSON file named Config.cfg. Init reads the file,
 * converts the JSON to XML with JsonReaderWriterFactory and pulls out the Lang value. It sets
 * localeForced when the file's language differs from the current thread culture. CreateNewConfig
 * serializes the Config object with JavaScriptSerializer, indents it with FormatOutput and
 * overwrites the file. SaveConfig first copies the culture currently chosen in MainWindow.Helper
 * into Config, then writes it.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace PELRETEC.Helpers
{
    public class Config
    {
        public string Lang { get; set; }
    }

    public class HelperConfigFile
    {
        private const string ConfigPath = "Config.cfg";
        public Config Config = new Config();
        /// <summary>
        /// Stays true until Init has parsed the file, even if that file has no Lang entry.
        /// </summary>
        public bool ConfigIsNull = true;
        public bool LocaleArg;
        /// <summary>
        /// Holds the culture name read from the file; when LocaleArg is true, Init keeps whatever
        /// value is already here instead.
        /// </summary>
        public string CurrentCultureConfig = null;

        /// <summary>
        ///     Init configs
        /// </summary>
        /// <param name="localeForced"></param>
        public void Init(ref bool localeForced)
        {
            // A missing or unreadable file leaves strRdr null, so Init changes nothing and
            // ConfigIsNull stays true.
            StreamReader strRdr = null;
            try
            {
                strRdr = new StreamReader(ConfigPath);
            }
            catch
            {
                // ignored
            }

            if (strRdr != null)
            {
                var json = strRdr.ReadToEnd();
                strRdr.Close();

                //convert the JSON to XML representation
                XmlDictionaryReader reader =
                    JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json),
                        new XmlDictionaryReaderQuotas());

                // Malformed JSON makes XElement.Load throw; Init then returns early, leaving
                // ConfigIsNull true and localeForced unchanged.
                try
                {
                    var root = XElement.Load(reader);
                    if (!LocaleArg)
                    {
                        try
                        {
                            // The JSON-to-XML mapping turns each property into an element named
                            // after its key, so "//Lang" finds it at any depth; a missing key
                            // gives null.
                            CurrentCultureConfig = root.XPathSelectElement("//Lang")?.Value;
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    Config.Lang = CurrentCultureConfig;
                }
                catch
                {
                    return;
                }

                // Reached whenever parsing succeeded, even if no Lang value was found.
                ConfigIsNull = false;

                // Only the language part before the first hyphen is compared: "de-DE" against a
                // thread culture of "en-US" gives "de" vs "en" and forces the locale, while
                // "en-GB" against "en-US" does not; localeForced is never reset to false here.
                var configLanguage = CurrentCultureConfig?.Split('-').First();
                if (configLanguage != null &&
                    !configLanguage.Equals(Thread.CurrentThread.CurrentCulture.Name.Split('-').First()))
                    localeForced = true;
            }
        }

        /// <summary>
        ///     Creates new config file
        /// </summary>
        public void CreateNewConfig()
        {
            var jsonString = new JavaScriptSerializer().Serialize(Config);
            jsonString = FormatOutput(jsonString);
            // StreamWriter replaces any existing file, and WriteLine adds a trailing line break.
            using (var file = new StreamWriter(ConfigPath))
            {
                file.WriteLine(jsonString);
            }
        }

        /// <summary>
        /// Indents JSON one character at a time; characters inside quoted strings are copied
        /// unchanged. For {"Lang":"en-US"} it emits "{", a line break and one tab, then "Lang":, a
        /// tab, "en-US", and a line break before the closing brace at indentation 0.
        /// </summary>
        private static string FormatOutput(string jsonString)
        {
            var sb = new StringBuilder();
            var escaping = false;
            var inQuotes = false;
            var indentation = 0;

            foreach (var ch in jsonString)
            {
                // The character after a backslash is copied as is, so an escaped quote never
                // toggles inQuotes.
                if (escaping)
                {
                    escaping = false;
                    sb.Append(ch);
                }
                else
                {
                    if (ch == '\\')
                    {
                        escaping = true;
                        sb.Append(ch);
                    }
                    else if (ch == '\"')
                    {
                        inQuotes = !inQuotes;
                        sb.Append(ch);
                    }
                    else if (!inQuotes)
                    {
                        if (ch == ',')
                        {
                            sb.Append(ch);
                            sb.Append("\r\n");
                            sb.Append('\t', indentation);
                        }
                        else if (ch == '[' || ch == '{')
                        {
                            sb.Append(ch);
                            sb.Append("\r\n");
                            sb.Append('\t', ++indentation);
                        }
                        else if (ch == ']' || ch == '}')
                        {
                            sb.Append("\r\n");
                            // Serializer output has balanced brackets, so the indentation returns
                            // to zero at the final closing brace.
                            sb.Append('\t', --indentation);
                            sb.Append(ch);
                        }
                        else if (ch == ':')
                        {
                            sb.Append(ch);
                            sb.Append('\t');
                        }
                        else
                            sb.Append(ch);
                    }
                    else
                        sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        public void SaveConfig()
        {
            // Must come before CreateNewConfig, which serializes Config exactly as it stands.
            Config.Lang = MainWindow.Helper.CurrentCulture;
            CreateNewConfig();
        }
    }
}
