/*
 * Static keyin entry points, each taking the unparsed keyin text. Some install interactive tools
 * or open modeless forms, one hands its argument to the unnesting routine, one reports the
 * assembly version in a balloon message, and one tries several color-string conversions on its
 * argument. The methods share no state, so they can be called in any order.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.Extensions;
using Bentley.GeometryNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using System;
using Welrelix.MSCommon64;       // DgnHelper

namespace InfraTools
{
    class Commands
    {
        public static void CmdPlaceRailCell(string unparsed)
        {
            PlaceRailCell.InstallNewInstance();
        }

        public static void CmdMoveCellAlong(string unparsed)
        {
            MoveCellAlong.InstallNewInstance();
        }

        public static void CmdLevelsDialog(string unparsed)
        {
            LevelSettingsForm levelForm = new LevelSettingsForm();
            levelForm.Show();
        }

        public static void CmdExportModels(string unparsed)
        {
            ExportModelsForm form = new ExportModelsForm();
            form.Show();
        }

        public static void CmdUnNestAttachments(string unparsed)
        {
            // The raw keyin text goes through unchanged; the export form calls the same routine
            // with an empty string.
            UnNestAttachments.UnNest(unparsed);
        }


        public static void CmdVersion(string unparsed)
        {
            // Exempel:
            // 1.2.6137.20343
            // 1.2   - Version
            // 6137  - Antal dagar sedan 2000-01-01
            // 20343 - Antal sekunder sedan midnatt

            string versionNr = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string[] strArr = versionNr.Split('.');
            // The third version component counts days and is added to a fixed base date. So
            // 1.2.6137.20343 is shown as Version 1.2 followed by that date in short format, and
            // the seconds component is dropped.
            string dd = strArr[2];
            DateTime dt = new DateTime(2000, 1, 1).AddDays(Convert.ToInt32(dd));

            versionNr = strArr[0] + "." + strArr[1];

            // Lägg till datum
            versionNr = "Version " + versionNr + " (" + dt.ToShortDateString() + ")";
            versionNr += " Copyright Dalralia IT, Welrelix Consulting AB 2025";

            DgnHelper.ShowMessage(OutputMessagePriority.Info, versionNr, "", OutputMessageAlert.Balloon);
        
        }


        public static void CmdTest(string unparsed)
        {
            try
            {
                // Each conversion throws on an unreadable color string, and any failure in the
                // block ends in the single ERROR message below.
                var c = (uint)Utilities.ComApp.ActiveModelReference.InternalColorFromString(unparsed);
                c = DgnHelper.GetRawColorFromString(unparsed);


                var converter = new System.Drawing.ColorConverter();
                var c2 = (System.Drawing.Color)converter.ConvertFromString(unparsed);



                Bentley.DgnPlatformNET.DgnColorMap cMap = Bentley.DgnPlatformNET.DgnColorMap.CreateActiveFileMap(true);

            }
            catch
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "ERROR", "", OutputMessageAlert.None);

            }

        }


    }
}
