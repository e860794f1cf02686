/*
 * Opens the design file given as the first argument, then exercises DgnHelper group by group and
 * prints one console line for each: units, configuration, files and models, attachments, levels,
 * views, fence, styles, colours and cells. Some steps depend on earlier ones: the attachment
 * lookup follows AttachModel, and every placement first converts master units with MU2UOR.
 * StandInHost closes the file at the end.
 */
using System;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;

// Calls each group of Welrelix.MSCommon64 once on a design file opened in the MicroStation stand-in.
// mono LibraryExample.exe <design file>   (MS_CELLLIST and MS_DGNLIBLIST name the cell library and the DgnLib)
class Program
{
    static void Main(string[] args)
    {
        // With no argument, args[0] throws IndexOutOfRangeException before anything is opened.
        StandInHost.Host.Open(args[0]);
        DgnModel model = DgnHelper.GetActiveModel();

        Console.WriteLine("Units: (1,2,3) MU = " + DgnHelper.MU2UOR(new DPoint3d(1, 2, 3)) + " UOR, back " + DgnHelper.FromUor(DgnHelper.MU2UOR(new DPoint3d(1, 2, 3)))
            + "; distance " + DgnHelper.DistanceBetweenPoints(new DPoint3d(0, 0, 0), new DPoint3d(3, 4, 0)) + "; 180° = " + DgnHelper.DegreesToRadians(180) + " rad");

        // The variable is defined first so that the GetCfgVariable call that follows has a value
        // to read back.
        DgnHelper.AddConfigurationVariable("EXEMPEL", "värde");
        Console.WriteLine("Configuration: EXEMPEL = " + DgnHelper.GetCfgVariable("EXEMPEL") + ", $(HOME) = " + DgnHelper.GetCfgVariable("$(HOME)", true));

        // The active model needs an element with id 1, because that element feeds the COM id
        // printed below.
        Element line = model.FindElementById((ElementId)1L);
        // The index 2 passed to GetBit is printed as bit 3, so the bits are counted from zero.
        Console.WriteLine("Files: " + DgnHelper.GetDesignFilename() + ", design models " + string.Join(",", DgnHelper.GetModelList().Cast<string>())
            + ", model Plan " + (DgnHelper.ModelExists("Plan") != null) + ", COM id " + DgnHelper.COMElementFromDgnNET(line).ID64
            + ", scan mask bit 3 " + DgnHelper.CreateScanBitMask(new[] { MSElementType.Line }).GetBit(2));

        DgnHelper.AttachModel("ref2.dgn", "Plan", false);
        Console.WriteLine("Attachments: Plan attached as " + DgnHelper.GetAttachmentFromLogical("plan").AttachDescription);

        Console.WriteLine("Levels: " + DgnHelper.GetLevelByName("Väg").Name + ", from the DgnLib " + DgnHelper.GetLevelByName("Belysning").Name
            + ", new " + DgnHelper.GetLevelByName("Ny nivå").Name);

        DgnHelper.ShowMessage(OutputMessagePriority.Info, "Views: a message");
        // C# requires ref arguments to be assigned before the call, so these zeros are
        // placeholders for GetViewRange to overwrite for view 0.
        double lx = 0, ly = 0, hx = 0, hy = 0;
        DgnHelper.GetViewRange(0, ref lx, ref ly, ref hx, ref hy);
        Console.WriteLine("Views: range " + lx + "," + ly + " - " + hx + "," + hy + ", rotation " + DgnHelper.GetViewRotation(Session.GetActiveViewport()).Degrees);
        // The centre point and the size 20 both go through MU2UOR, so CenterView is handed UOR
        // values.
        DgnHelper.CenterView(DgnHelper.MU2UOR(new DPoint3d(50, 50, 0)), DgnHelper.MU2UOR(20), Session.GetActiveViewport());

        Console.WriteLine("Fence: " + string.Join(" ", DgnHelper.GetFencePoints().Select(p => p.ToString())) + ", range " + DgnHelper.GetFencePointsAsRange(true).High);

        // The cast to TextHandlerBase in the next statement throws InvalidCastException unless
        // CreateTextElement returns that type.
        Element text = DgnHelper.CreateTextElement("Hej", DgnHelper.MU2UOR(new DPoint3d(1, 1, 0)), new Angle { Degrees = 30 }, "Standard");
        Console.WriteLine("Styles: " + string.Join(",", DgnHelper.GetLineStyleList().Cast<string>()) + "; " + string.Join(",", DgnHelper.GetTextStyleList().Cast<string>())
            + "; text " + ((TextHandlerBase)text).Text + "; " + DgnHelper.GetJustificationFromText("LeftCenter"));

        uint red = DgnHelper.GetRawColorFromString("red");
        Console.WriteLine("Colours: red = " + red + " (" + DgnHelper.GetColorTypeFromRawColor(red) + ") " + DgnHelper.ColorToHexString(DgnHelper.GetSystemColorFromRawColor(red))
            + ", #0C2238 = " + DgnHelper.GetRawColorFromString("#0C2238"));

        var cells = new CellHandler(model);
        // The cell is scaled by 2 and turned 90 degrees, so its length lies along Y; the output
        // measures range.High.Y - range.Low.Y and converts it back with UOR2MU.
        CellHeaderElement sign = cells.CreateCellElement("SIGN", DgnHelper.MU2UOR(new DPoint3d(10, 10, 0)), 2.0, new Angle { Degrees = 90 }, "Skyltar");
        DRange3d range;
        sign.CalcElementRange(out range);
        Console.WriteLine("Cells: " + string.Join(",", cells.GetCellList().Select(c => c.Name)) + "; SIGN x2 is " + DgnHelper.UOR2MU(range.High.Y - range.Low.Y) + " m long");

        StandInHost.Host.Close();
    }
}
