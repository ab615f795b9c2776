// A plain stand-in for the WiX Burn engine, so that the setup wizard can be loaded and run where
// Burn is not: it reads a bundle file, keeps the bundle's registration in a folder, detects, plans
// and applies on one engine thread and calls the bootstrapper application back as Burn does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    /// <summary>The engine that the bootstrapper application calls; its own work runs on the thread of <see cref="Run"/>.</summary>
    public class BurnEngine : MarshalByRefObject, IBootstrapperEngine
    {
        private const int NotFound = unchecked((int)0x80070490);
        private const int MoreData = unchecked((int)0x800700EA);

        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Dictionary<string, string> variables = new Dictionary<string, string>();
        private readonly XElement bundle;
        private readonly string registrationFile;
        private readonly LaunchAction action;
        private int exitCode;
        private bool restart;

        /// <summary>
        /// Creates the engine for a bundle file, with the registration kept in the state folder, that
        /// launches the bundle to install it, or to uninstall it.
        /// </summary>
        public BurnEngine(string bundleFile, string stateFolder, bool uninstall)
        {
            this.bundle = XElement.Load(bundleFile);
            this.action = uninstall ? LaunchAction.Uninstall : LaunchAction.Install;
            Directory.CreateDirectory(stateFolder);
            this.registrationFile = Path.Combine(stateFolder, "registration.xml");
            this.variables["TempFolder"] = Path.GetTempPath();
            this.variables["WixBundleName"] = (string)this.bundle.Attribute("Name");
            this.variables["WixBundleLog"] = Path.Combine(stateFolder, "Setup.log");
            foreach (XElement variable in this.bundle.Elements("Variable"))
            {
                this.variables[(string)variable.Attribute("Name")] = (string)variable.Attribute("Value");
            }
        }

        /// <summary>Gets the bootstrapper application that the engine runs.</summary>
        public IBootstrapperApplication Application { get; private set; }

        /// <summary>Gets the package states of the last plan, as the bootstrapper application left them.</summary>
        public Dictionary<string, RequestState> Requests { get; } = new Dictionary<string, RequestState>();

        /// <summary>Gets the feature states of the last plan, by "package/feature".</summary>
        public Dictionary<string, FeatureState> FeatureRequests { get; } = new Dictionary<string, FeatureState>();

        /// <summary>
        /// Starts the stand-in as Burn.exe &lt;bootstrapper application folder&gt; &lt;bundle file&gt; [-uninstall]: runs the
        /// engine in a new application domain whose base is the application's folder and whose configuration
        /// is its BootstrapperCore.config, and exits with the engine's exit code.
        /// </summary>
        public static void Main(string[] args)
        {
            string applicationFolder = Path.GetFullPath(args[0]);
            var setup = new AppDomainSetup { ApplicationBase = applicationFolder, ConfigurationFile = Path.Combine(applicationFolder, "BootstrapperCore.config") };
            AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            string stateFolder = Environment.GetEnvironmentVariable("BURN_STATE") ?? Path.Combine(Path.GetTempPath(), "BurnState");
            object[] arguments = { Path.GetFullPath(args[1]), stateFolder, args.Contains("-uninstall") };
            var engine = (BurnEngine)domain.CreateInstanceFromAndUnwrap(typeof(BurnEngine).Assembly.Location, typeof(BurnEngine).FullName, false, BindingFlags.Instance | BindingFlags.Public, null, arguments, null, null);
            Environment.Exit(engine.Run());
        }

        /// <summary>
        /// Creates the bootstrapper application through WiX's factory, starts it and does the engine's
        /// work until it quits.
        /// </summary>
        /// <returns>The exit code that the application quit with, 3010 when it asked for a restart.</returns>
        public int Run()
        {
            object command = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, this.action);
            var launch = (Command)command;
            this.Application = new BootstrapperApplicationFactory().Create(this, ref launch);
            this.Application.OnStartup();
            foreach (Action work in this.queue.GetConsumingEnumerable())
            {
                work();
            }

            this.Application.OnShutdown();
            return this.restart ? 3010 : this.exitCode;
        }

        /// <summary>Keeps the engine for as long as the application domain that it serves.</summary>
        public override object InitializeLifetimeService() => null;

        public void Detect(IntPtr hwndParent) => this.queue.Add(this.DoDetect);

        public void Plan(LaunchAction action) => this.queue.Add(() => this.DoPlan(action));

        public void Apply(IntPtr hwndParent) => this.queue.Add(this.DoApply);

        public void Quit(int exitCode)
        {
            this.exitCode = exitCode;
            this.queue.CompleteAdding();
        }

        public void Log(LogLevel level, string message)
        {
            File.AppendAllText(this.variables["WixBundleLog"], level + ": " + message + Environment.NewLine);
        }

        public int FormatString(string format, StringBuilder result, ref int length)
        {
            string formatted = Regex.Replace(format, @"\[(\w+)\]", match => this.variables.TryGetValue(match.Groups[1].Value, out string value) ? value : string.Empty);
            if (length <= formatted.Length)
            {
                length = formatted.Length + 1;
                return MoreData;
            }

            result.Append(formatted);
            return 0;
        }

        public int GetVariableString(string name, IntPtr value, ref int length)
        {
            if (!this.variables.TryGetValue(name, out string text))
            {
                return NotFound;
            }

            if (length <= text.Length)
            {
                length = text.Length + 1;
                return MoreData;
            }

            Marshal.Copy((text + "\0").ToCharArray(), 0, value, text.Length + 1);
            return 0;
        }

        public int GetVariableNumeric(string name, out long value)
        {
            value = 0;
            return this.variables.TryGetValue(name, out string text) && long.TryParse(text, out value) ? 0 : NotFound;
        }

        public void SetVariableString(string name, IntPtr value) => this.variables[name] = Marshal.PtrToStringUni(value);

        public void SetVariableNumeric(string name, long value) => this.variables[name] = value.ToString();

        public void GetPackageCount(out int count) => count = this.bundle.Elements("Package").Count();

        public int GetVariableVersion(string name, out long value) => throw new NotImplementedException();

        public void SetVariableVersion(string name, long value) => throw new NotImplementedException();

        public int EscapeString(string input, StringBuilder result, ref int length) => throw new NotImplementedException();

        public void EvaluateCondition(string condition, out bool result) => throw new NotImplementedException();

        public int Elevate(IntPtr hwndParent) => throw new NotImplementedException();

        public void CloseSplashScreen() => throw new NotImplementedException();

        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout) => throw new NotImplementedException();

        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) => throw new NotImplementedException();

        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result) => throw new NotImplementedException();

        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password) => throw new NotImplementedException();

        public void SetLocalSource(string packageOrContainerId, string payloadId, string path) => throw new NotImplementedException();

        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize) => throw new NotImplementedException();

        /// <summary>Gets the identifier of a package or feature element.</summary>
        private static string Id(XElement element) => (string)element.Attribute("Id");

        /// <summary>Finds a package in a bundle or registration.</summary>
        private static XElement FindPackage(XElement parent, string packageId) => parent?.Elements("Package").FirstOrDefault(package => Id(package) == packageId);

        /// <summary>Reads the registration, null when the bundle is not installed.</summary>
        private XElement ReadRegistration() => File.Exists(this.registrationFile) ? XElement.Load(this.registrationFile) : null;

        /// <summary>Gets the installed state of a package's feature.</summary>
        private static FeatureState Detected(XElement registration, string packageId, XElement feature)
        {
            bool local = FindPackage(registration, packageId)?.Elements("Feature").Any(installed => Id(installed) == Id(feature)) == true;
            return local ? FeatureState.Local : FeatureState.Absent;
        }

        /// <summary>Detects this bundle, an older or newer one, and the installed packages and features.</summary>
        private void DoDetect()
        {
            XElement registration = this.ReadRegistration();
            var version = new Version((string)this.bundle.Attribute("Version"));
            Version registered = registration == null ? null : new Version((string)registration.Attribute("Version"));
            this.Application.OnDetectBegin(version == registered, this.bundle.Elements("Package").Count());
            if (registered != null && registered != version)
            {
                RelatedOperation operation = registered < version ? RelatedOperation.MajorUpgrade : RelatedOperation.Downgrade;
                this.Application.OnDetectRelatedBundle((string)registration.Attribute("Name"), RelationType.Upgrade, string.Empty, true, Engine.VersionToLong(registered), operation);
            }

            foreach (XElement package in this.bundle.Elements("Package"))
            {
                foreach (XElement feature in package.Elements("Feature"))
                {
                    this.Application.OnDetectMsiFeature(Id(package), Id(feature), Detected(registration, Id(package), feature));
                }

                this.Application.OnDetectPackageComplete(Id(package), 0, FindPackage(registration, Id(package)) == null ? PackageState.Absent : PackageState.Present);
            }

            this.Application.OnDetectComplete(0);
        }

        /// <summary>Offers Burn's default request of each package and feature for the action.</summary>
        private void DoPlan(LaunchAction action)
        {
            this.variables["WixBundleAction"] = ((int)action).ToString();
            this.Requests.Clear();
            this.FeatureRequests.Clear();
            XElement registration = this.ReadRegistration();
            foreach (XElement package in this.bundle.Elements("Package"))
            {
                RequestState state = action == LaunchAction.Install || action == LaunchAction.Modify ? RequestState.Present
                    : action == LaunchAction.Uninstall ? RequestState.Absent
                    : action == LaunchAction.Repair ? RequestState.Repair
                    : action == LaunchAction.Layout || action == LaunchAction.Cache ? RequestState.Cache : RequestState.None;
                this.Application.OnPlanPackageBegin(Id(package), ref state);
                this.Requests[Id(package)] = state;
                foreach (XElement feature in package.Elements("Feature"))
                {
                    FeatureState featureState = Detected(registration, Id(package), feature);
                    this.Application.OnPlanMsiFeature(Id(package), Id(feature), ref featureState);
                    this.FeatureRequests[Id(package) + "/" + Id(feature)] = featureState;
                }
            }

            this.Application.OnPlanComplete(0);
        }

        /// <summary>
        /// Executes each planned package with progress, rolls back on a cancel or an error, writes or
        /// removes the registration and tells the application the result.
        /// </summary>
        private void DoApply()
        {
            XElement before = this.ReadRegistration();
            var registration = new XElement("Bundle", this.bundle.Attribute("Name"), this.bundle.Attribute("Version"), before?.Elements("Package"));
            List<string> planned = this.Requests.Where(request => request.Value != RequestState.None).Select(request => request.Key).ToList();
            var done = new List<string>();
            int status = 0;
            ApplyRestart restart = ApplyRestart.None;
            this.Application.OnApplyBegin();
            foreach (string packageId in planned)
            {
                for (int percent = 0; percent <= 100 && status == 0; percent += 10)
                {
                    int overall = (done.Count * 100 + percent) / planned.Count;
                    bool cancel = this.Application.OnExecuteProgress(packageId, percent, overall) == Result.Cancel;
                    status = cancel | this.Application.OnProgress(percent, overall) == Result.Cancel ? 1602 : 0;
                    Thread.Sleep(100);
                }

                status = status != 0 ? status : this.Execute(registration, packageId, this.Requests[packageId] <= RequestState.Absent ? null : this.Installed(packageId));
                if (status == 0 && (string)FindPackage(this.bundle, packageId).Attribute("restart") == "required")
                {
                    restart = ApplyRestart.RestartRequired;
                }

                if (status != 0)
                {
                    done.Reverse();
                    done.ForEach(rolledBack => this.Execute(registration, rolledBack, FindPackage(before, rolledBack)));
                    break;
                }

                done.Add(packageId);
            }

            if (status == 0 && registration.Elements("Package").Any())
            {
                registration.Save(this.registrationFile);
            }
            else if (status == 0)
            {
                File.Delete(this.registrationFile);
            }

            this.restart = this.Application.OnApplyComplete(status, restart) == Result.Restart;
        }

        /// <summary>Gets a package as this plan installs it: its file in the install folder, with its local features.</summary>
        private XElement Installed(string packageId)
        {
            IEnumerable<string> features = this.FeatureRequests.Where(feature => feature.Key.StartsWith(packageId + "/") && feature.Value == FeatureState.Local).Select(feature => feature.Key.Substring(packageId.Length + 1));
            string path = Path.Combine(this.variables["InstallFolder"], packageId);
            return new XElement("Package", new XAttribute("Id", packageId), new XAttribute("Path", path), features.Select(feature => new XElement("Feature", new XAttribute("Id", feature))));
        }

        /// <summary>Removes the installed file of a package and writes the wanted one, keeping the registration in step.</summary>
        /// <returns>0, or the error's code after telling the application of it.</returns>
        private int Execute(XElement registration, string packageId, XElement wanted)
        {
            try
            {
                XElement current = FindPackage(registration, packageId);
                if (current != null)
                {
                    File.Delete((string)current.Attribute("Path"));
                    current.Remove();
                }

                if (wanted != null)
                {
                    string path = (string)wanted.Attribute("Path");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllLines(path, wanted.Elements("Feature").Select(Id));
                    registration.Add(new XElement(wanted));
                }

                return 0;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                this.Application.OnError(ErrorType.WindowsInstaller, packageId, exception.HResult, exception.Message, 0, 0, new string[0], 0);
                return exception.HResult;
            }
        }
    }
}
