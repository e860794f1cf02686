/*
 * Drives the rail cell placement tool through key-ins and its tool settings controls, then checks
 * the cells it adds to the active model. Start opens a fresh workspace, starts the tool and fills
 * the settings. Each test picks a curve and a side point, and Placed returns only the new cells
 * for checks of origin, rotation and messages.
 */
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Xunit;
using static InfraTools.Tests.Workspace;

namespace InfraTools.Tests
{
    public class PlaceRailCellTests
    {
        // sample.dgn: a flat line (0,-50,0)-(100,-50,0), a sloping line (0,-100,0)-(100,-100,10), two SIGN cells; cells.cel: SIGN (2 m wide), POLE
        static Workspace Start(string count, string distance, string start, string side, string z = "0")
        {
            var w = new Workspace();
            w.Keyin("INFRATOOLS PLACERAILCELL");
            // The boxes are filled only after the tool starts, because Setting looks each control
            // up in the tool settings window and Single throws unless exactly one control matches
            // the name.
            Setting<TextBox>("TextBox_CellCount").Text = count;
            Setting<TextBox>("TextBox_CellDist").Text = distance;
            Setting<TextBox>("TextBox_StartOffset").Text = start;
            Setting<TextBox>("TextBox_SideOffset").Text = side;
            Setting<TextBox>("TextBox_zOffset").Text = z;
            return w;
        }

        static CellHeaderElement[] Placed()
        {
            // Skip(2) drops the two cells the sample design already holds, leaving only the cells
            // the tool added.
            return Model.GetElements().OfType<CellHeaderElement>().Skip(2).ToArray();
        }

        [Fact]
        public void PlacesCellsAlongTheCurveOnThePickedSide()
        {
            var w = Start("3", "10", "5", "2");
            // The first point picks the flat line, and the second lies above it to choose the
            // side. A side offset of 2 gives y -50 + 2 = -48, and start 5 with distance 10 gives x
            // 5, 15, 25 at rotation 0.
            w.Keyin("xy=50,-50", "xy=50,-47");
            var cells = Placed();
            Assert.Equal(3, cells.Length);
            for (int i = 0; i < 3; i++)
            {
                AssertPoint(5 + 10 * i, -48, 0, Cell(cells[i]).Item1);
                Assert.Equal(0, Cell(cells[i]).Item2);
                Assert.Equal("SIGN", cells[i].CellName);
            }
            Assert.Equal("Identifiera kurvan...", StandInHost.Host.Prompt);
            Assert.Equal("3", Setting<TextBox>("TextBox_CellCount").Text);

            // Picking below the line flips the side, so the cell lands at y -50 - 2 = -52, with
            // the first cell again at x 5.
            w.Keyin("xy=50,-50", "xy=50,-53");
            AssertPoint(5, -52, 0, Cell(Placed()[3]).Item1);
        }

        [Fact]
        public void NoCellBeyondTheEndOfTheCurve()
        {
            // 5,5 is read as 5.5, so cells fall at 5.5, 15.5 … 95.5. The next one, at 105.5, would
            // pass the end of the 100-long line, so only 10 of the 20 are placed.
            var w = Start("20", "10", "5,5", "0");
            w.Keyin("xy=50,-50", "xy=50,-47");
            var cells = Placed();
            Assert.Equal(10, cells.Length);
            AssertPoint(95.5, -50, 0, Cell(cells[9]).Item1);
        }

        [Fact]
        public void CellsOnASlopeFollowItsHeightAndTiltUnlessHorizontal()
        {
            var w = Start("1", "10", "50", "0", "1");
            w.Keyin("xy=50,-100", "xy=50,-97");
            Setting<CheckBox>("CheckBox_PlaceHorizontal").Checked = true;
            w.Keyin("xy=50,-100", "xy=50,-97");
            var cells = Placed();
            // Start 50 is measured along the sloped line, whose length is 100·√1.01, so x =
            // 50/√1.01 ≈ 49.75. The line rises 1 per 10 in x, so z = x/10 + 1 including the z
            // offset.
            double along = 50 / System.Math.Sqrt(1.01);
            AssertPoint(along, -100, along / 10 + 1, Cell(cells[0]).Item1);
            Bentley.GeometryNET.DMatrix3d tilted, level;
            cells[0].GetOrientation(out tilted);
            cells[1].GetOrientation(out level);
            // The tilted cell's X axis follows the slope 10/100 = 0.1, while the cell placed after
            // checking the box has no Z component.
            Assert.Equal(0.1, tilted.GetColumn(0).Z / tilted.GetColumn(0).X, 6);
            Assert.Equal(0, level.GetColumn(0).Z, 6);
        }

        [Fact]
        public void RefusesANonLinearPickAndInvalidValues()
        {
            var w = Start("1", "1", "0", "0");
            // The point (10,5) lies on neither line, so the pick is refused.
            w.Keyin("xy=10,5");
            Assert.Equal("Elementet är inte ett linjärt element", w.LastMessage);

            Setting<TextBox>("TextBox_CellCount").Text = "0";
            Adapter().ValidateChildren();
            w.Keyin("xy=50,-50");
            Assert.Equal("Dialogboxen innehåller otillåtna värden!", w.LastMessage);

            // focus moves on from the wrong count (as AutoValidate allows) and a right distance is validated: still refused
            var validate = typeof(Control).GetMethod("OnValidating", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Setting<TextBox>("TextBox_CellCount").Text = "0";
            // OnValidating is protected, so it is reached by reflection. A count of two refusals
            // and no cells shows that the valid distance does not clear the count's earlier
            // failure.
            validate.Invoke(Setting<TextBox>("TextBox_CellCount"), new object[] { new System.ComponentModel.CancelEventArgs() });
            validate.Invoke(Setting<TextBox>("TextBox_CellDist"), new object[] { new System.ComponentModel.CancelEventArgs() });
            w.Keyin("xy=50,-50");
            Assert.Equal(2, StandInHost.Host.Messages.Count(m => m == "Dialogboxen innehåller otillåtna värden!"));
            Assert.Empty(Placed());
        }

        [Fact]
        public void CellListFilterAndCellWidth()
        {
            new Workspace().Keyin("INFRATOOLS PLACERAILCELL");
            var cells = Setting<ComboBox>("ComboBox_Cells");
            // Selecting a cell writes its width into the distance box with two decimals, for
            // example 2.00 for the 2 m SIGN.
            Assert.Equal(new[] { "SIGN", "POLE" }, cells.Items.Cast<string>());
            cells.SelectedIndex = 1;
            Assert.Equal("0.40", Setting<TextBox>("TextBox_CellDist").Text);
            cells.SelectedIndex = 0;
            Assert.Equal("2.00", Setting<TextBox>("TextBox_CellDist").Text);

            var filter = Setting<TextBox>("TextBox_CellFilter");
            filter.Text = "P*";
            // The filter is applied when focus leaves its box, so focus is set on it and then
            // moved away; P* keeps only POLE.
            Adapter().ActiveControl = filter;
            Adapter().ActiveControl = Setting<TextBox>("TextBox_CellCount");
            Assert.Equal(new[] { "POLE" }, cells.Items.Cast<string>());
        }

        static Form Adapter() { return Bentley.MstnPlatformNET.WinForms.Adapter.ToolSettings; }
    }
}
