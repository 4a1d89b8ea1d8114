// Stand-in for the Windows Script Host object model (COM type library IWshRuntimeLibrary, wshom.ocx):
// only the members that PELRETEC calls, with the shortcut kept in memory. The program itself
// declares the IWshShortcut interface it casts the shortcut to.
using System;
using System.Collections.Generic;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        public IWshCollection SpecialFolders { get; } = new IWshCollection();

        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut { FullName = pathLink };
        }
    }

    /// <summary>
    /// The special folders by name, e.g. "Desktop".
    /// </summary>
    public class IWshCollection
    {
        public object Item(ref object index)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), (string)index));
        }
    }

    public class WshShortcut
    {
        public static readonly List<WshShortcut> Saved = new List<WshShortcut>();

        public string FullName { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string Hotkey { get; set; }
        public string TargetPath { get; set; }

        public void Save() => Saved.Add(this);
    }
}
