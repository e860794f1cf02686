/*
 * Runs the MOVECELLALONG tool through key-ins and checks where the picked cell ends up; it also
 * tests the CurveUtils helpers. A move takes three picks: the cell, the curve, and a point on the
 * curve. The cell keeps its side of the curve and its offset from it, and is rotated to the
 * tangent. A distance in the tool settings moves the cell that far along the curve from where it
 * stands.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Xunit;
using static InfraTools.Tests.Workspace;

namespace InfraTools.Tests
{
    public class MoveCellAlongTests
    {
        // sample.dgn: a line string (0,0)-(100,0)-(100,100), SIGN cells 5 m left of it at (10,5) (id 5) and right of it at (20,-5) (id 6)
        static Bentley.DgnPlatformNET.Elements.Element CellById(long id) { return Model.FindElementById((ElementId)id); }

        [Fact]
        public void MovesCellToTheClosestPointOfTheOffsetCurve()
        {
            var w = new Workspace();
            // Cell 5 sits 5 left of the first segment. The pick at (60,0) puts it at (60,5) with
            // rotation 0, and the prompt returns to the cell pick for the next move.
            w.Keyin("INFRATOOLS MOVECELLALONG", "xy=10,5", "xy=50,0", "xy=60,0");
            var c = Cell(CellById(5));
            AssertPoint(60, 5, 0, c.Item1);
            Assert.Equal(0, c.Item2);
            Assert.Equal("Identifiera cellen...", StandInHost.Host.Prompt);

            // onto the sloping line (0,-100,0)-(100,-100,10): the cell keeps its height above the curve
            w.Keyin("xy=60,5", "xy=50,-100", "xy=80,-100");
            AssertPoint(80, 5, 2, Cell(CellById(5)).Item1);
        }

        [Fact]
        public void CellRightOfTheCurveStaysRightPastTheCorner()
        {
            var w = new Workspace();
            // Cell 6 is 5 right of the first segment. Picked past the corner at (100,50), it lands
            // 5 right of the vertical segment, at (105,50), rotated 90 degrees.
            w.Keyin("INFRATOOLS MOVECELLALONG", "xy=20,-5", "xy=50,0", "xy=100,50");
            var c = Cell(CellById(6));
            AssertPoint(105, 50, 0, c.Item1);
            Assert.Equal(90, c.Item2);
        }

        [Fact]
        public void DistanceMovesAlongTheCurveAndIsKeptForTheNextTime()
        {
            var w = new Workspace();
            w.Keyin("INFRATOOLS MOVECELLALONG");
            Setting<TextBox>("TextBox_CellDistance").Text = "30";
            w.Keyin("xy=10,5", "xy=50,0", "xy=60,0");
            // With distance 30 the cell moves from x 10 to 40; afterwards, 2.5 moves it from 40 to
            // 42.5.
            AssertPoint(40, 5, 0, Cell(CellById(5)).Item1);
            Assert.Equal("30", Setting<TextBox>("TextBox_CellDistance").Text);

            Setting<TextBox>("TextBox_CellDistance").Text = "2.5";
            // ValidateChildren runs the box's validation, so the new value is taken before the
            // next picks.
            Bentley.MstnPlatformNET.WinForms.Adapter.ToolSettings.ValidateChildren();
            w.Keyin("xy=40,5", "xy=50,0", "xy=60,0");
            AssertPoint(42.5, 5, 0, Cell(CellById(5)).Item1);
        }

        [Fact]
        public void RefusesWrongPicksAndInvalidDistance()
        {
            var w = new Workspace();
            // A pick on the line is refused as not a cell. Picking cell 6 as the curve is refused
            // as not linear, and the tool keeps waiting for a curve.
            w.Keyin("INFRATOOLS MOVECELLALONG", "xy=50,0");
            Assert.Equal("Elementet är inte en cell", w.LastMessage);
            w.Keyin("xy=10,5", "xy=20,-5");
            Assert.Equal("Elementet är inte ett linjärt element", w.LastMessage);
            Assert.Equal("Identifiera kurvan...", StandInHost.Host.Prompt);

            w.Keyin("reset");
            Setting<TextBox>("TextBox_CellDistance").Text = "-3";
            Bentley.MstnPlatformNET.WinForms.Adapter.ToolSettings.ValidateChildren();
            // A negative distance fails validation, so the cell pick posts a dialog message and
            // the cell stays where it was.
            w.Keyin("xy=10,5");
            Assert.Equal("Dialogboxen innehåller otillåtna värden!", w.LastMessage);
            AssertPoint(10, 5, 0, Cell(CellById(5)).Item1);
        }

        [Fact]
        public void CurveUtilsTangentSideAndStroke()
        {
            new Workspace();
            // Element 1 is the line string in UOR. At (100000,40000) on its vertical segment the
            // tangent points along +y, which is 90 degrees.
            var line = CurveUtils.StrokeToCurve(Model.FindElementById((ElementId)1L));
            var t = CurveUtils.GetTangentAtPoint(new DPoint3d(100000, 40000, 0), line);
            Assert.Equal(90, CurveUtils.GetAngleAtPoint(new DPoint3d(100000, 40000, 0), line).Degrees, 6);
            // GetSideOfLine returns 1 for a point left of the direction and -1 for a point to its
            // right.
            Assert.Equal(1, CurveUtils.GetSideOfLine(t, new DPoint3d(-1, 0, 0)));
            Assert.Equal(-1, CurveUtils.GetSideOfLine(DPoint3d.Zero, new DPoint3d(1, 0, 0), new DPoint3d(5, -1, 0)));

            var points = new List<DPoint3d>();
            Assert.True(line.GetPrimitive(0).TryGetLineString(points));
            // A line string strokes to exactly its three vertices.
            Assert.Equal(3, points.Count);

            var arc = CurveUtils.StrokeToCurve(Model.FindElementById((ElementId)4L));
            points.Clear();
            arc.GetPrimitive(0).TryGetLineString(points);
            // Arc element 4 strokes into more than 100 points, each at most 1 UOR inside radius
            // 50000 about (0,200000) and never outside it.
            Assert.True(points.Count > 100);
            foreach (var p in points)
                Assert.InRange(p.Distance(new DPoint3d(0, 200000, 0)) - 50000, -1.0, 1e-6);
        }
    }
}
