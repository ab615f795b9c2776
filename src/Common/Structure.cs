using System;

namespace AlteRen.Common
{
    /// <summary>
    /// Represents architecture composition of packages that CYSARIA installer
    /// is carrying with
    /// </summary>
    [Flags]
    public enum Architecture
    {
        /// <summary>
        /// Flag bits: X86 | X64 gives 0x3, meaning both architectures.
        /// </summary>
        X86 = 0x1,
        X64 = 0x2
    }
    /// <summary>
    /// Represents state of bootstrapper application during burn lifecycle.
    /// Useful for ViewModel tasks that needs to take place during specific state.
    /// </summary>
    public enum BurnInstallationState
    {
        Initializing,
        Detected,
        Applying,
        Applied,
        Failed,
        /// <summary>
        /// Kept apart from Detected, so a newer installed bundle can be told apart from a normal
        /// detection.
        /// </summary>
        DetectedNewer
    }

    /// <summary>
    /// Represents version status of installed product,
    /// to tell if installed product needs to the upgrade,
    /// current version is matching version of CYSARIA installer
    /// or installed version is newer than version of CYSARIA installer
    /// which may happen by accident.
    /// </summary>
    public enum VersionStatus
    {
        None,
        OlderInstalled,
        Current,
        NewerAlreadyInstalled
    }

    /// <summary>
    /// Unknown is zero, so default(UpdateState) and an unset field read as Unknown.
    /// </summary>
    public enum UpdateState
    {
        Unknown,
        Initializing,
        Checking,
        Current,
        Available,
        Failed,
    }
}
