/*
 * Loads user-defined switches and collections from Constructor.json, or from Constructor.ini if
 * the JSON file is absent. The JSON is converted to XML and walked with LINQ to XML. Each entry in
 * the switches array becomes a CustomSwitch only when its Type is Gp, Service, Scheduler or
 * Registry and every field that type requires is non-empty; any other entry is skipped. Each entry
 * in the collections array becomes a Collection with an Id, a Header and a list of strings. Both
 * lists are rebuilt on every call, and any exception ends the read, keeping only what was added so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using PELRETEC.Controls;

namespace PELRETEC.Helpers
{
    /// <summary>
    /// One entry of the collections array; Switches holds the text of each element in that entry's
    /// Switches array.
    /// </summary>
    public class Collection
    {
        // ReSharper disable InconsistentNaming
        public string Id { get; set; }
        public string Header { get; set; }
        public List<string> Switches { get; set; }
        // ReSharper restore InconsistentNaming
    }

    public class HelperExtensionFile
    {
        private const string PrivacyExtensionFilePath = "Constructor";
        public List<CustomSwitch> CustomSwitches;
        public List<Collection> Collections;

        /// <summary>
        ///     Reads the custom switches and collections from the extension file
        /// </summary>
        public void ReadExtensionFile()
        {
            try
            {
                // Created before anything that can throw, so callers see empty lists rather than
                // null when reading fails.
                CustomSwitches = new List<CustomSwitch>();
                Collections = new List<Collection>();

                var privacyExtensionFile = string.Empty;
                var jsonFileName = "Constructor.json";
                var iniFileName = "Constructor.ini";

                // The JSON file wins if both exist; if neither does, the path stays empty, the
                // StreamReader constructor throws and the outer catch leaves both lists empty.
                if (File.Exists(jsonFileName)) privacyExtensionFile = jsonFileName;
                else if (File.Exists(iniFileName)) privacyExtensionFile = iniFileName;

                var strRdr = new StreamReader(privacyExtensionFile);
                var json = strRdr.ReadToEnd();
                strRdr.Close();
                // In this mapping, array items become child elements, so Elements() below walks
                // the entries of each JSON array.
                XmlDictionaryReader reader =
                    JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json),
                        new XmlDictionaryReaderQuotas());
                var root = XElement.Load(reader);

                //
                // Switches
                //
                var switchesElement = root.Element("switches");
                // Both key spellings are accepted; with neither present the method returns here,
                // so collections are not read either.
                if (switchesElement == null)
                {
                    switchesElement = root.Element("Switches");
                    if (switchesElement == null) return;
                }

                foreach (var xElement in switchesElement.Elements())
                {
                    var customSwitch = new CustomSwitch
                    {
                        Id = xElement.XPathSelectElement("Id")?.Value,
                        Header = xElement.XPathSelectElement("Header")?.Value,
                        Description = xElement.XPathSelectElement("Description")?.Value,
                    };
                    // Only the fields needed by the chosen type are filled in; all others keep
                    // their default values.
                    SwitchParameters parameters = default(SwitchParameters);
                    var type = xElement.XPathSelectElement("Type")?.Value;
                    // Each continue skips the Add below, so an entry missing any required field is
                    // dropped without notice.
                    if (string.IsNullOrEmpty(type)) continue;
                    if (type.Equals("Gp"))
                    {
                        customSwitch.Type = SwitchTypeEnum.Gp;
                        var section = xElement.XPathSelectElement("Params/Section")?.Value;
                        if (string.IsNullOrEmpty(section)) continue;
                        // For Gp only "Machine" and "User" are recognised; any other non-empty
                        // value leaves Section at its default but keeps the switch.
                        switch (section)
                        {
                            case "Machine":
                                parameters.Section = SectionEnum.Machine;
                                break;
                            case "User":
                                parameters.Section = SectionEnum.User;
                                break;
                        }

                        var path = xElement.XPathSelectElement("Params/Path")?.Value;
                        if (string.IsNullOrEmpty(path)) continue;
                        parameters.Path = path;

                        var name = xElement.XPathSelectElement("Params/Name")?.Value;
                        if (string.IsNullOrEmpty(name)) continue;
                        parameters.Name = name;

                        var valueOff = xElement.XPathSelectElement("Params/ValueOff")?.Value;
                        if (string.IsNullOrEmpty(valueOff)) continue;
                        parameters.ValueOff = valueOff;
                    }
                    else if (type.Equals("Service"))
                    {
                        customSwitch.Type = SwitchTypeEnum.Service;

                        var name = xElement.XPathSelectElement("Params/Name")?.Value;
                        if (string.IsNullOrEmpty(name)) continue;
                        parameters.Name = name;

                        var defaultStartup = xElement.XPathSelectElement("Params/DefaultStartup")?.Value;
                        if (string.IsNullOrEmpty(defaultStartup)) continue;
                        // A value that is not a valid number from 0 to 255, such as "300" or
                        // "abc", throws. That exception reaches the outer catch and ends the whole
                        // read, not just this entry. ToBoolean below likewise accepts only "true"
                        // or "false" in any case.
                        parameters.DefaultStartup = Convert.ToByte(defaultStartup);

                        var defaultRun = xElement.XPathSelectElement("Params/DefaultRun")?.Value;
                        if (string.IsNullOrEmpty(defaultRun)) continue;
                        parameters.DefaultRun = Convert.ToBoolean(defaultRun);
                    }
                    else if (type.Equals("Scheduler"))
                    {
                        customSwitch.Type = SwitchTypeEnum.Scheduler;

                        var path = xElement.XPathSelectElement("Params/Path")?.Value;
                        if (string.IsNullOrEmpty(path)) continue;
                        parameters.Path = path;

                        var name = xElement.XPathSelectElement("Params/Name")?.Value;
                        if (string.IsNullOrEmpty(name)) continue;
                        parameters.Name = name;
                    }
                    else if (type.Equals("Registry"))
                    {
                        customSwitch.Type = SwitchTypeEnum.Registry;

                        var section = xElement.XPathSelectElement("Params/Section")?.Value;
                        if (string.IsNullOrEmpty(section)) continue;
                        // Registry switches accept five sections; an unrecognised name keeps the
                        // default Section.
                        switch (section)
                        {
                            case "Root":
                                parameters.Section = SectionEnum.Root;
                                break;
                            case "User":
                                parameters.Section = SectionEnum.User;
                                break;
                            case "Machine":
                                parameters.Section = SectionEnum.Machine;
                                break;
                            case "Users":
                                parameters.Section = SectionEnum.Users;
                                break;
                            case "Config":
                                parameters.Section = SectionEnum.Config;
                                break;
                        }

                        var path = xElement.XPathSelectElement("Params/Path")?.Value;
                        if (string.IsNullOrEmpty(path)) continue;
                        parameters.Path = path;

                        var name = xElement.XPathSelectElement("Params/Name")?.Value;
                        if (string.IsNullOrEmpty(name)) continue;
                        parameters.Name = name;

                        var valueOn = xElement.XPathSelectElement("Params/ValueOn")?.Value;
                        if (string.IsNullOrEmpty(valueOn)) continue;
                        parameters.ValueOn = valueOn;

                        var valueOff = xElement.XPathSelectElement("Params/ValueOff")?.Value;
                        if (string.IsNullOrEmpty(valueOff)) continue;
                        parameters.ValueOff = valueOff;

                        var valueKind = xElement.XPathSelectElement("Params/ValueKind")?.Value;
                        if (string.IsNullOrEmpty(valueKind)) continue;
                        // Only DWord, Binary and String are mapped; any other kind keeps the
                        // default ValueKind and the switch is still added.
                        switch (valueKind)
                        {
                            case "DWord":
                                parameters.ValueKind = RegistryValueKind.DWord;
                                break;
                            case "Binary":
                                parameters.ValueKind = RegistryValueKind.Binary;
                                break;
                            case "String":
                                parameters.ValueKind = RegistryValueKind.String;
                                break;
                        }
                    }
                    else continue;

                    // Reached only after all of the type's required fields were found.
                    customSwitch.Params = parameters;
                    CustomSwitches.Add(customSwitch);
                }

                //
                // Collections
                //
                switchesElement = root.Element("Collections");
                if (switchesElement == null)
                {
                    switchesElement = root.Element("collections");
                    if (switchesElement == null) return;
                }

                foreach (var el in switchesElement.Elements())
                {
                    // A missing Id or Header gives null, but the collection is still added.
                    var collection = new Collection
                    {
                        Id = el.XPathSelectElement("Id")?.Value,
                        Header = el.XPathSelectElement("Header")?.Value,
                        Switches = new List<string>()
                    };
                    // A collection without a Switches element gets no switches.
                    var collectionElements = el.XPathSelectElement("Switches")?.Elements() ?? Enumerable.Empty<XElement>();
                    foreach (var collElement in collectionElements)
                    {
                        collection.Switches.Add(collElement.Value);
                    }
                    Collections.Add(collection);
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
