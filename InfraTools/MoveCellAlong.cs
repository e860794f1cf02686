/*
 * Moves a picked cell to a point on a picked curve and turns it to follow the curve's direction,
 * keeping the cell's measured height above the curve. The tool runs as a three-click sequence
 * counted by nDataPoints. The first click locates a cell. The second locates a linear element and
 * builds an offset copy of it at the cell's distance, on the side given by the click. The third
 * click fixes the end point shown by the dynamics and writes the moved cell back. A reset or a
 * finished move installs a fresh instance, so every per-run field starts over; only the settings
 * form is static and shared between instances.
 */
using System;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class MoveCellAlong : DgnElementSetTool
    {
        /// <summary>
        /// The picked curve as a CurveVector; after the second click it holds the offset copy,
        /// which the dynamics and the final move both measure against.
        /// </summary>
        CurveVector selectedCurve = null;
        /// <summary>
        /// In-memory copy of the picked cell; it is transformed step by step and then written over
        /// the model element it came from.
        /// </summary>
        CellHeaderElement cellElement = null;
        /// <summary>
        /// Zero-length line carrying the level, colour, weight and line style copied into every
        /// marker drawn during dynamics.
        /// </summary>
        Element templateElement = null;
        /// <summary>
        /// Snap origin of the cell at the first click; this is the point that is carried onto the
        /// curve.
        /// </summary>
        private DPoint3d cellPoint;
        /// <summary>
        /// Target point on the curve, set by OnDynamicFrame on every cursor move and read by the
        /// final click.
        /// </summary>
        private DPoint3d endPoint;
        /// <summary>
        /// Settings for the current click, taken from the form; CalculateParameters overwrites its
        /// cell name, side offset and height offset with values measured from the picked cell.
        /// </summary>
        RailCellParameters railParameters = null;

        /// <summary>
        /// Step counter: 0 before the cell is accepted, 1 before the curve is accepted, 2 while
        /// choosing the end point.
        /// </summary>
        private int nDataPoints = 0;

        /// <summary>
        /// Shared by all instances so the tool settings survive reinstalls; created in
        /// OnPostInstall only when null and cleared in OnCleanup.
        /// </summary>
        private static MoveCellAlongForm moveCellAlongForm;
        /// <summary>
        /// Sign from GetSideOfLine for the second click relative to the curve tangent at the cell;
        /// it picks the direction of the offset.
        /// </summary>
        private int sideOfLine = 0;

        //----------------------------------------------------------------------
        //  MoveCellAlong Constructor
        //----------------------------------------------------------------------
		public MoveCellAlong()
		{
		}

        //----------------------------------------------------------------------
        //  GetToolName
        //----------------------------------------------------------------------
        protected override string GetToolName()
        {
            return "Flytta cell längs kurva";
        }

        /// <summary>
        /// False makes the element-set machinery leave the original alone; the cell is replaced
        /// explicitly in MoveCellToNewLocation.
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
            // Only the first instance creates and attaches the form, because later instances find
            // the static field already set.
            if (moveCellAlongForm == null)
            {
                moveCellAlongForm = new MoveCellAlongForm();
                moveCellAlongForm.AttachToToolSettings(InfraTools.Addin);
                moveCellAlongForm.Show();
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
            // The prompt and locate cursor depend on the step. The cell is picked with snapping
            // off, while the curve and end point are picked with AccuSnap on.
            string prompt = string.Empty;
            bool indescriminateElements = true;

            System.Diagnostics.Debug.Print("SetupForLocate(" + nDataPoints.ToString() + ")");
            
            if (nDataPoints < 1)
            {
                prompt = "Identifiera cellen...";
                indescriminateElements = true;
            }
            else if (nDataPoints == 1)
            {
                prompt = "Identifiera kurvan...";
                indescriminateElements = false;
            }
            else
            {
                prompt = "Ange slutpunkt...";
                indescriminateElements = false;

            }
            AccuSnap.SnapEnabled = !indescriminateElements;
            SetLocateCursor(indescriminateElements);
            NotificationManager.OutputPrompt(prompt);
        }

        //----------------------------------------------------------------------
        //  OnPostLocate
        //----------------------------------------------------------------------
        protected override bool OnPostLocate(HitPath hitPath, out string cantAcceptReason)
        {
            bool ret = false;
            // The head element is tested, so picking a component inside a cell still reports the
            // cell header.
            Element element = hitPath.GetHeadElement();
            if (nDataPoints == 0)
            {
                // Step 0 accepts only cell headers.
                if (element.ElementType == MSElementType.CellHeader)
                {
                    cantAcceptReason = "";
                    ret = true;
                }
                else
                    cantAcceptReason = "Elementet är inte en cell";
            }
            else
            {
                // Later steps accept only these linear types, which CurveUtils.StrokeToCurve turns
                // into a curve.
                if (element.ElementType == MSElementType.Line ||
                    element.ElementType == MSElementType.LineString ||
                    element.ElementType == MSElementType.Arc ||
                    element.ElementType == MSElementType.ComplexString ||
                    element.ElementType == MSElementType.BsplineCurve)
                {
                    cantAcceptReason = "";
                    ret = true;
                }
                else
                    cantAcceptReason = "Elementet är inte ett linjärt element";
            }
            return ret;
                
        }

        //----------------------------------------------------------------------
        //  OnResetButton
        //----------------------------------------------------------------------
        protected override bool OnResetButton(DgnButtonEvent ev)
        {
            System.Diagnostics.Debug.Print("OnResetButton()");
            // Reset discards the picked cell and curve by starting over with a new instance at
            // step 0.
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
                System.Diagnostics.Debug.Print("OnDataButton(" + nDataPoints.ToString() + ")");
                // railParameters is reassigned from the form on every click, so values set by
                // CalculateParameters at an earlier click do not survive to the next one.
                railParameters = moveCellAlongForm.GetToolSettings().GetUORCopy();

                // Invalid form input aborts the whole sequence instead of keeping the current
                // step.
                if (!moveCellAlongForm.IsValidInput())
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, 
                                            "Dialogboxen innehåller otillåtna värden!", "", OutputMessageAlert.None);
                    InstallNewInstance();
                    return false;
                }
                if (nDataPoints == 0)
                {
                    HitPath hitPath = DoLocate(ev, true, 1);
                    // If nothing acceptable was located, nDataPoints stays unchanged and the same
                    // prompt is shown again.
                    if (hitPath != null)
                    {
                        cellElement = hitPath.GetHeadElement() as CellHeaderElement;
                        // The snap origin, not the cell range, is the reference point that ends up
                        // on the curve.
                        cellElement.GetSnapOrigin(out cellPoint);
                        nDataPoints++;
                    }
                }
                else if (nDataPoints == 1)
                {
                    HitPath hitPath = DoLocate(ev, true, 1);
                    if (hitPath != null)
                    {
                        Element element = hitPath.GetHeadElement();
                        selectedCurve = CurveUtils.StrokeToCurve(element);

                        nDataPoints++;

                        // Measures the cell against the unoffset curve, so
                        // railParameters.sideOffset becomes the cell's plan distance from it.
                        CalculateParameters(cellElement, selectedCurve);

                        DVector3d tangent = CurveUtils.GetTangentAtPoint(cellPoint, selectedCurve);
                        // Sign of the click relative to the tangent at the cell decides which side
                        // the offset copy is built on.
                        sideOfLine = CurveUtils.GetSideOfLine(cellPoint, tangent, ev.Point);
                        // A cell lying exactly on the curve gives a side offset of 0, and the
                        // original curve is kept.
                        if (railParameters.sideOffset > 0)
                        {
                            double sideOffset = railParameters.sideOffset;
                            // Example: a cell 3 units from the curve with sideOfLine > 0 gives an
                            // offset of -3; with any other sign it gives +3.
                            sideOffset = (sideOfLine > 0) ? -sideOffset : sideOffset;
                            selectedCurve = selectedCurve.CloneOffsetCurvesXY(sideOffset, 1, 1);
                        }

                        // From here OnDynamicFrame starts drawing the marker line and the end
                        // point as the cursor moves.
                        BeginDynamics();
                    }

                }
                else if (nDataPoints == 2)
                {

                    CurveLocationDetail clRail = selectedCurve.ClosestPointBoundedXY(ev.Point);
                    OnDynamicFrame(ev); // the end point of this click, as the dynamics show it
                    CalculateParameters(cellElement, selectedCurve); // the height above the curve, as the form's values were read again

                    // endPoint already includes the cellDistance rule applied in OnDynamicFrame,
                    // so the cell lands where the marker point was drawn.
                    MoveCellToNewLocation(cellPoint, endPoint);

                    // Install new instance of tool.
                    InstallNewInstance();
                    return false;
                }

                // After the first or second click, the prompt and cursor are updated for the next
                // step.
                SetupForLocate();

                return false;
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "OnDataButton: " + ex.Message, "", OutputMessageAlert.None);
            }
            return false;
        }

        //----------------------------------------------------------------------
        //  OnDynamicFrame
        //----------------------------------------------------------------------
        protected override void OnDynamicFrame(DgnButtonEvent ev)
        {
            // Nothing is drawn until the curve is chosen, because the markers are measured along
            // selectedCurve.
            if (selectedCurve != null && nDataPoints > 1)
            {
                RedrawElems redrawElems = new RedrawElems();

                redrawElems.SetDynamicsViewsFromActiveViewSet(Session.GetActiveViewport());
                redrawElems.DrawMode = DgnDrawMode.TempDraw;
                redrawElems.DrawPurpose = DrawPurpose.Dynamics;

                // Draw line at reference point 
                Element element = CreateMarkerLine(ev.Point);
                if (element != null)
                    redrawElems.DoRedraw(element);

                // Position of the cell along the curve, used as the start when a fixed cell
                // distance is set.
                CurveLocationDetail clSelected = selectedCurve.ClosestPointBoundedXY(cellPoint);
                
                CurveLocationDetail clRail = selectedCurve.ClosestPointBoundedXY(ev.Point);
                // Without a fixed distance, the end point is simply the bounded closest point to
                // the cursor.
                endPoint = clRail.Point;
                if (railParameters.cellDistance > 0)
                {
                    // The cursor only gives the direction. Example: cell at fraction 0.3 and
                    // cellDistance 10: a cursor at fraction 0.7 gives +10 along the curve, and one
                    // at 0.1 gives -10.
                    double value = (clRail.Fraction > clSelected.Fraction) ?
                                    railParameters.cellDistance : -railParameters.cellDistance;
                    // Walks along the first primitive of the curve from the cell's fraction by the
                    // signed distance.
                    clRail = selectedCurve.GetAt(0).PointAtSignedDistanceFromFraction(clSelected.Fraction, value, false);
                    endPoint = clRail.Point;
                }
                
                // Draw marker at cell end point.
                element = CreateMarkerPoint(clRail.Point);
                if (element != null)
                    redrawElems.DoRedraw(element);
                
            }
        }

        //----------------------------------------------------------------------
        //  OnElementModify
        //----------------------------------------------------------------------
        public override StatusInt OnElementModify(Element element)
        {
            System.Diagnostics.Debug.Print("OnElementModify()");
            // Not used for the change; the cell is written by MoveCellToNewLocation through
            // ReplaceInModel.
            return StatusInt.Error;
        }

        //----------------------------------------------------------------------
        //  OnRestartTool
        //----------------------------------------------------------------------
		protected override void OnRestartTool()
		{
            System.Diagnostics.Debug.Print("OnRestartTool()");
            InstallNewInstance();
        }

        //----------------------------------------------------------------------
        //  OnCleanup
        //----------------------------------------------------------------------
        protected override void OnCleanup()
        {
            // Settings are saved before the form is detached, and the static field is cleared so
            // the next OnPostInstall builds a new form.
            moveCellAlongForm.SaveSettings();
            moveCellAlongForm.DetachFromMicroStation();
            moveCellAlongForm = null;
        }

        //----------------------------------------------------------------------
        //  OnInstall
        //----------------------------------------------------------------------
        protected override bool OnInstall()
        {
            this.SetElementSource(ElementSource.Pick);
            NotificationManager.OutputPrompt("Identifiera en cell...");
            
            // The template must exist before dynamics start, because both marker builders copy its
            // symbology.
            CreateSymbologyTemplate();

            return true;
        }

        //----------------------------------------------------------------------
        //  InstallNewInstance
        //----------------------------------------------------------------------
		public static void InstallNewInstance()
		{
            MoveCellAlong obj = new MoveCellAlong();
            // Installing the new tool replaces the running one, so every instance field restarts
            // from its initial value.
            obj.InstallTool();
		}

        //----------------------------------------------------------------------
        //  CreateMarkerLine
        //----------------------------------------------------------------------
        public Element CreateMarkerLine(DPoint3d point)
        {
            LineElement secElement = null;
            // Half-length of the marker: 3 master units converted to UORs, giving a 6-unit line
            // centred on the curve.
            double length = DgnHelper.MU2UOR(3);
            
            DgnModel dgnModel = Session.Instance.GetActiveDgnModel();

            try
            {
                CurveLocationDetail clSelected = selectedCurve.ClosestPointBoundedXY(point);

                Angle angle = CurveUtils.GetAngleAtPoint(clSelected.Point, selectedCurve);
                // Adding 90 degrees to the curve direction turns the horizontal segment across the
                // curve instead of along it.
                angle.Degrees += 90;
                // Built along the X axis through the closest point, then rotated about the
                // vertical axis through that same point so its centre stays on the curve.
                DSegment3d segment = new DSegment3d(clSelected.Point.X - length, clSelected.Point.Y,
                                                    clSelected.Point.X + length, clSelected.Point.Y);
                secElement = new LineElement(dgnModel, templateElement, segment);
                DTransform3d trans = DTransform3d.FromRotationAroundLine(clSelected.Point, 
                                                DVector3d.UnitZ, angle);
                TransformInfo transInfo = new TransformInfo(trans);
                secElement.ApplyTransform(transInfo);
            }
            catch (Exception ex)
            {
                // On failure the error is shown and null is returned; OnDynamicFrame skips drawing
                // a null marker.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateMarkerLine: " + ex.Message, "", OutputMessageAlert.None);
            }
            return secElement;
        }

        //----------------------------------------------------------------------
        //  CreateMarkerPoint
        //----------------------------------------------------------------------
        public Element CreateMarkerPoint(DPoint3d point)
        {
            LineElement pointElement = null;
            DgnModel dgnModel = Session.Instance.GetActiveDgnModel();

            try
            {
                // A line whose start and end are equal is drawn as a dot, here with colour 0 and
                // weight 10 so it stands out from the thin marker line.
                DSegment3d segment = new DSegment3d(point, point);
                pointElement = new LineElement(dgnModel, templateElement, segment);
                ElementPropertiesSetter marker = new ElementPropertiesSetter();
                marker.SetChangeEntireElement(true);
                marker.SetColor(0);
                marker.SetWeight(10);
                marker.Apply(pointElement);
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateMarkerLine: " + ex.Message, "", OutputMessageAlert.None);
            }
            return pointElement;
        }

        //----------------------------------------------------------------------
        //  MoveCellToNewLocation
        //----------------------------------------------------------------------
        void MoveCellToNewLocation(DPoint3d cellPoint, DPoint3d acceptPoint)
        {
            double sideOffset   = railParameters.sideOffset;
            double zOffset      = railParameters.zOffset;
            bool placeHorizontal = railParameters.placeHorizontal;

            //----------------------------------------
            //  Move cell to desired location.
            //----------------------------------------
            DVector3d distVector = DPoint3d.Subtract(acceptPoint, cellPoint);
            DTransform3d trans = DTransform3d.FromTranslation(distVector);
            TransformInfo tf = new TransformInfo(trans);
            // Translating by acceptPoint minus the snap origin puts the cell's origin on the end
            // point.
            cellElement.ApplyTransform(tf);

            DVector3d tangent = CurveUtils.GetTangentAtPoint(acceptPoint, selectedCurve);

            DVector3d tangentXY = tangent;
            // Dropping Z gives the plan direction, so the angle between tangent and tangentXY is
            // the curve's slope.
            tangentXY.Z = 0.0;
            Angle angleZ = new Angle();
            // With placeHorizontal set, angleZ stays zero and the cell keeps a level placement.
            if (!placeHorizontal)
            {
                angleZ = tangent.AngleTo(tangentXY);
                // By the right-hand rule, a positive turn about Y tilts the X axis downward.
                // Example: tangent (1,0,0.1) gives about 5.71 degrees, and since Z > 0 it becomes
                // -5.71, tilting the cell up along the rising curve.
                angleZ = (tangent.Z < 0.0) ? angleZ : -angleZ;
            }
            System.Diagnostics.Debug.Print("angleZ:" + angleZ.Degrees.ToString());

            Angle angleXY = tangent.AngleXY;
            System.Diagnostics.Debug.Print("angleXY:" + angleXY.Degrees.ToString());

            //----------------------------------------
            //  Rotate cell to be place at designated location.
            //----------------------------------------

            DMatrix3d orientation;
            cellElement.GetOrientation(out orientation);
            DMatrix3d orientationInv;
            // Applying the inverse of the cell's own orientation about acceptPoint cancels any
            // existing rotation, so the following rotations start from an unrotated cell.
            orientation.TryInvert(out orientationInv);

            trans = DTransform3d.FromMatrixAndFixedPoint(orientationInv, acceptPoint);
            tf = new TransformInfo(trans);
            cellElement.ApplyTransform(tf);

            // Offset cell as requested by user.
            //
            cellElement = OffsetElement(cellElement, acceptPoint,
                new DPoint3d(0, 0, zOffset),
                angleXY,
                angleZ) as CellHeaderElement;

            // Fetches the element currently in the model from the cell's element reference, so
            // ReplaceInModel overwrites the original instead of adding a copy.
            Element element = Element.GetFromElementRef(cellElement.GetNativeElementRef());
            cellElement.ReplaceInModel(element);
        }


        void CreateSymbologyTemplate()
        {
            ElementPropertiesSetter propSetter = new ElementPropertiesSetter();
            propSetter.SetChangeEntireElement(true);

            // Markers go on the active level with colour 0 and weight 0; the line style is set to
            // follow the level.
            int levelId = Settings.ActiveLevelId;
            propSetter.SetLevel(levelId);
            propSetter.SetColor(0);
            propSetter.SetWeight(0);

            // Create template element
            templateElement = new LineElement(DgnHelper.GetActiveModel(), null, new DSegment3d(0, 0, 0, 0));
            ElementPropertiesGetter elGetter = new ElementPropertiesGetter(templateElement);
            propSetter.SetLinestyle((int)SymbologyValue.StyleByLevel, elGetter.LineStyle);
            propSetter.Apply(templateElement);
        }

        //----------------------------------------------------------------------
        //  GetOffsetVector
        //----------------------------------------------------------------------
        public DVector3d GetOffsetVector(DVector3d tangent, double length, double zValue)
        {
            // Scales the tangent to the given length, then replaces Z. Example: tangent (3,4,0)
            // with length 10 and zValue 2 gives (6,8,2).
            DVector3d distance = tangent;
            distance.NormalizeInPlace(); // To unit vecotor
            distance.ScaleInPlace(length);
            distance.Z = zValue;
            return distance;
        }

        //----------------------------------------------------------------------
        //  OffsetElement
        //
        //  Move element to new location.
        //
        //  The element is first rotated around the Y axis by angleZ,
        //  and then around the vertical axis by angleXY. After that it is moved
        //  by offsetPointVec, if that vector is not zero.

        //----------------------------------------------------------------------
        public Element OffsetElement(Element element, DPoint3d referencePoint, DPoint3d offsetPointVec, 
                                    Angle angleXY, Angle angleZ)
        {
            // Both rotations use referencePoint as the fixed point, so that point stays put while
            // the element turns around it; the slope turn comes before the plan turn.
            DMatrix3d orientation = DMatrix3d.Rotation(1, angleZ);
            DTransform3d trans = DTransform3d.FromMatrixAndFixedPoint(orientation, referencePoint);
            TransformInfo tf = new TransformInfo(trans);
            element.ApplyTransform(tf);

            orientation = DMatrix3d.Rotation(2, angleXY);
            trans = DTransform3d.FromMatrixAndFixedPoint(orientation, referencePoint);
            tf = new TransformInfo(trans);
            element.ApplyTransform(tf);

            // A zero vector skips the translation; the element passed in is changed and returned
            // as it is.
            if (offsetPointVec.Magnitude > 0)
            {
                trans = DTransform3d.FromTranslation(offsetPointVec);
                tf = new TransformInfo(trans);
                element.ApplyTransform(tf);
            }
            return element;
        }


        /// <summary>
        /// Example: snap origin (10,5,3) with closest curve point (10,2,1) gives sideOffset 3 and
        /// zOffset 2.
        /// </summary>
        private void CalculateParameters(CellHeaderElement cellElement, CurveVector curve)
        {
            DPoint3d cellPoint;

            // The origin is read again from the element instead of the cellPoint field, so the
            // values match the element passed in.
            cellElement.GetSnapOrigin(out cellPoint);
            CurveLocationDetail clRail = curve.ClosestPointBoundedXY(cellPoint);

            railParameters.cellName = cellElement.CellName;
            railParameters.sideOffset = clRail.Point.DistanceXY(cellPoint);
            railParameters.zOffset = cellPoint.Z - clRail.Point.Z;
        }
    }
}
