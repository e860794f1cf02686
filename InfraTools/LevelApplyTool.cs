/*
 * Interactive tool that reads a level settings DAT file when installed. It applies the settings
 * either at once with a null viewport or to the view the user clicks. InstallNewInstance sets the
 * file name and flag before InstallTool leads to OnPostInstall, and each restart installs a new
 * instance that reads the file again.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET.DgnEC;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class LevelApplyTool : DgnPrimitiveTool
    {
        private string filename = null;
        private bool setAllViews = false;
        private LevelSettingsFile levelFile = null;

        //*********************************************

        public LevelApplyTool(int toolId, int prompt) : base(toolId, prompt)
        {
        }

        internal void SetFileName(string datFile, bool allViews)
        {
            filename = datFile;
            setAllViews = allViews;
        }

        protected override string GetToolName()
        {
            return "Tillämpa lagerinställningar";      
        }

        protected override void OnRestartTool()
        {
            InstallNewInstance(filename, setAllViews);
        }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            this.ExitTool();
            return true;
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            // Sätt ana vyparametrar
            levelFile.Apply(ev.Viewport);

            // Reinitializing restarts the tool with the same file and flag, so another view can be
            // picked; a reset exits instead.
            this.OnReinitialize();

            return true;
        }

        protected override void OnPostInstall()
        {
            levelFile = new LevelSettingsFile(filename);
            levelFile.Read();

            if (setAllViews)
            { 
                // On this path base.OnPostInstall is not called and no prompt is shown.
                levelFile.Apply(null);
            }
            else
            { 
                NotificationManager.OutputPrompt("Välj en vy...");
                base.OnPostInstall();
            }
        }

        public static void InstallNewInstance(string filename, bool allViews)
        {
            LevelApplyTool levelApplyTool = new LevelApplyTool(0, 0);
            levelApplyTool.SetFileName(filename, allViews);
            levelApplyTool.InstallTool();
        }
    }
}
