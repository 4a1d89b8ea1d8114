using PELRETEC.Helpers;

namespace PELRETEC.Controls
{
    /// <summary>
    /// A switch read from the extension file (Constructor.json).
    /// </summary>
    public class CustomSwitch
    {
        public string Id { get; set; }
        public string Header { get; set; }
        public string Description { get; set; }
        public SwitchTypeEnum Type { get; set; }
        public SwitchParameters Params { get; set; }
    }
}
