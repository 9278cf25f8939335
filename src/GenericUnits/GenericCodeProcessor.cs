/*
 * Holds the state of one workbench session and the order it must go through. SetProject stores a
 * checked path, OpenProject creates the project instance, ListDevices caches the device names,
 * SetDevice resolves one of them, and CloseProject clears everything and closes the log.
 * Workbench-specific steps are abstract Implementation methods that receive opaque instances. A
 * temp folder for exported files and a timestamped log file next to the project are created on
 * first use and shared with subclasses.
 */
using DramevioLib;
using System;
using System.IO;
using System.Linq;
using GenericUnits.Utils;


namespace GenericUnits
{
	public abstract class GenericCodeProcessor
	{
        public string ProjectSourcePath { get; private set; }
        /// <summary>
        /// Cache filled by ListDevices; SetDevice's index refers to it, and Initialize clears it.
        /// </summary>
        string[] Devices = null;

        protected object ProjectInstance = null;
        protected object DeviceInstance = null;

        private string _TempFolderPath = null;
        public string TempFolderPath
        {
            get
            {
                // EraseFolder runs once, on first access; later reads return the cached path
                // without erasing.
                if(_TempFolderPath == null)
                {
                    _TempFolderPath = FilesAndFolders.GetTempFolder("dramevio-automation");
                    FilesAndFolders.EraseFolder(_TempFolderPath, false);
                }

                return _TempFolderPath;
            }
            private set { _TempFolderPath = value;  }
        }

        private Logger _Log = null;
        protected Logger Log
        {
            get
            {
                if (_Log == null)
                {
                    // The log goes into the project file's folder, named with the day, month,
                    // year, hour, minute and second of first use.
                    _Log = new Logger(Path.GetDirectoryName(ProjectSourcePath), "Dramevio_Import_Export_" + DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss") + ".txt");
                    // _Log is already set here, so these nested reads of Log return it instead of
                    // recursing.
                    Log.AppendLine("----------", "Log");
                    Log.AppendLine("Windows version=" + Environment.OSVersion + ", Supports 64 bits instructions=" + Environment.Is64BitOperatingSystem + ", Use 64 bits instructions=" + Environment.Is64BitProcess, "Log");
                    Log.AppendLine("Computer name=" + Environment.MachineName + ", Current user name=" + Environment.UserName + ", Common env. language version=" + Environment.Version.ToString(), "Log");
                    Log.AppendLine("----------", "Log");
                }

                return _Log;
            }
            set
            {
                // Only null is accepted: it closes the current file, and the next read of Log
                // starts a new file with a new timestamp.
                if (value == null)
                {
                    if (_Log != null)
                        _Log.CloseLogFile();

                    _Log = null;
                    return;
                }

                throw new InvalidOperationException("Cannot manually reset the log system for safety reasons");
            }
        }

        public GenericCodeProcessor()
        {
            // Initialize is virtual, so an override runs here before the derived constructor's
            // body.
            Initialize();
        }

        /// <summary>
        /// Reset this class's instance as no selected File/Project/Device
        /// </summary>
        protected virtual void Initialize()
		{
			// The temp folder and log are left as they are, so they survive this reset.
			ProjectInstance = null;
			DeviceInstance = null;
            ProjectSourcePath = null;
            Devices = null;
        }

        public virtual void SetProject(string APXXPath)
        {
            // A new project can only be set after CloseProject succeeded or OpenProject failed,
            // since both clear ProjectInstance.
            if (ProjectInstance != null)
            {
                Log.AppendLine("SetProject (e): Try to reset the project after the creation of the instance", "SetProject");
                throw new InvalidOperationException("Cannot change project's path during an operation of exportation");
            }

            if (string.IsNullOrEmpty(APXXPath))
            {
                Log.AppendLine("SetProject (e): Empty or null APXXPath", "SetProject");
                throw new InvalidOperationException("Cannot instanciate GenericUnit using empty or null arguments");
            }

            if( File.Exists( APXXPath ) == false )
            {
                Log.AppendLine("SetProject (e): Invalid APXXPath", "SetProject");
                throw new InvalidOperationException("File " + APXXPath + " does not exists");
            }

            // Drops the device cache and any device from an earlier project before storing the new
            // path.
            Initialize();
			ProjectSourcePath = APXXPath;
            Log.AppendLine("SetProject: this.APXXPath=" + ProjectSourcePath, "SetProject");
        }

		/// <summary>
		/// Open the project file
		/// </summary>
		public virtual bool OpenProject()
		{
			try
			{
                ProjectInstance = OpenProjectImplementation(ProjectSourcePath);
				Log.AppendLine("OpenProject: Project openned", "OpenProject");
			}
			catch (Exception _Except)
			{
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("OpenProject (e): " + _Except.ToString(), "OpenProject");
				// A failed open also clears ProjectSourcePath, so SetProject must be called again
				// before retrying.
				Initialize();
			}

			return (ProjectInstance != null);
		}
        
        /// <summary>
        /// Save the project and resets the state of this class (erase objects instances)
        /// </summary>
        public virtual bool CloseProject()
		{
			bool _Result=false;
			try
			{
				// Called even when no project is open, with a null instance.
				_Result = CloseProjectImplementation(ProjectInstance);
			}
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("CloseProject (e): " + _Except.ToString(), "CloseProject");
                _Result = false;
            }

			// On failure the project, device and log are left as they were.
			if (_Result)
			{
				Initialize();
                Log.AppendLine("CloseProject: Project closed", "CloseProject");
                // Setting null closes the log file; see the Log setter.
                Log = null;
                return true;
            }

            Log.AppendLine("CloseProject (e): Project closing error", "CloseProject");
            return false;
		}


		public virtual string[] ListDevices()
		{
            if (ProjectInstance == null)
            {
                Log.AppendLine("ListDevices (e): No instance of project is made", "ListDevices");
                throw new InvalidOperationException("Cannot enumerate the devices when no projects are openned");
            }

            // Listed once per project; a failed listing leaves the cache null, so the next call
            // tries again.
            if(Devices == null)
            {
                try
                {
                    Devices = ListDevicesImplementation(ProjectInstance);
                    Log.AppendLine("ListDevices: this.Devices=[" + string.Join(", ", Devices) + "]", "ListDevices");
                }
                catch (Exception _Except)
                {
                    OutputFormatter.OutputException(_Except);
                    Log.AppendLine("ListDevices (e): " + _Except.ToString(), "ListDevices");
                    Devices = null;
                }
            }

			return Devices;
		}


		public virtual bool SetDevice(int position)
		{
			// Needs a successful ListDevices first, because the index refers to that cached array.
			if (Devices == null || position < 0 || position >= Devices.Length)
			{
                Log.AppendLine("SetDevice (e): Invalid index: " + position + ", or invalid internal devices list: " + (Devices == null ? "NULL" : "NOT NULL"), "SetDevice");
				throw new InvalidOperationException("Cannot select the given device because the given parameters are wrong");
			}

			try
			{
				DeviceInstance = GetDeviceImplementation(Devices[position], position, ProjectInstance);
                Log.AppendLine("SetDevice: Selected device=" + Devices[position], "SetDevice");
			}
			catch (Exception _Except)
			{
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("SetDevice (e): " + _Except.ToString(), "SetDevice");
				return false;
			}

            // A null device from the implementation counts as failure without an exception.
            return (DeviceInstance != null);
		}



        /// <summary>
        /// Return a path in the temporary folder for a new file, respecting name constraints and avoiding overwritting
        /// </summary>
        /// <param name="Filename">Name of that new file</param>
        protected string GetUniqFilePath(string Filename)
		{
			// Names equal, ignoring case, to codehierarchy.xml or hardware.xml get a leading
			// underscore, so CodeHierarchy.XML becomes _CodeHierarchy.XML and cannot replace the
			// descriptor written into the same folder.
			if (Filename.ToLower().Equals ("codehierarchy.xml") || Filename.ToLower ().Equals ("hardware.xml")) {
				Filename = "_" + Filename;
			}
			return FolderAndFilesUtils.UniqAndValidFileName(TempFolderPath, Filename);
		}



        protected virtual string GetWorkbenchIdentifyingStringImplementation(object projectInstance)
        {
			// Derives a short identifier from the setup folder and the program's own name; the
			// separator is appended before the emptiness check, so an empty folder arrives here as
			// a lone backslash.
			string path = GetOpennessSetupFolder () + @"\";
			if (String.IsNullOrEmpty (path) || path.Equals ("\\")) {
				return "";
			}
			// Example: FooExporterV15SP1.exe gives foov15sp1 once exporter is removed, then
			// FOOV15SP1, and cut before SP, FOOV15.
			string programName = AppDomain.CurrentDomain.FriendlyName.Substring (0, AppDomain.CurrentDomain.FriendlyName.IndexOf ("."));
			programName = programName.ToLower ().Replace ("exporter", "").Replace ("importer", "").ToUpper ();
			programName = (programName.Contains ("SP")) ? programName.Substring (0, programName.IndexOf ("SP")) : programName;
			// With setup folder C:\Apps\FOOV15 SP1\Bin, the path ends with a backslash, the match
			// is at 8, the scan starts three characters past it and stops at the backslash at 18,
			// and the result is FOOV15SP1.
			int index = path.LastIndexOf (programName);
			int i = index + 3;
			for (; i < path.Length; i++) {
				if (path[i] == Path.DirectorySeparatorChar || path[i] == Path.AltDirectorySeparatorChar) {
					break;
				}
			}
			// No match for the name in the path, or no separator after it, yields an empty
			// identifier.
			if (index < 0 || i >= path.Length) {
				return "";
			}
			return path.Substring (index, i - index).Replace (" ", "").ToUpper ();
        }

		public string GetOpennessSetupFolder()
		{
			return GetOpennessSetupFolderImplementation ();
        }

		/// <summary>
		/// The default returns an empty string, so opennessdir prints an empty line unless a
		/// subclass overrides this.
		/// </summary>
		protected virtual string GetOpennessSetupFolderImplementation()
		{
			return "";
		}

        protected abstract object OpenProjectImplementation(string ProjectPath);

        protected abstract bool CloseProjectImplementation(object projectInstance);

        protected abstract string[] ListDevicesImplementation(object projectInstance);

        protected abstract object GetDeviceImplementation(string name, int position, object projectInstance);
    }
}
