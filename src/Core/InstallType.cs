namespace AlteRen.Core
{
    /// <summary>What the wizard does with the bundle on this machine.</summary>
    public enum InstallType
    {
        Installation,
        Update,
        Uninstallation
    }
}
