namespace AlteRen.Common
{
    /// <summary>
    /// Configuration handed to the additional predicate of each package, which decides
    /// with it if the package needs to be installed.
    /// </summary>
    public class PackageCombinationConfiguration
    {
    }
}
