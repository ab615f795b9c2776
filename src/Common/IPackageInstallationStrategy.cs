/*
 * Declares the hooks a Burn bootstrapper uses to plan packages and MSI features; the nullable
 * results allow returning null, as PackageInstallationStrategy does for other packages.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AlteRen.Common
{
    public interface IPackageInstallationStrategy
    {
        FeatureState? PlanMsiFeature(LaunchAction launchAction, string packageId, string featureId);
        RequestState? PlanPackage(LaunchAction launchAction, string packageId);
        void DetectAdditionalInformation();
        string GetPackageNameFromId(string packageId);
    }
}
