/*
 * Checks how the package installation strategy plans packages and MSI features for each launch
 * action. Each test builds a strategy, runs its detection, then asks for states; a null answer
 * means the strategy sets no state of its own.
 */
using System;
using System.Collections.Generic;
using AlteRen.Common;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace AlteRen.Tests
{
    public class PackageInstallationStrategyTests
    {
        /// <summary>
        /// Every test plans only after detection, so the helper calls DetectAdditionalInformation
        /// before returning the strategy.
        /// </summary>
        private static PackageInstallationStrategy Detected()
        {
            var strategy = new PackageInstallationStrategy(new PackageCombinationConfiguration());
            strategy.DetectAdditionalInformation();
            return strategy;
        }

        /// <summary>
        /// Layout plans the wizard MSI as Present, not the Cache that BurnEngine offers by default
        /// for Layout; Help gets null.
        /// </summary>
        [Theory]
        [InlineData(LaunchAction.Install, RequestState.Present)]
        [InlineData(LaunchAction.Uninstall, RequestState.Absent)]
        [InlineData(LaunchAction.Repair, RequestState.Repair)]
        [InlineData(LaunchAction.Layout, RequestState.Present)]
        [InlineData(LaunchAction.Help, null)]
        public void PlansTheWizardMsiForEachLaunchAction(LaunchAction action, RequestState? expected)
        {
            Assert.Equal(expected, Detected().PlanPackage(action, PackageConfiguration.AlteRenWizardMsi));
        }

        [Fact]
        public void PlansTheWizardMsiFeaturesLocalNamesItAndLeavesOtherPackagesToBurn()
        {
            PackageInstallationStrategy strategy = Detected();
            // The feature stays Local even for Uninstall.
            Assert.Equal(FeatureState.Local, strategy.PlanMsiFeature(LaunchAction.Uninstall, PackageConfiguration.AlteRenWizardMsi, PackageConfiguration.StorageToolsFeature));
            Assert.Equal("CYSARIA Agent Installer", strategy.GetPackageNameFromId(PackageConfiguration.AlteRenWizardMsi));
            // An unknown id gets null for both package and feature, and its name falls back to the
            // id itself.
            Assert.Null(strategy.PlanPackage(LaunchAction.Install, "Other.Msi"));
            Assert.Null(strategy.PlanMsiFeature(LaunchAction.Install, "Other.Msi", PackageConfiguration.StorageToolsFeature));
            Assert.Equal("Other.Msi", strategy.GetPackageNameFromId("Other.Msi"));
        }

        [Fact]
        public void KeepsOrDropsPackagesByTheirOwnRules()
        {
            // Picks the architecture the running OS is not, so this package never matches the
            // machine.
            Architecture otherArchitecture = Environment.Is64BitOperatingSystem ? Architecture.X86 : Architecture.X64;
            var packages = new List<Package<int>>
            {
                new Package<int> { PackageId = "Fixed", Architectures = Architecture.X86 | Architecture.X64, IsRemovable = false, IsRepairable = false, AcquireDuringLayout = false },
                new Package<int> { PackageId = "OtherArchitecture", Architectures = otherArchitecture },
                new Package<int> { PackageId = "Unwanted", Architectures = Architecture.X86 | Architecture.X64, AdditionalPredicate = param => param > 1 },
            };
            // The 1 is the parameter handed to AdditionalPredicate: Unwanted needs param > 1, and
            // 1 > 1 is false.
            var strategy = new PackageInstallationStrategyBase<int>(packages, 1);
            strategy.DetectAdditionalInformation();

            // Fixed is not removable, repairable or acquired during layout, so only Install gives
            // it a request and the other actions give None.
            Assert.Equal(RequestState.Present, strategy.PlanPackage(LaunchAction.Install, "Fixed"));
            Assert.Equal(RequestState.None, strategy.PlanPackage(LaunchAction.Uninstall, "Fixed"));
            Assert.Equal(RequestState.None, strategy.PlanPackage(LaunchAction.Repair, "Fixed"));
            Assert.Equal(RequestState.None, strategy.PlanPackage(LaunchAction.Layout, "Fixed"));
            // A package that fails its architecture or predicate rule is planned as Absent, not
            // None.
            Assert.Equal(RequestState.Absent, strategy.PlanPackage(LaunchAction.Install, "OtherArchitecture"));
            Assert.Equal(RequestState.Absent, strategy.PlanPackage(LaunchAction.Modify, "Unwanted"));
            Assert.Equal(FeatureState.Local, strategy.PlanMsiFeature(LaunchAction.Install, "Fixed", "Feature"));
        }
    }
}
