using System;

namespace Agilent.Cdf.Api.UI.Scpi.Commands
{
	/// <summary>
	/// ScpiCommandsFactory is a type that is used to add commands to an instance 
	/// of a <see cref="ScpiTree"/>.  It is used in situations where the command 
	/// processor must potentially add different commands based on the current 
	/// firmware level assigned to that instance of the command processor.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The CreateAllCommands() method calls each of the CreateXXXX() methods 
	/// in turn to add the standard and optional commands to the 
	/// <see cref="ScpiTree"/> assigned to this instance.
	/// </para>
	/// <para>
	/// This type is a good place to call methods such as 
	/// <see cref="ScpiTree.AddMassMemoryCommands()"/>, 
	/// <see cref="ScpiTree.AddNetworkCommands()"/>, 
	/// <see cref="ScpiTree.AddSecurityCommands()"/>, or 
	/// <see cref="ScpiTree.AddStartupShutdownCommands()"/>.
	/// </para>
	/// </remarks>
	public class ScpiCommandsFactory
    {
        /// <summary>
        /// The tree is only stored, never created, so every Create method adds to the instance the
        /// caller supplied; a null tree is passed straight on to the command helpers.
        /// </summary>
        private ScpiTree m_scpiTree;
        /// <summary>
        /// Kept exactly as passed; nothing in this type reads it, it is only exposed to derived
        /// types so they can choose commands per firmware level.
        /// </summary>
        private string m_firmwareLevel;

        /// <summary>
        /// Returns the <see cref="ScpiTree"/> that is assigned to 
        /// this <see cref="ScpiCommandsFactory"/>, so derived types can call methods 
        /// on the tree to add commands.
        /// </summary>
        protected ScpiTree Tree
        {
            get { return m_scpiTree; }
        }

        /// <summary>
        /// Returns the firmware level assigned to the instance of the command 
        /// processor which owns this <see cref="ScpiCommandsFactory"/>.
        /// </summary>
        /// <remarks>
        /// Derived types may look at the firmware level to determine which commands
        /// they should create based on the current firmware being used.
        /// </remarks>
        protected string FirmwareLevel
        {
            get { return m_firmwareLevel; }
        }

        /// <summary>
        /// Initializes a new instance of the ScpiCommandsFactory class, to create 
        /// new SCPI commands.
        /// </summary>
        /// <param name="scpiTree">The <see cref="ScpiTree"/> instance to 
        /// which the commands created by this factory will be added.</param>
        /// <param name="firmwareLevel">The firmware level that the command 
        /// processor is currently using, so the commands created in this method 
        /// can be customized to be unique to that firmware level.</param>
        public ScpiCommandsFactory(ScpiTree scpiTree, string firmwareLevel)
        {
            // No copy is taken: commands are added to the caller's tree, so anything else holding
            // that tree sees them too.
            m_scpiTree = scpiTree;
            m_firmwareLevel = firmwareLevel;
        }

        /// <summary>
        /// Override this method in your derived classes to add additional 
        /// standard SCPI commands that must be performed when the command 
        /// processor starts, after adding the base commands from ScpiTree.
        /// </summary>
		[Obsolete("This method has been deprecated.  This is now called automatically for each ScpiTree, so no replacement is needed.  Obsoleted in March 2007.")]
		protected virtual void CreateStandardScpiCommands()
        {
        }

        /// <summary>
        /// This calls all the other CreateXXXX methods.
        /// </summary>
		[Obsolete("This method has been deprecated.  Please use scpiTree.AddAllOptionalCommands() instead.  Obsoleted in March 2007.")]
		public void CreateAllCommands()
        {
            // Set up standard SCPI commands
            CreateStandardScpiCommands();

            // Set up Mass Memory Commands (also known 
            // as File In/Out Management.)
            CreateMassMemoryCommands();

            // Set up Startup and Shutdown Commands 
            CreateShutdownCommands();

            // Set up security commands.
            CreateSecurityCommands();

            // Set up LAN Configuration Commands.
            CreateNetworkCommands();
        }
        
        /// <summary>
        /// Adds the Mass Memory Nodes (also known as File I/O) to the ScpiTree.
        /// </summary>
        /// <example>
        /// <see cref="MassMemoryCommands.AddMassMemoryNodes"/>
        /// </example>
        [Obsolete("This method has been deprecated.  Please use scpiTree.AddMassMemoryCommands() instead.  Obsoleted in March 2007.")]
		public void CreateMassMemoryCommands()
        {
            // Each Create method adds one command group on its own, so calling it again or also
            // calling CreateAllCommands asks the helper to add the same nodes a second time.
            MassMemoryCommands.AddMassMemoryNodes(m_scpiTree);
        }

        /// <summary>
        /// Adds the Startup and Shutdown Commands to the ScpiTree.
        /// </summary>
        /// <example>
        /// <see cref="StartupShutdownCommands.AddStartupShutdownNodes"/>
        /// </example>
        [Obsolete("This method has been deprecated.  Please use scpiTree.AddStartupShutdownCommands() instead.  Obsoleted in March 2007.")]
		public void CreateShutdownCommands()
        {
            // Despite its name this adds both the startup and the shutdown nodes.
            StartupShutdownCommands.AddStartupShutdownNodes(m_scpiTree);
        }

        /// <summary>
        /// Adds the Network Commands (also known as LAN Configuration commands) 
        /// to the ScpiTree.
        /// </summary>
        /// <example>
        /// <see cref="NetworkCommands.AddNetworkNodes"/>
        /// </example>
        [Obsolete("This method has been deprecated.  Please use scpiTree.AddNetworkCommands() instead.  Obsoleted in March 2007.")]
		public void CreateNetworkCommands()
        {
            // CreateAllCommands calls this one last, after the security commands.
            NetworkCommands.AddNetworkNodes(m_scpiTree);
        }

        /// <summary>
        /// Adds the Security Commands to the ScpiTree.
        /// </summary>
        /// <example>
        /// <see cref="SecurityCommands.AddSecurityNodes"/>
        /// </example>
        [Obsolete("This method has been deprecated.  Please use scpiTree.AddSecurityCommands() instead.  Obsoleted in March 2007.")]
		public void CreateSecurityCommands()
        {
            // CreateAllCommands calls this one before the network commands and after the startup
            // and shutdown commands.
            SecurityCommands.AddSecurityNodes(m_scpiTree);
        }

    }
}
