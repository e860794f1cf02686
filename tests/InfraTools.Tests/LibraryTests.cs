/*
 * Exercises DgnHelper, CellHandler and the curve, level, colour and text helpers of the shared
 * library against workspace files. Most tests use a fresh Workspace with sample.dgn active.
 * UnitsAndCoordinates instead writes and opens a small units.dgn with 1000 UOR per unit and origin
 * 100,200, so conversions are easy to trace. Points reads the vertices of an element's first curve
 * primitive, so geometry can be compared after transforms, clones and placement.
 */
using System;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;
using Xunit;
using static InfraTools.Tests.Workspace;

namespace InfraTools.Tests
{
    public class LibraryTests
    {
        static DPoint3d[] Points(Element e)
        {
            var list = new System.Collections.Generic.List<DPoint3d>();
            // Only the first primitive of the element's curve vector is read as a line string.
            CurvePathQuery.ElementToCurveVector(e).GetPrimitive(0).TryGetLineString(list);
            return list.ToArray();
        }

        [Fact]
        public void UnitsAndCoordinates()
        {
            var w = new Workspace();
            File.WriteAllText(w.PathOf("units.dgn"), "<design uor=\"1000\" origin=\"100,200,0\"><model name=\"Default\"><element id=\"1\" type=\"Line\" points=\"0,0,0 1,0,0\" /></model></design>");
            StandInHost.Host.Open(w.PathOf("units.dgn"));
            // Master units go to UOR by multiplying by 1000 and adding the origin, so (1,2,3)
            // becomes (1100,2200,3000).
            AssertPoint(1100, 2200, 3000, DgnHelper.MU2UOR(new DPoint3d(1, 2, 3)));
            AssertPoint(1, 2, 3, DgnHelper.UOR2MU(new DPoint3d(1100, 2200, 3000)));
            AssertPoint(1, 2, 3, DgnHelper.FromUor(DgnHelper.ToUor(new DPoint3d(1, 2, 3))));

            Element line = Model.FindElementById((ElementId)1L);
            // The element overloads convert every point in place through ref; the second vertex
            // (1,0,0) goes to (1100,200,0) and back.
            DgnHelper.MU2UOR(ref line, Model);
            AssertPoint(1100, 200, 0, Points(line)[1]);
            DgnHelper.UOR2MU(ref line, Model);
            AssertPoint(1, 0, 0, Points(line)[1]);

            var cellModel = new CellHandler(Model, "SIGN").GetCellList().Single().Model;
            Element sign = cellModel.GetElements().First();
            DgnHelper.TransformElementToActive(ref sign);
            AssertPoint(-900, 200, 0, Points(sign)[0]);

            DTransform3d toWorld = new DTransform3d(), toLocal = new DTransform3d();
            // The frame has its origin at (10,0,0) and its x axis along UnitY, so local (2,0,0)
            // lands at world (10,2,0), and toLocal maps it back.
            DgnHelper.MakeTransform(new DPoint3d(10, 0, 0), DVector3d.UnitY, ref toWorld, ref toLocal);
            AssertPoint(10, 2, 0, toWorld.Multiply(new DPoint3d(2, 0, 0)));
            AssertPoint(2, 0, 0, toLocal.Multiply(new DPoint3d(10, 2, 0)));
            Assert.Equal(5, DgnHelper.DistanceBetweenPoints(DPoint3d.Zero, new DPoint3d(3, 4, 0)));
            Assert.Equal(90, DgnHelper.RadiansToDegrees(DgnHelper.DegreesToRadians(90)), 9);
        }

        [Fact]
        public void ConfigurationVariables()
        {
            new Workspace();
            Environment.SetEnvironmentVariable("INFRA_TEST_VAR", "x");
            // Each $(NAME) is replaced by the variable's value, and an undefined variable expands
            // to nothing.
            Assert.Equal("a/x/", DgnHelper.GetCfgVariable("a/$(INFRA_TEST_VAR)/$(INFRA_UNDEFINED)", true));
            Assert.False(DgnHelper.IsCfgVariableDefined("INFRA_NEW"));
            DgnHelper.AddConfigurationVariable("INFRA_NEW", "ny");
            Assert.True(DgnHelper.IsCfgVariableDefined("INFRA_NEW"));
            Assert.Equal("ny", DgnHelper.GetCfgVariable("INFRA_NEW"));
        }

        [Fact]
        public void FilesModelsAndElements()
        {
            var w = new Workspace();
            Assert.Equal("sample.dgn", DgnHelper.GetDesignFilename());
            // GetModelList yields only Default here, yet ModelExists still finds Plan by name and
            // returns null for an unknown name.
            Assert.Equal(new[] { "Default" }, DgnHelper.GetModelList().Cast<string>());
            Assert.Equal("Plan", DgnHelper.ModelExists("Plan").ModelName);
            Assert.Null(DgnHelper.ModelExists("Saknas"));
            Assert.Same(DgnHelper.GetActiveModel(), DgnHelper.GetOutputModel());
            DgnHelper.OpenModel("Plan");
            // OpenModel sends a key-in the host does not know, so the posted message names the
            // unknown command.
            Assert.Equal("Okänt kommando: REFERENCE EXCHANGE Plan;point ab", w.LastMessage);

            Element line = Model.FindElementById((ElementId)2L);
            // A round trip through the COM element keeps the element id.
            Assert.Equal(2L, (long)DgnHelper.DgnNETElementFromCOM(DgnHelper.COMElementFromDgnNET(line)).ElementId);
            Element copy = DgnHelper.Clone(ref line);
            // A clone carries id 0 and the same vertices as its source.
            Assert.Equal(0L, (long)copy.ElementId);
            Assert.Equal(Points(line), Points(copy));

            var mask = DgnHelper.CreateScanBitMask(new[] { MSElementType.Line, MSElementType.Arc });
            Assert.True(mask.GetBit(2) && mask.GetBit(15) && !mask.GetBit(3));

            var template = Bentley.MstnPlatformNET.XDataTree.ElementTemplateNode.FindByPath("Väg", DgnHelper.GetActiveDesignFile());
            Element fresh = new LineElement(Model, null, new DSegment3d(0, 0, 1, 1));
            // The Väg template applies both to a new element and to an existing one. Re-reading
            // element 8 shows the change was written to the model: level 2, colour 3, weight 2.
            Assert.True(DgnHelper.ApplyElementTemplate(template, ref fresh, false));
            Element existing = Model.FindElementById((ElementId)8L);
            Assert.True(DgnHelper.ApplyElementTemplate(template, ref existing, false));
            foreach (var e in new[] { fresh, Model.FindElementById((ElementId)8L) })
                Assert.Equal(new[] { 2L, 3, 2 }, new long[] { e.Data.Level, e.Data.Color, e.Data.Weight });
            // A null template makes ApplyElementTemplate return false.
            Assert.False(DgnHelper.ApplyElementTemplate(null, ref fresh, false));
        }

        [Fact]
        public void AttachModelReplacesOneOfTheSameLogicalName()
        {
            new Workspace();
            // Attaching the same file and model twice leaves a single attachment with the logical
            // name Plan.
            Assert.True(DgnHelper.AttachModel("ref2.dgn", "Plan", false));
            Assert.True(DgnHelper.AttachModel("ref2.dgn", "Plan", false));
            Assert.Single(Model.GetDgnAttachments(), a => a.LogicalName == "Plan");
            // Lookup by logical name ignores case and returns null when nothing matches.
            var att = DgnHelper.GetAttachmentFromLogical("PLAN");
            Assert.Equal(new[] { "ref2.dgn", "Plan", "FDO model reference" }, new[] { att.AttachFileName, att.AttachModelName, att.AttachDescription });
            Assert.Null(DgnHelper.GetAttachmentFromLogical("Saknas"));
        }

        [Fact]
        public void LevelsFromTheFileADgnLibOrNew()
        {
            new Workspace();
            var cache = DgnHelper.GetActiveDesignFile().GetLevelCache();
            // An existing level is returned with its id. Belysning is copied in with its overrides
            // as level 5, and an unknown name creates level 6, giving six levels in all.
            Assert.Equal(2, (int)DgnHelper.GetLevelByName("Väg").LevelId);
            var copied = DgnHelper.GetLevelByName("Belysning");
            Assert.True(copied.OverrideColorOn);
            Assert.Same(copied, cache.GetLevelByName("Belysning"));
            Assert.Equal(6, (int)DgnHelper.GetLevelByName("Ny nivå").LevelId);
            Assert.Equal(6, cache.GetHandles().Count());

            var cell = new CellHandler(Model).CreateCellElement("SIGN", DPoint3d.Zero, 1, new Angle(), null);
            DgnHelper.SetSymbology(ref cell, copied);
            // SetSymbology sets the cell header and every child to the level id and to the same
            // fixed colour, weight and style values.
            Assert.All(new[] { cell.Data }.Concat(cell.Data.Children), d => Assert.Equal(new long[] { 5, 0xffffffff, 0xffffffff, 0x7fffff00 }, new long[] { d.Level, d.Color, d.Weight, d.Style }));
        }

        [Fact]
        public void MessagesKeyinsAndViews()
        {
            var w = new Workspace();
            int redraws = 0;
            Action count = () => redraws++;
            // Counts redraws reported by the host's Changed event, which is detached again after
            // CenterView.
            StandInHost.Host.Changed += count;
            DgnHelper.ShowMessage(OutputMessagePriority.Info, "Hej");
            Assert.Equal("Hej", w.LastMessage);
            DgnHelper.RunKeyinCommand("view 2");
            var view = Session.GetActiveViewport();
            Assert.Equal(2, view.ViewNumber);
            double lx = 0, ly = 0, hx = 0, hy = 0;
            // GetViewRange fills the four refs with the low and high x and y of the view at the
            // given index.
            DgnHelper.GetViewRange(0, ref lx, ref ly, ref hx, ref hy);
            Assert.Equal(new double[] { -20, -20, 120, 120 }, new[] { lx, ly, hx, hy });
            DgnHelper.GetViewRange(1, ref lx, ref ly, ref hx, ref hy);
            Assert.Equal(new double[] { -20, -120, 220, 120 }, new[] { lx, ly, hx, hy });
            Assert.Equal(0, DgnHelper.GetViewRotation(view).Degrees, 9);

            redraws = 0;
            // Centering on (50000,50000) with size 20000 gives origin 50000 − 10000 on each axis,
            // delta 20000, and exactly one redraw.
            DgnHelper.CenterView(new DPoint3d(50000, 50000, 0), 20000, view);
            StandInHost.Host.Changed -= count;
            AssertPoint(40000, 40000, 0, view.GetViewInformation().Origin);
            AssertPoint(20000, 20000, 20000, view.GetViewInformation().Delta);
            Assert.Equal(1, redraws);
        }

        [Fact]
        public void FenceOfBlockAndElement()
        {
            var w = new Workspace();
            // The fence is a closed shape of five points. Its range high corner is (50000,50000)
            // in UOR, or (50,50) when true asks for master units.
            Assert.Equal(5, DgnHelper.GetFencePoints().Length);
            var range = DgnHelper.GetFencePointsAsRange(false);
            AssertPoint(50000, 50000, 0, range.High);
            AssertPoint(50, 50, 0, DgnHelper.GetFencePointsAsRange(true).High);

            // A fence defined by element 8 takes that element's range.
            DgnHelper.GetActiveDesignFile().Fence = System.Xml.Linq.XElement.Parse("<fence element=\"8\" />");
            AssertPoint(80000, 40000, 0, DgnHelper.GetFencePointsAsRange(false).High);

            // Without a fence, GetFencePoints returns an empty array and posts a message.
            DgnHelper.GetActiveDesignFile().Fence = null;
            Assert.Empty(DgnHelper.GetFencePoints());
            Assert.Equal("GetFencePoints(): No fence defined", w.LastMessage);
        }

        [Fact]
        public void StylesAndText()
        {
            new Workspace();
            Assert.Equal(new[] { "Streckad" }, DgnHelper.GetLineStyleList().Cast<string>());
            Assert.Equal(new[] { "Standard", "Rubrik", "*Skylttext" }, DgnHelper.GetTextStyleList().Cast<string>());
            // GetTextStyleByName ignores case and returns null for an unknown name.
            Assert.Equal("Skylttext", DgnHelper.GetTextStyleByName("SKYLTTEXT").Name);
            Assert.Null(DgnHelper.GetTextStyleByName("Saknas"));

            // The text is placed at the given point with its x axis rotated 30 degrees.
            var text = (TextHandlerBase)DgnHelper.CreateTextElement("Hej", new DPoint3d(1, 2, 0), new Angle { Degrees = 30 }, "Standard");
            Assert.Equal("Hej", text.Text);
            AssertPoint(1, 2, 0, text.Data.Origin);
            Assert.Equal(30, text.Data.Matrix.GetColumn(0).AngleXY.Degrees, 9);
            // LeftCenter is accepted and maps to LeftMiddle.
            Assert.Equal(TextElementJustification.LeftMiddle, DgnHelper.GetJustificationFromText("LeftCenter"));
            Assert.Equal(TextElementJustification.RightTop, DgnHelper.GetJustificationFromText("RightTop"));
        }

        [Fact]
        public void ColourStringsAndTheColourTable()
        {
            new Workspace();
            // Hex, named and idx: strings map to colour table indexes. A plain number gets
            // 0x01000000 added, which GetColorTypeFromRawColor reads as RGB, while a small value
            // such as 7 counts as an index.
            Assert.Equal(3u, DgnHelper.GetRawColorFromString("#FF0000"));
            Assert.Equal(2u, DgnHelper.GetRawColorFromString("0x00FF00"));
            Assert.Equal(3u, DgnHelper.GetRawColorFromString("red"));
            Assert.Equal(7u, DgnHelper.GetRawColorFromString("idx:7"));
            Assert.Equal(0x01000005u, DgnHelper.GetRawColorFromString("5"));
            Assert.Equal(Bentley.Internal.MstnPlatformNET.ColorType.Rgb, DgnHelper.GetColorTypeFromRawColor(0x01000005u));
            Assert.Equal(Bentley.Internal.MstnPlatformNET.ColorType.Index, DgnHelper.GetColorTypeFromRawColor(7));

            // Colour table index 10 converts to a system colour and back to 10.
            var c = DgnHelper.GetSystemColorFromRawColor(10);
            Assert.Equal("#0C2238", DgnHelper.ColorToHexString(c));
            Assert.Equal(10u, DgnHelper.GetRawColorFromSystemColor(c));
        }

        [Fact]
        public void CellsFromTheLibrary()
        {
            var w = new Workspace();
            var cells = new CellHandler(Model);
            // Cells are listed in library order, and lookup by name ignores case.
            Assert.Equal(new[] { "SIGN", "POLE" }, cells.GetCellList().Select(c => c.Name));
            // The sign placed at (10,20) with scale 2 and 90 degrees keeps its position and
            // rotation, is 4000 UOR high, and lands on level 4, Skyltar.
            var sign = cells.CreateCellElement("sign", DgnHelper.MU2UOR(new DPoint3d(10, 20, 0)), 2.0, new Angle { Degrees = 90 }, "Skyltar");
            var placed = Cell(sign);
            AssertPoint(10, 20, 0, placed.Item1);
            Assert.Equal(90, placed.Item2);
            DRange3d range;
            sign.CalcElementRange(out range);
            Assert.Equal(4000, range.High.Y - range.Low.Y, 6);
            Assert.Equal(4, sign.Data.Level);

            // A missing cell yields null and a message naming it.
            Assert.Null(cells.CreateCellElement("SAKNAS", DPoint3d.Zero, 1, new Angle(), null));
            Assert.Equal("CreateCellElement: Cannot find cell <SAKNAS>", w.LastMessage);

            int before = Model.GetElements().Count();
            // CreateCOMCell adds the cell to the model, raising the element count by one.
            var com = DgnHelper.CreateCOMCell("POLE", DgnHelper.MU2UOR(new DPoint3d(5, 5, 0)));
            Assert.Equal(before + 1, Model.GetElements().Count());
            AssertPoint(5, 5, 0, Cell(com).Item1);
        }
    }
}
