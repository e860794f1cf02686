using System;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using System.Windows.Forms;

namespace InfraTools
{
    /// <summary>
    /// Addin implementation
    /// </summary>
    [AddIn(MdlTaskID = "InfraTools")]
    sealed class InfraTools : AddIn
    {
        #region class_data
        public static InfraTools Addin = null;
        #endregion

        #region Constructors
        /// <summary>
        /// InfraTools constructor
        /// </summary>
        /// <param name="mdlDesc">Pointer to MDL descriptor</param>
        private InfraTools(IntPtr mdlDesc) : base(mdlDesc)
        {
            // Publishes this instance through the static field, which stays null until the host
            // constructs the add-in.
            Addin = this;
        }
        #endregion

        /// <summary>
        /// Addin initialisation
        /// </summary>
        /// <param name="commandLine">Command line</param>
        /// <returns>Error code</returns>
        protected override int Run(String[] commandLine)
        {
            // Must run before any command reads Globals.NumberFormat.
            Globals.Initialize();

            // Zero reports a successful start to the host.
            return 0;
        }
    }
}
