namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
    using System;
    using System.IO;
    using Agilent.Cdf.Api.UI.UIAdapters;

    /// <summary>
    /// :MMEMory:CDIRectory, the current directory of the mass memory. The mass memory is a folder
    /// of this machine; the setting CDF_MMEM_DIRECTORY names the folder that *RST returns to
    /// (by default the folder MassMemory beside the program).
    /// </summary>
    internal sealed class MassMemoryCommands : ScpiCommands
    {
        private const string DefaultDirectorySetting = "CDF_MMEM_DIRECTORY";
        private const string DefaultDirectoryName = "MassMemory";
        /// <summary>
        /// MAX_PATH of the instrument's file system.
        /// </summary>
        private const int MaximumPathLength = 260;

        private static readonly object s_lock = new object();
        private static string s_currentDirectory;

        private MassMemoryCommands(ScpiTree scpiTree)
            : base(scpiTree, "MMEMory")
        {
        }

        /// <summary>
        /// Adds :MMEMory:CDIRectory &lt;directory&gt; and :MMEMory:CDIRectory? to the tree.
        /// </summary>
        internal static void AddMassMemoryNodes(ScpiTree scpiTree)
        {
            MassMemoryCommands instance = new MassMemoryCommands(scpiTree);

            StringParameter parameter = new StringParameter(new StringDataElement(string.Empty));
            CommandUIAction commandAction = new CommandUIAction(
                new DirectoryCommandHandler(ChangeDirectory), null, new DataElement[] { parameter.DataElement });
            QueryUIAction queryAction = new QueryUIAction(
                new DirectoryQueryHandler(CurrentDirectoryQuery), parameter.DataElement, null);
            ScpiCommand command = new ScpiCommand(new ScpiParameter[] { parameter }, commandAction);
            ScpiQuery query = new ScpiQuery(null, queryAction, parameter);
            instance.ParentNode.AddChild(new ScpiNode("CDIRectory", command, query));
        }

        /// <summary>
        /// The current directory, as a full path.
        /// </summary>
        internal static string CurrentDirectory
        {
            get
            {
                lock (s_lock)
                {
                    if (s_currentDirectory == null)
                    {
                        ResetCurrentDirectory();
                    }
                    return s_currentDirectory;
                }
            }
        }

        /// <summary>
        /// Returns to the default directory, creating it when it does not exist yet.
        /// </summary>
        internal static void ResetCurrentDirectory()
        {
            string directory = Environment.GetEnvironmentVariable(DefaultDirectorySetting);
            if (String.IsNullOrEmpty(directory))
            {
                directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultDirectoryName);
            }
            directory = Path.GetFullPath(directory);
            Directory.CreateDirectory(directory);
            lock (s_lock)
            {
                s_currentDirectory = directory;
            }
        }

        private delegate void DirectoryCommandHandler(string directory);
        private delegate string DirectoryQueryHandler();

        /// <summary>
        /// Changes to a directory given absolutely or relative to the current one. It must exist.
        /// </summary>
        private static void ChangeDirectory(string directory)
        {
            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(Path.Combine(CurrentDirectory, directory));
            }
            catch (PathTooLongException)
            {
                throw new InstrumentException(ScpiStatusNumber.FileNameError, ScpiCustomStrings.PathTooLong);
            }
            catch (ArgumentException)
            {
                throw new InstrumentException(ScpiStatusNumber.FileNameError);
            }
            if (fullPath.Length > MaximumPathLength)
            {
                throw new InstrumentException(ScpiStatusNumber.FileNameError, ScpiCustomStrings.PathTooLong);
            }
            if (!Directory.Exists(fullPath))
            {
                throw new InstrumentException(ScpiStatusNumber.MissingMassStorage, ScpiCustomStrings.MassMemoryName);
            }
            lock (s_lock)
            {
                s_currentDirectory = fullPath;
            }
        }

        private static string CurrentDirectoryQuery()
        {
            return CurrentDirectory;
        }
    }
}
