using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace AlteRen.Common
{
    /// <summary>
    /// Plans the packages of a list by the rules that each package states about itself.
    /// Packages that the list does not hold are left to Burn.
    /// </summary>
    public class PackageInstallationStrategyBase<TParam> : IPackageInstallationStrategy
    {
        private readonly IList<Package<TParam>> packageList;
        private readonly TParam param;
        private Architecture architecture;

        /// <summary>Creates the strategy for the packages of the list and the configuration handed to their predicates.</summary>
        public PackageInstallationStrategyBase(IList<Package<TParam>> packageList, TParam param)
        {
            this.packageList = packageList;
            this.param = param;
        }

        /// <summary>Gives every feature of a listed package the local state.</summary>
        public virtual FeatureState? PlanMsiFeature(LaunchAction launchAction, string packageId, string featureId)
        {
            return this.FindPackage(packageId) == null ? (FeatureState?)null : FeatureState.Local;
        }

        /// <summary>Gives a listed package the state that the launch action asks for.</summary>
        public virtual RequestState? PlanPackage(LaunchAction launchAction, string packageId)
        {
            Package<TParam> package = this.FindPackage(packageId);
            if (package == null)
            {
                return null;
            }

            switch (launchAction)
            {
                case LaunchAction.Install:
                case LaunchAction.Modify:
                case LaunchAction.Cache:
                    bool wanted = package.AdditionalPredicate(this.param) && (package.Architectures & this.architecture) != 0;
                    return wanted ? RequestState.Present : RequestState.Absent;
                case LaunchAction.Uninstall:
                    return package.IsRemovable ? RequestState.Absent : RequestState.None;
                case LaunchAction.Repair:
                    return package.IsRepairable ? RequestState.Repair : RequestState.None;
                case LaunchAction.Layout:
                    return package.AcquireDuringLayout ? RequestState.Present : RequestState.None;
                default:
                    return null;
            }
        }

        /// <summary>Finds the architecture of this machine, which the packages are planned for.</summary>
        public virtual void DetectAdditionalInformation()
        {
            this.architecture = Environment.Is64BitOperatingSystem ? Architecture.X64 : Architecture.X86;
        }

        /// <summary>Gets the display name of a listed package, else the identifier itself.</summary>
        public virtual string GetPackageNameFromId(string packageId)
        {
            return this.FindPackage(packageId)?.DisplayName ?? packageId;
        }

        /// <summary>Finds a package of the list by its identifier, null when the list does not hold it.</summary>
        private Package<TParam> FindPackage(string packageId)
        {
            return this.packageList.FirstOrDefault(package => package.PackageId == packageId);
        }
    }
}
