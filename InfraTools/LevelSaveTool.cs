/*
 * Interactive tool that writes the level settings of a clicked view to a DAT file.
 * InstallNewInstance stores the target path and form options before installing. The user then
 * picks a view with a data point, the file is written from that viewport and the result is
 * reported. After that the tool restarts with the same path and options, and a reset exits.
 */
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.DgnPlatformNET.DgnEC;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class LevelSaveTool : DgnPrimitiveTool
    {
        private LevelFormParameters parameters = null;
        private string filePath = null;

        //*********************************************

        public LevelSaveTool(int toolId, int prompt) : base(toolId, prompt)
        {
        }

        internal void SetParameters(string filepath, LevelFormParameters param)
        {
            filePath = filepath;
            parameters = param;
        }

        protected override string GetToolName()
        {
            return "Spara lagerinställningar";      
        }

        protected override void OnRestartTool()
        {
            InstallNewInstance(filePath, parameters);
        }

        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            this.ExitTool();
            return true;
        }

        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            // With null parameters, a data point writes nothing and only restarts the tool.
            if ((parameters != null))
            { 
                // Spara inställningarna som en DAT-fil
                LevelSettingsFile settingsFile = new LevelSettingsFile(filePath, parameters);
                // Write returns false when the file cannot be made, which leads to the error
                // message instead.
                if (settingsFile.Write(ev.Viewport))
                {
                    DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Info, "Filen " + parameters.Filename + " sparad", "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
                }
                else
                {
                    DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "Kunde inte skapa filen " + parameters.Filename, "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
                }
            }

            this.OnReinitialize();

            return true;
        }

        protected override void OnPostInstall()
        {
            // The base install runs first, then the prompt asks for a view.
            base.OnPostInstall();
            NotificationManager.OutputPrompt("Välj en vy...");
        }


        public static void InstallNewInstance(string filepath, LevelFormParameters param)
        {
            LevelSaveTool levelSaveTool = new LevelSaveTool(0, 0);
            levelSaveTool.SetParameters(filepath, param);
            levelSaveTool.InstallTool();
        }
    }
}
