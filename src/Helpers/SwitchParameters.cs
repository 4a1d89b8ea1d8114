using Microsoft.Win32;

namespace PELRETEC.Helpers
{
    /// <summary>
    /// Being a struct, assignment copies every field; fields left unset stay null, zero or false.
    /// </summary>
    public struct SwitchParameters
    {
        public SectionEnum Section;
        public string Path;
        public string Name;
        public string Name2;
        public object ValueOn;
        public object ValueOff;
        public object ValueOff2;
        public bool NameWithSpace;
        public string ShortName;
        public byte DefaultStartup;
        public bool DefaultRun;           
        public RegistryValueKind ValueKind;
        public bool ForceCreation;        
        public int ButtonNumber;          
    }
}
