using System;
using System.Collections.Generic;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using AlteRen.UI.Properties;

namespace AlteRen.Common
{
    /// <summary>
    /// Represents packages that can be installed along with installer
    /// </summary>
    public class Package<TParam>
    {
        /// <summary>
        /// Gets or sets package identifier
        /// </summary>
        public string PackageId { get; set; }

        /// <summary>
        /// Gets or sets display name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets architectures that this package is compatible with.
        /// </summary>
        public Architecture Architectures { get; set; }

        /// <summary>
        /// Gets or sets additional predicate that accepts your configuration and decides
        /// if package needs to be install based on it.
        /// </summary>
        public Func<TParam, bool> AdditionalPredicate { get; set; } = param => true;

        /// <summary>
        /// Gets or sets if package is removable.
        /// </summary>
        public bool IsRemovable { get; set; } = true;

        /// <summary>
        /// Gets or sets if package is repairable.
        /// </summary>
        public bool IsRepairable { get; set; } = true;

        /// <summary>
        /// Gets or sets if package needs to be acquired before MSI gets
        /// his caching. Usually this is true for packages that depend on prerequisite
        /// like SQL server which will be downloaded through his setup.
        /// </summary>
        public bool AcquireDuringLayout { get; set; } = true;
    }

    /// <summary>
    /// Holds the package list handed to the strategy base. It has one entry, so the wizard MSI is
    /// the only package listed.
    /// </summary>
    public static class PackageConfiguration
    {
        /// <summary>
        /// Used as the list entry's id and in PlanMsiFeature; renaming it in one place only stops
        /// the wizard's features being planned local.
        /// </summary>
        public const string AlteRenWizardMsi = "AlteRen.Msi";
        public const string StorageToolsFeature = "StorageToolsFeature";
        public static IList<Package<PackageCombinationConfiguration>> PackageList { get; } = new List<Package<PackageCombinationConfiguration>>()
        {
            new Package<PackageCombinationConfiguration>
            {
                // AdditionalPredicate keeps its default, so this package is accepted for any
                // PackageCombinationConfiguration.
                PackageId = AlteRenWizardMsi,
                DisplayName = Localisation.PackageConfiguration_PackageList_AlteRenWizardMsi,
                Architectures = Architecture.X86 | Architecture.X64
            }
        };
    }

    public class PackageInstallationStrategy : PackageInstallationStrategyBase<PackageCombinationConfiguration> 
    {
        public PackageInstallationStrategy(PackageCombinationConfiguration packageCombinationConfiguration) : base(PackageConfiguration.PackageList, packageCombinationConfiguration)
        {
            // The base constructor also receives this configuration; it is kept here for members
            // of this class.
            this.PackageCombinationConfiguration = packageCombinationConfiguration;
        }

        public PackageCombinationConfiguration PackageCombinationConfiguration { get; }


        public override FeatureState? PlanMsiFeature(LaunchAction launchAction, string packageId, string featureId)
        {
            // Features of any other package get null, meaning this strategy sets no state for
            // them.
            if (packageId != PackageConfiguration.AlteRenWizardMsi)
            {
                return null;
            }

            // launchAction is not consulted, so every wizard MSI feature gets Local for any launch
            // action.
            return FeatureState.Local;
        }
    }
}
