/*
 * Places copies of a named cell at set distances along a picked linear element, offset to the side
 * the user clicks. The first data button locates the curve and stores it as a CurveVector. The
 * second data button gives the side point and calls PlaceCells, and the tool then installs a fresh
 * instance; a reset or restart also starts over. The settings form is held in a static field:
 * OnPostInstall creates it only when that field is null, and OnCleanup saves its settings,
 * detaches it and clears the field.
 */
using System;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class PlaceRailCell : DgnElementSetTool
    {
        /// <summary>
        /// Set by the first accepted data button and read by PlaceCells, so it must be non-null
        /// whenever nDataPoints is 1.
        /// </summary>
        CurveVector selectedCurve = null;
        RailCellParameters railParameters = null;

        /// <summary>
        /// 0 until a curve has been accepted, then 1; it chooses the prompt and cursor, and whether
        /// a data button locates or places.
        /// </summary>
        private int nDataPoints = 0;

        private static PlaceRailCellForm placeRailCellForm;

        //----------------------------------------------------------------------
        //  GetToolName
        //----------------------------------------------------------------------
        protected override string GetToolName()
        {
            return "Placera celler längs kurva";
        }

        /// <summary>
        /// The picked element is left unchanged; PlaceCells adds new cell elements, and
        /// OnElementModify only returns Error.
        /// </summary>
        protected override bool IsModifyOriginal()
        {
            return false;
        }

        //----------------------------------------------------------------------
        //  OnPostInstall
        //----------------------------------------------------------------------
        protected override void OnPostInstall()
        {
            AccuSnap.SnapEnabled = true;
            AccuSnap.LocateEnabled = true;
            // A form that still exists is reused, not created a second time.
            if (placeRailCellForm == null)
            {
                placeRailCellForm = new PlaceRailCellForm();
                placeRailCellForm.AttachToToolSettings(InfraTools.Addin);
                placeRailCellForm.Show();
            }

            base.OnPostInstall();
        }

        protected override void SetupAndPromptForNextAction()
        {
            SetupForLocate();
        }

        //----------------------------------------------------------------------
        //  SetupForLocate
        //----------------------------------------------------------------------
        protected void SetupForLocate()
        {
            // Before a curve is accepted the user is asked to identify it, afterwards to give the
            // side.
            string prompt = (nDataPoints < 1) ? "Identifiera kurvan..." : "Ange sida...";
            SetLocateCursor(nDataPoints < 1);
            NotificationManager.OutputPrompt(prompt);
        }

        //----------------------------------------------------------------------
        //  OnPostLocate
        //----------------------------------------------------------------------
        protected override bool OnPostLocate(HitPath hitPath, out string cantAcceptReason)
        {
            Element element = hitPath.GetHeadElement();
            // Only these five linear types are accepted; any other element, including shapes and
            // cells, is refused with the reason text shown to the user.
            if (element.ElementType == MSElementType.Line ||
                element.ElementType == MSElementType.LineString ||
                element.ElementType == MSElementType.Arc ||
                element.ElementType == MSElementType.ComplexString ||
                element.ElementType == MSElementType.BsplineCurve)
            {
                cantAcceptReason = "";
                return true;
            }
            cantAcceptReason = "Elementet är inte ett linjärt element";
            return false;
        }

        //----------------------------------------------------------------------
        //  OnResetButton
        //----------------------------------------------------------------------
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            // Reset drops any picked curve, because the new instance starts with nDataPoints at 0
            // and no curve.
            InstallNewInstance();
            return true;
        }

        //----------------------------------------------------------------------
        //  OnDataButton
        //----------------------------------------------------------------------
        protected override bool OnDataButton(DgnButtonEvent ev)
        {
            try
            {
                // Read again on every click as a copy with lengths converted from master units to
                // UOR, so distances match the curve's coordinates.
                railParameters = placeRailCellForm.GetToolSettings().GetUORCopy();

                // Bad dialog values restart the tool, which also discards a curve picked earlier.
                if (!placeRailCellForm.IsValidInput())
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error,
                                            "Dialogboxen innehåller otillåtna värden!", "", OutputMessageAlert.None);
                    InstallNewInstance();
                    return false;
                }
                if (nDataPoints == 0)
                {
                    // When nothing is found, nDataPoints stays 0 and the prompt asks for the curve
                    // again.
                    HitPath hitPath = DoLocate(ev, true, 1);
                    if (hitPath != null)
                    {
                        // Only the head element of the hit is used; PlaceCells later measures
                        // distances along the first primitive of this curve vector.
                        selectedCurve = CurveUtils.StrokeToCurve(hitPath.GetHeadElement());
                        nDataPoints++;
                    }
                }
                else
                {
                    // The second click is the side point; after the cells are placed, a fresh
                    // instance waits for a new curve.
                    PlaceCells(ev.Point);

                    // Install new instance of tool.
                    InstallNewInstance();
                    return false;
                }

                SetupForLocate();
            }
            catch (Exception ex)
            {
                // Any exception is only reported, and the tool keeps its current state.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "OnDataButton: " + ex.Message, "", OutputMessageAlert.None);
            }
            return false;
        }

        //----------------------------------------------------------------------
        //  PlaceCells
        //
        //  Places the cells along the curve, from its start, on the side of
        //  the curve where sidePoint is.
        //----------------------------------------------------------------------
        void PlaceCells(DPoint3d sidePoint)
        {
            // Distances are measured along the first primitive only, while the side test and the
            // tangents use the whole curve vector.
            CurvePrimitive rail = selectedCurve.GetAt(0);
            CurveLocationDetail clSide = selectedCurve.ClosestPointBoundedXY(sidePoint);
            // The tangent at the curve point closest to sidePoint in XY, together with the vector
            // from that point to sidePoint, gives the side; a negative sideOfLine flips the side
            // offset below.
            int sideOfLine = CurveUtils.GetSideOfLine(CurveUtils.GetTangentAtPoint(clSide.Point, selectedCurve),
                                                      DPoint3d.Subtract(sidePoint, clSide.Point));
            CellHandler cellHandler = new CellHandler(DgnHelper.GetActiveModel(), railParameters.cellName);

            // Cell i lies at startOffset + i * cellDistance (UOR) from the start; for example, 2
            // and 5 give 2, 7, 12 and so on. The loop stops early once a distance lands past the
            // end of the primitive, where the fraction exceeds 1.
            for (int i = 0; i < railParameters.cellCount; i++)
            {
                CurveLocationDetail clCell = rail.PointAtSignedDistanceFromFraction(0, railParameters.startOffset + i * railParameters.cellDistance, true);
                if (clCell.Fraction > 1.0)
                    break;

                DVector3d tangent = CurveUtils.GetTangentAtPoint(clCell.Point, selectedCurve);
                DVector3d tangentXY = tangent;
                tangentXY.Z = 0.0;
                // The angle stays zero when placeHorizontal is set, so the cell is not tilted.
                // Otherwise it is the slope between the tangent and its XY projection, negated
                // when the tangent rises: a tangent climbing at 45° gives -45°.
                Angle angleZ = new Angle();
                if (!railParameters.placeHorizontal)
                {
                    angleZ = tangent.AngleTo(tangentXY);
                    angleZ = (tangent.Z < 0.0) ? angleZ : -angleZ;
                }

                // The offset is perpendicular to the tangent in XY. For a tangent (1,0,0) the side
                // vector is (0,1,0), and with sideOffset 3 on the positive side the origin moves
                // +3 in Y; Z is raised only by zOffset.
                DVector3d sideVector = tangentXY.Rotate90CCWXY();
                sideVector.NormalizeInPlace();
                sideVector.ScaleInPlace(sideOfLine < 0 ? -railParameters.sideOffset : railParameters.sideOffset);
                DPoint3d origin = new DPoint3d(clCell.Point.X + sideVector.X, clCell.Point.Y + sideVector.Y,
                                               clCell.Point.Z + railParameters.zOffset);

                // The cell is created unscaled and unrotated. A null result ends the method, and
                // cells added in earlier passes stay in the model.
                CellHeaderElement cellElement = cellHandler.CreateCellElement(railParameters.cellName, origin, 1.0, new Angle(), null);
                if (cellElement == null)
                    return;

                // The tilt about the Y axis (index 1) is applied first, then the turn about Z to
                // the tangent's XY direction, both around the origin. This order makes the tilt
                // follow the curve's heading.
                DTransform3d trans = DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(1, angleZ), origin);
                cellElement.ApplyTransform(new TransformInfo(trans));
                trans = DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Rotation(2, tangent.AngleXY), origin);
                cellElement.ApplyTransform(new TransformInfo(trans));
                cellElement.AddToModel();
            }
        }

        //----------------------------------------------------------------------
        //  OnElementModify
        //----------------------------------------------------------------------
        public override StatusInt OnElementModify(Element element)
        {
            // Nothing is changed through the element-set path; all output comes from PlaceCells.
            return StatusInt.Error;
        }

        //----------------------------------------------------------------------
        //  OnRestartTool
        //----------------------------------------------------------------------
        protected override void OnRestartTool()
        {
            InstallNewInstance();
        }

        //----------------------------------------------------------------------
        //  OnCleanup
        //----------------------------------------------------------------------
        protected override void OnCleanup()
        {
            // Settings are saved before the form is detached, and the static field is cleared so
            // the next OnPostInstall builds a new form.
            placeRailCellForm.SaveSettings();
            placeRailCellForm.DetachFromMicroStation();
            placeRailCellForm = null;
        }

        //----------------------------------------------------------------------
        //  OnInstall
        //----------------------------------------------------------------------
        protected override bool OnInstall()
        {
            // Elements come from picking, as used by DoLocate in OnDataButton.
            this.SetElementSource(ElementSource.Pick);
            return true;
        }

        //----------------------------------------------------------------------
        //  InstallNewInstance
        //----------------------------------------------------------------------
        public static void InstallNewInstance()
        {
            // A new object starts with nDataPoints 0 and no curve, so this is how every path in
            // the tool resets.
            PlaceRailCell obj = new PlaceRailCell();
            obj.InstallTool();
        }
    }
}
