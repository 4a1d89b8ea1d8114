namespace PELRETEC.Controls
{
    /// <summary>
    /// The panel of the Privacy tab that a switch is shown in.
    /// </summary>
    public enum PelretecSwitchGrid
    {
        BaseGp,
        BaseMsOffice,
        BaseMsEdge,
        BaseServices,
        BaseScheduler,
        AdvancedGp,
        AdvancedApps,
        AdvancedServices,
        AdvancedMisc,
        Experimental,
        WindowsUpdate,
    }
}
