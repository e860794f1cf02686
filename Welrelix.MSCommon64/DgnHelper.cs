/*
 * Static helpers over the MicroStation .NET and COM APIs: coordinate conversion between master
 * units and UORs, element transforms, configuration variables, model, attachment and level lookup,
 * view control, fence queries, text and cell creation, color parsing and element templates. Most
 * conversion helpers read the active model's ModelInfo on every call, so their results follow
 * whichever model is active at that moment. Cell creation and non-active view ranges go through
 * the COM object model, which works in master units, so those paths convert to or from UORs. Many
 * methods report problems through ShowMessage and return null, false or an empty result instead of
 * throwing.
 */
#region Using directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;

using Bentley.GeometryNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.XDataTree;
using Bentley.MstnPlatformNET;
using Bentley.Internal.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.XDataTree;

#endregion Using directives

namespace Welrelix.MSCommon64
{
    /// <summary>
    /// Holds no state of its own; every value comes from the session, the active file or model, or
    /// the arguments.
    /// </summary>
    public static class DgnHelper
    {
        /// <summary>
        /// Native redraw entry point in ustation.dll, called by RedrawView with a 1-based or active
        /// view number.
        /// </summary>
        [DllImport("ustation.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl, EntryPoint = "mdlView_updateSingle")]
        private static extern uint mdlView_updateSingle(int viewNumber);

        /// <summary>
        /// Native entry point taking a native model reference pointer and returning a status value.
        /// </summary>
        [DllImport("ustation.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        internal extern static StatusInt mdlModelRef_activateAndDisplay(IntPtr newModelRef);

        /// <summary>
        /// Get global X coordinate for MU
        /// </summary>
        /// <param name="mux"></param>
        /// <returns></returns>
        public static double MU2UOR_X(double mux)
        {
            // Scales by UorPerMaster and then shifts by the global origin. With UorPerMaster 10000
            // and GlobalOrigin.X 5000, an input of 2.5 gives 2.5 * 10000 + 5000 = 30000; UOR2MU_X
            // undoes it.
            return mux * DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster + DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.X;

        }

        /// <summary>
        /// Get global Y coordinate for MU
        /// </summary>
        /// <param name="muy"></param>
        /// <returns></returns>
        public static double MU2UOR_Y(double muy)
        {
            // Same formula as MU2UOR_X on the Y axis, using GlobalOrigin.Y.
            return muy * DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster + DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.Y;
        }

        /// <summary>
        /// Pure scaling with no origin shift, so it suits lengths and distances rather than
        /// positions: 0.5 master units at 10000 UOR per master unit gives 5000.
        /// </summary>
        public static double MU2UOR(double mu)
        {
            return mu * DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
        }

        /// <summary>
        /// Z is scaled and then shifted by GlobalOrigin.Z, so all three axes follow the same rule
        /// as ToUor.
        /// </summary>
        public static DPoint3d MU2UOR(DPoint3d muPnt)
        {
            return new DPoint3d(MU2UOR_X(muPnt.X),MU2UOR_Y(muPnt.Y),MU2UOR(muPnt.Z) + DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.Z);
        }

        /// <summary>
        /// Converts an element's geometry from master units to UORs of the given model, not
        /// necessarily the active one; a null element is left untouched.
        /// </summary>
        public static void MU2UOR(ref Bentley.DgnPlatformNET.Elements.Element ele, DgnModel model, bool useGlobalOrigin = true)
        {
            if (ele == null)
            {
                return;
            }

            var modinfo = model.GetModelInfo();
            double scale = modinfo.UorPerMaster;

            // The translation part of the transform; with useGlobalOrigin false the conversion
            // becomes pure scaling.
            DPoint3d origo = modinfo.GlobalOrigin;
            if (!useGlobalOrigin)
            {
                origo = new DPoint3d(0, 0, 0);
            }

            // Row-major 3x4 affine transform: uniform scale on the diagonal and the origin in the
            // last column, so a point p maps to p * scale + origo.
            var matrix = new DTransform3d(scale, 0.0, 0.0, origo.X,
                                                      0.0, scale, 0.0, origo.Y,
                                                      0.0, 0.0, scale, origo.Z);

            var xf = new TransformInfo(matrix);

            ele.ApplyTransform(xf);
        }

        /// <summary>
        /// Inverse of the element overload of MU2UOR for the same model and origin choice, so a
        /// round trip restores the geometry.
        /// </summary>
        public static void UOR2MU(ref Bentley.DgnPlatformNET.Elements.Element ele, DgnModel model, bool useGlobalOrigin = true)
        {
            if (ele == null)
            {
                return;
            }


            var modinfo = model.GetModelInfo();
            double scale = modinfo.UorPerMaster;
            DPoint3d origo = modinfo.GlobalOrigin;
            if (!useGlobalOrigin)
            {
                origo = new DPoint3d(0, 0, 0);
            }
            // Built exactly as in MU2UOR so that its inverse maps p to (p - origo) / scale.
            var matrix = new DTransform3d(scale, 0.0, 0.0, origo.X,
                                                     0.0, scale, 0.0, origo.Y,
                                                     0.0, 0.0, scale, origo.Z);
            DTransform3d inverse;
            matrix.TryInvert(out inverse);
            var xf = new TransformInfo(inverse);

            ele.ApplyTransform(xf);
        }

        public static double UOR2MU_X(double uorx)
        {
            // Inverse of MU2UOR_X: (30000 - 5000) / 10000 = 2.5 with the numbers used there. A
            // zero UorPerMaster would divide by zero.
            return (uorx - DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.X) / DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
        }

        public static double UOR2MU_Y(double uory)
        {
            return (uory - DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.Y) / DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
        }

        /// <summary>
        /// Scaling only, with no origin shift; the counterpart of MU2UOR(double) for lengths.
        /// </summary>
        public static double UOR2MU(double uor)
        {
            return uor / DgnHelper.GetActiveModel().GetModelInfo().UorPerMaster;
        }

        public static DPoint3d UOR2MU(DPoint3d uorPnt)
        {
            // Z has the origin removed before scaling, which mirrors MU2UOR(DPoint3d).
            return new DPoint3d(UOR2MU_X(uorPnt.X), UOR2MU_Y(uorPnt.Y), UOR2MU(uorPnt.Z - DgnHelper.GetActiveModel().GetModelInfo().GlobalOrigin.Z));
        }

        /// <summary>
        /// Gives the same result as UOR2MU(DPoint3d) but reads ModelInfo once instead of once per
        /// axis.
        /// </summary>
        public static DPoint3d FromUor(DPoint3d p)
        {
            var info = DgnHelper.GetActiveModel().GetModelInfo();
            var scale = info.UorPerMaster;
            var origo = info.GlobalOrigin;

            return new DPoint3d(
                (p.X - origo.X) / scale,
                (p.Y - origo.Y) / scale,
                (p.Z - origo.Z) / scale);
        }

        /// <summary>
        /// Gives the same result as MU2UOR(DPoint3d) with a single ModelInfo read; inverse of
        /// FromUor.
        /// </summary>
        public static DPoint3d ToUor(DPoint3d p)
        {
            var info = DgnHelper.GetActiveModel().GetModelInfo();
            var scale = info.UorPerMaster;
            var origo = info.GlobalOrigin;

            return new DPoint3d(
                p.X * scale + origo.X,
                p.Y * scale + origo.Y,
                p.Z * scale + origo.Z);
        }
        /// <summary>
        /// apply a transformation to a Bentley.DgnPlatformNET.Element so that it will draw correctly in the current model
        /// </summary>
        /// <remarks>
        /// Element SetLocation/GetLocation works in master unit of source model, then
        /// transform to UOR by element.DgnModel.GetMasterUnits
        /// Element SetRange/GetRange works in UOR of source model
        /// Element ApplyTransform works in UOR of source model
        /// All geometry modification methods intended for UOR of source model
        /// </remarks>
        /// <param name="element">element to transform</param>
        /// <returns>Always false</returns>
        public static bool TransformElementToActive(ref Element element, bool useGlobalOrigin = true)
        {
            // The element's own model supplies the source units, and the active model supplies the
            // target units.
            ModelInfo mdlInfo = element.DgnModel.GetModelInfo();
            ModelInfo mdlInfoActive = Session.Instance.GetActiveDgnModel().GetModelInfo();

            // Ratio of the two UOR resolutions: a source with 1000 UOR per master unit and an
            // active model with 10000 give a factor of 10.
            double scale = mdlInfoActive.UorPerMaster / mdlInfo.UorPerMaster;
            // Offset between the two global origins, added after scaling; setting useGlobalOrigin
            // to false leaves only the scale.
            DPoint3d trans = DPoint3d.Subtract(mdlInfoActive.GlobalOrigin, mdlInfo.GlobalOrigin);
            if(!useGlobalOrigin)
            {
                trans = new DPoint3d(0, 0, 0);
            }

            DTransform3d matrix = new DTransform3d(scale, 0.0, 0.0, trans.X,
                                                   0.0, scale, 0.0, trans.Y,
                                                   0.0, 0.0, scale, trans.Z);

            var xf = new TransformInfo(matrix);
            element.ApplyTransform(xf);
            // The method returns false in every case, so callers cannot learn from the result
            // whether the transform took effect.
            return false;
        }

        public static double DegreesToRadians(double deg)
        {
            return Angle.DegreesToRadians(deg);
        }

        public static double RadiansToDegrees(double rad)
        {
            return Angle.RadiansToDegrees(rad);
        }

        /// <summary>
        /// Builds a pair of transforms for a local frame at origoPoint whose axis follows
        /// unitVector, with the second in-plane axis at 90 degrees counterclockwise in XY.
        /// </summary>
        public static void MakeTransform(DPoint3d origoPoint,
                                         DVector3d unitVector, 
                                         ref DTransform3d _localToWorld, ref DTransform3d _worldToLocal)
        {

            try
            {
                DVector3d axisVector = unitVector;
                DVector3d unitPerpendicular = unitVector.Rotate90CCWXY();

                double error;
                // Both outputs are written by this call; the computed error value and the success
                // flag are not passed back to the caller.
                DTransform3d.TryZProjectionWithInverse(origoPoint, axisVector, unitPerpendicular, out _localToWorld, out _worldToLocal, out error);
            }
            catch (Exception ex)
            {
                ShowMessage(OutputMessagePriority.Error, "MakeTransform: " + ex.Message);
            }
        }

        public static double DistanceBetweenPoints(DPoint3d p1, DPoint3d p2)
        {
            // Length of the segment between the points, which is the straight 3D distance in
            // whatever units the points use.
            DSegment3d seg = new DSegment3d(p1, p2);
            return seg.Length;
        }

        public static bool IsCfgVariableDefined(string var)
        {
            return ConfigurationManager.IsVariableDefined(var);
        }

        /// <summary>
        /// With expandVariable true the argument is treated as text containing embedded variables
        /// and expanded, not looked up as a single variable name.
        /// </summary>
        public static string GetCfgVariable(string var, bool expandVariable = false)
        {

            if (expandVariable)
            {
                return Session.ExpandEmbeddedVariables(var);
            }
            
            return ConfigurationManager.GetVariable(var);
        }

        public static void AddConfigurationVariable(string cfgVariable, string value, bool addToConfig = false)
        {
            // A null or empty name is ignored. The value is defined through ConfigurationManager,
            // and the addToConfig flag does not change what is done here.
            if (string.IsNullOrEmpty(cfgVariable) == false)
            {
                ConfigurationManager.DefineVariable(cfgVariable, value);
            }
        }

        public static string GetDesignFilename()
        {
            // Returns the file name with its extension but without its directory.
            return Path.GetFileName(Session.Instance.GetActiveDgnFile().GetFileName());
        }

        public static DgnFile GetActiveDesignFile()
        {
            return Session.Instance.GetActiveDgnFile();
        }

        public static DgnModel GetActiveModel()
        {
            return Session.Instance.GetActiveDgnModel();
        }

        public static Bentley.Interop.MicroStationDGN.Element COMElementFromDgnNET(Bentley.DgnPlatformNET.Elements.Element element)
        {
            // Looks the element up by its 64-bit id in the active design file through COM, so the
            // element must already be in that file.
            return Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp.ActiveDesignFile.GetElementByID64((long)element.ElementId);
        }

        public static Bentley.DgnPlatformNET.Elements.Element DgnNETElementFromCOM(Bentley.Interop.MicroStationDGN.Element comElement)
        {
            // Only the active model is searched, so a COM element from another model or an
            // attachment is not found this way.
            Bentley.DgnPlatformNET.ElementId elementId = (Bentley.DgnPlatformNET.ElementId)comElement.ID64;
            return DgnHelper.GetActiveModel().FindElementById(elementId);
        }

        /// <summary>
        /// Output goes to whatever model is currently active.
        /// </summary>
        public static Bentley.DgnPlatformNET.DgnModel GetOutputModel()
        {
            return DgnHelper.GetActiveModel();

        }

        public static bool OpenModel(string modelName)
        {
            // Sends a single key-in line: a reference exchange to the named model, followed by a
            // data point key-in. The method returns true whether or not the exchange succeeded.
            DgnHelper.RunKeyinCommand("REFERENCE EXCHANGE " + modelName + ";point ab");
            return true;
        }

        public static ArrayList GetModelList()
        {
            ArrayList modelNames = new ArrayList();
            foreach (ModelIndex modInx in Session.Instance.GetActiveDgnFile().GetModelIndexCollection())
            {
                // Only models of type Normal are listed; other model types in the file are
                // skipped.
                if (modInx.ModelType == DgnModelType.Normal)
                {
                    modelNames.Add(modInx.Name);
                }
            }
            return modelNames;
        }

        public static DgnModel ModelExists(string modelName)
        {
            DgnModel model = null;

            try
            {
                ModelId modId = Session.Instance.GetActiveDgnFile().FindModelIdByName(modelName);
                // A negative id means no model with this name exists in the active file.
                if ((int)modId >= 0)
                {
                    // Only returns a model that is already loaded; an existing model that is not
                    // loaded gives null.
                    model = Session.Instance.GetActiveDgnFile().FindLoadedModelById(modId);
                }

                return model;

            }
            catch
            {
                return null;
            }

        }


        /// <summary>
        /// Case-insensitive match, using the current culture, against the active model's
        /// attachments; the first match wins and null means none matched.
        /// </summary>
        public static DgnAttachment GetAttachmentFromLogical(string logicalName)
        {
            foreach (DgnAttachment attachment in Session.Instance.GetActiveDgnModel().GetDgnAttachments())
            {
                if (attachment.LogicalName.Equals(logicalName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return attachment;
                }
            }
            return null;
        }


        /// <summary>
        /// Attaches the named model of fileName to the active model under a logical name equal to
        /// modelName, replacing any existing attachment with that logical name.
        /// </summary>
        public static bool AttachModel(string fileName, string modelName, bool createLevel)
        {
            bool bOK = false;
            string logicalName = string.Empty;
            string description = "FDO model reference";

            DgnModel outputModel = DgnHelper.GetActiveModel();
            // Re-resolves the active model by name through ModelExists, so a model that is not
            // found as a loaded model stops the attach before any change.
            if ((outputModel = ModelExists(outputModel.ModelName)) == null)
            {
                return false;
            }

            try
            {
                logicalName = modelName;
                string part = null;
                DgnDocumentMoniker moniker = DgnDocumentMoniker.CreateFromFileName(fileName, part);
                DgnAttachmentLoadOptions loadOptions = new DgnAttachmentLoadOptions(true, true, false);

                // The lookup runs on the active model's attachments, so removing a match and then
                // reloading keeps the logical name unique after the new attachment is created.
                DgnAttachment att = DgnHelper.GetAttachmentFromLogical(logicalName);
                if (att != null)
                {
                    outputModel.DeleteDgnAttachment(att);
                    outputModel.ReadAndLoadDgnAttachments(loadOptions);
                }

                // The new attachment is configured, locked for locate and snap, and written only
                // if creation returned an object; otherwise bOK stays false.
                att = outputModel.CreateDgnAttachment(moniker, modelName);
                if (att != null)
                {
                    att.LogicalName = logicalName;
                    att.AttachDescription = description;
                    att.SetLocateLock(true);
                    att.SetSnapLock(true);
                    att.WriteToModel(false);
                    bOK = true;
                }
                else
                {
                    DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachModel: Cannot create attachment for output model");
                }

            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "AttachModel: " + ex.Message);
                return false;
            }
            return bOK;
        }


        /// <summary>
        /// Locate level by name, first in active file, then in all loaded DgnLibs.
        /// If found in a DgnLib, then copy this level to the active file.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static LevelHandle GetLevelByName(string name)
        {
            // Search order: active file, then DgnLibs found through configuration paths excluding
            // asset libraries, and finally creation of a new level in the active file.
            DgnFile file = GetActiveDesignFile();
            FileLevelCache cache = file.GetLevelCache();

            LevelHandle lvl = cache.GetLevelByName(name);

            if (lvl != null && lvl.Status == LevelCacheErrorCode.Success)
            {
                return lvl;
            }

            try
            {
                // The first library that holds a level with this name wins; later libraries are
                // not searched.
                foreach (DgnFile reference in new DgnLibIterator(DgnLibSelector.SearchConfigPaths | DgnLibSelector.ExcludeAssetLibraries))
                {
                    cache = reference.GetLevelCache();
                    lvl = cache.GetLevelByName(name);
                    if (lvl != null && lvl.Status == LevelCacheErrorCode.Success)
                    {
                        // need to copy the level to our file:
                        // copying a level between two files is done with the file cache's
                        // CopyLevel method, followed by its Write method

                        lvl = GetActiveDesignFile().GetLevelCache().CopyLevel(lvl, true);
                        // The handle returned by CopyLevel is returned even after this message, so
                        // callers should check IsValid and Status.
                        if (!lvl.IsValid || lvl.Status != LevelCacheErrorCode.Success)
                        {
                            ShowMessage(OutputMessagePriority.Error, "Cannot copy level [" + name + "] from dgnlib " + reference.GetFileName());
                        }

                        cache = GetActiveDesignFile().GetLevelCache();
                        // Writes the active file's level cache so that the copied level is
                        // persisted in that file.
                        cache.Write();

                        return lvl; // success!!!
                    }
                }

                // not found anywhere
                // we need to create the Level

                cache = GetActiveDesignFile().GetLevelCache();
                // If creation returns null, lvl still holds the last failed lookup handle, which
                // is what the method returns.
                if (cache.CreateLevel(name) != null)
                {
                    // we have to call Write at this point before we can use the name to retrieve the cache level below

                    cache.Write();

                    // Looked up again by name because the level can only be found this way after
                    // the cache has been written.
                    lvl = cache.GetLevelByName(name);
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "GetLevelByName: " + ex.Message);
            }
            return lvl;
        }

        /// <summary>
        /// With an alert requested, the message is sent twice: once with details and no alert, then
        /// again with the alert and no details.
        /// </summary>
        public static void ShowMessage(OutputMessagePriority priority, string message, string details = "", OutputMessageAlert alert = OutputMessageAlert.None)
        {
            if (alert != OutputMessageAlert.None)
            {
                Bentley.DgnPlatformNET.NotificationManager.OutputMessage(new Bentley.DgnPlatformNET.NotifyMessageDetails(priority, message, details, NotifyTextAttributes.None, OutputMessageAlert.None));
                details = null;
            }
            Bentley.DgnPlatformNET.NotificationManager.OutputMessage(new Bentley.DgnPlatformNET.NotifyMessageDetails(priority, message, details, NotifyTextAttributes.None, alert));
        }

        /// <summary>
        /// Execute a Keyin command
        /// </summary>
        /// <param name="keyin"></param>
        public static void RunKeyinCommand(string keyin)
        {
            // Queued through the session exactly as typed, so the caller must supply a complete
            // key-in string.
            Bentley.MstnPlatformNET.Session.Instance.Keyin(keyin);
        }

        /// <summary>
        /// A view number of 0 selects the active viewport; any other value is passed unchanged to
        /// the native redraw.
        /// </summary>
        public static void RedrawView(int viewNr)
        {
            viewNr = viewNr == 0 ? Bentley.MstnPlatformNET.Session.GetActiveViewport().ViewNumber : viewNr;
            mdlView_updateSingle(viewNr);
        }

        /// <summary>
        /// Returns the view's lower-left and upper-right XY corners in master units through the ref
        /// parameters.
        /// </summary>
        public static void GetViewRange(int viewNumber, ref double lowX, ref double lowY, ref double highX, ref double highY)
        {
            ViewInformation viewInfo = null;
            if (viewNumber == 0)
            {
                viewInfo = Session.GetActiveViewport().GetViewInformation();
                // Origin and Delta are read in UORs; the high corner is the origin plus the delta
                // in X and Y, and Z is not used.
                DPoint3d low = new DPoint3d(viewInfo.Origin);

                DPoint3d high = new DPoint3d(viewInfo.Origin);
                high.X += viewInfo.Delta.X;
                high.Y += viewInfo.Delta.Y;

                // Converted with the active model's scale and global origin, so all four values
                // come out in master units.
                lowX = DgnHelper.UOR2MU_X(low.X);
                lowY = DgnHelper.UOR2MU_Y(low.Y);
                highX = DgnHelper.UOR2MU_X(high.X);
                highY = DgnHelper.UOR2MU_Y(high.Y);
            }
            else
            {
                // another view, through COM (master units)
                var view = Utilities.ComApp.ActiveDesignFile.Views[viewNumber];
                // The COM view already reports master units, so origin plus extents gives the
                // corners with no conversion.
                var origin = view.Origin;
                var extents = view.Extents;
                lowX = origin.X;
                lowY = origin.Y;
                highX = origin.X + extents.X;
                highY = origin.Y + extents.Y;
            }

        }


        /// <summary>
        /// Get master fence points (in global UOR)
        /// </summary>
        /// <returns></returns>
        public static DPoint3d[] GetFencePoints()
        {
            // An empty array is the result when no fence is active.
            DPoint3d[] pnts = new DPoint3d[0];
            if (FenceManager.IsFenceActive == false)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "GetFencePoints(): No fence defined");
                return pnts;
            }

            // is fence is defined by an element?
            if (FenceManager.IsDefinedByElem)
            {
                // get defining element and serialiaze it to get fence points
                Element ele = FenceManager.GetFenceElement();
                // The fence element is turned into a curve vector and each of its primitives is
                // tested for a line string.
                CurveVector curveVector = CurvePathQuery.ElementToCurveVector(ele);
                foreach (var primitive in curveVector)
                {
                    List<DPoint3d> points = new List<DPoint3d>();
                    if (primitive.TryGetLineString(points))
                    {
                        // Each primitive that yields a line string replaces the array, so with
                        // several such primitives the last one's points are returned.
                        pnts = new DPoint3d[points.Count];
                        for (int i = 0; i < points.Count; i++)
                        {
                            pnts[i] = points[i];
                        }
                    }
                }
            }
            else // normal block
            {
                // A block or shape fence supplies its points directly.
                pnts = FenceManager.GetFencePoints();
            }

            return pnts;
        }


        /// <summary>
        /// Same as GetFencePoints(), but cast result to DRange3d
        /// </summary>
        /// <returns></returns>
        public static DRange3d GetFencePointsAsRange(bool returnMU)
        {
            DPoint3d[] pp = DgnHelper.GetFencePoints();

            // Starts from extreme values so the first point sets all four bounds. With no fence
            // points the range stays inverted, with low at Double.MaxValue and high at
            // Double.MinValue.
            double minX = Double.MaxValue;
            double minY = Double.MaxValue;
            double maxX = Double.MinValue;
            double maxY = Double.MinValue;

            foreach (DPoint3d p in pp)
            {
                minX = p.X < minX ? p.X : minX;
                minY = p.Y < minY ? p.Y : minY;
                maxX = p.X > maxX ? p.X : maxX;
                maxY = p.Y > maxY ? p.Y : maxY;
            }

            DRange3d rng = new DRange3d();
            // The corners are built with Z = 0. Through FromUor that Z becomes -GlobalOrigin.Z /
            // UorPerMaster, while the raw UOR range keeps Z at 0.
            if (returnMU)
            {
                rng.Low = DgnHelper.FromUor(new DPoint3d(minX, minY));
                rng.High = DgnHelper.FromUor(new DPoint3d(maxX, maxY));
            }
            else
            {
                rng.Low = new DPoint3d(minX, minY);
                rng.High = new DPoint3d(maxX, maxY);
            }

            return rng;

        }

        public static Angle GetViewRotation(Viewport viewPort)
        {
            // Decomposes the view rotation into an axis and an angle; only the angle is returned,
            // so the axis and the sign convention it implies are lost.
            DMatrix3d rotMatrix = viewPort.GetRotation();

            Angle rotation = new Angle();
            DVector3d axis = new DVector3d();
            rotMatrix.ToAxisAndAngleOfRotation(out axis, out rotation);
            return rotation;
        }


        /// <summary>
        /// Center view on specific point
        /// </summary>
        /// <param name="centerPoint"></param>
        /// <param name="viewExtent"></param>
        /// <param name="viewPort"></param>
        public static void CenterView(DPoint3d centerPoint, double viewExtent, Viewport viewPort)
        {
            // View information is read before the zoom and then given a new geometry centered on
            // the point.
            ViewInformation viewInfo = viewPort.GetViewInformation();

            // A zoom factor of 1 keeps the size and only re-centers the view on centerPoint.
            viewPort.Zoom(centerPoint, 1, false);

            // Square extent of viewExtent in X and Y. The origin is the lower-left corner, half
            // the extent away from the center: a center of (100, 200) with extent 50 gives an
            // origin of (75, 175).
            DPoint3d newDelta = new DPoint3d(viewExtent, viewExtent, viewExtent);
            DPoint3d newOrigin = new DPoint3d(centerPoint.X - (newDelta.X / 2),
                                              centerPoint.Y - (newDelta.Y / 2),
                                              centerPoint.Z);

            // An identity rotation means the view ends up unrotated, looking straight down Z.
            viewInfo.SetGeometry(newOrigin, newDelta, DMatrix3d.Identity);

            DgnHelper.RedrawView(viewPort.ViewNumber);

        }

        /// <summary>
        /// Get the names of the available line styles
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetLineStyleList()
        {
            ArrayList stylesList = new ArrayList();

            // Names come from the system line style map, in the order that map returns its
            // entries.
            ReadOnlyCollection<LsMapEntry> styles = LsSystemMap.GetSystemMap().GetLsMapEntries();
            foreach (LsMapEntry style in styles)
            {
                stylesList.Add(style.StyleName);
            }
            return stylesList;
        }


        /// <summary>
        /// Get the names of the available text styles
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetTextStyleList()
        {
            ArrayList stylesList = new ArrayList();

            // style the active file
            var styles = DgnHelper.GetActiveDesignFile().GetTextStyles();
            // Active file styles are listed under their plain names.
            foreach (DgnTextStyle style in styles)
            {
                stylesList.Add(style.Name);
            }

            // now also search external libraries
            DgnLibIterator libs = new DgnLibIterator(DgnLibSelector.SearchConfigPaths);
            foreach (DgnFile libFile in libs)
            {
                styles = libFile.GetTextStyles();
                foreach (DgnTextStyle style in styles)
                {
                    // Library styles get a "*" prefix and are skipped if the name is already
                    // present, plain or starred. An active "Title" with a library holding "Title"
                    // and "Note" gives ["Title", "*Note"].
                    if (stylesList.Contains(style.Name) == false && stylesList.Contains("*" + style.Name) == false)
                    {
                        stylesList.Add("*" + style.Name);
                    }
                }
            }

            return stylesList;
        }

        public static DgnTextStyle GetTextStyleByName(string styleName)
        {
            // style the active file
            var styles = DgnHelper.GetActiveDesignFile().GetTextStyles();
            foreach (DgnTextStyle style in styles)
            {
                // Case-insensitive comparison by upper-casing both names; the active file is
                // searched before the libraries, and the first match wins.
                if (style.Name.ToUpper().Equals(styleName.ToUpper()))
                {
                    return style;
                }
            }

            // now also search external libraries
            DgnLibIterator libs = new DgnLibIterator(DgnLibSelector.SearchConfigPaths);
            foreach (DgnFile libFile in libs)
            {
                styles = libFile.GetTextStyles();
                foreach (DgnTextStyle style in styles)
                {
                    if (style.Name.ToUpper().Equals(styleName.ToUpper()))
                    {
                        return style;
                    }
                }
            }
            return null;
        }

        public static Bentley.DgnPlatformNET.TextBlock CreateTextBlock(string text, DPoint3d origin, Angle angle, string textStyleName)
        {
            // A missing style is reported and yields null instead of a text block.
            DgnTextStyle style = DgnHelper.GetTextStyleByName(textStyleName);
            if (style == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateTextBlock: Cannot find text style " + textStyleName);
                return null;
            }
            return CreateTextBlock(text, origin, angle, style);

        }

        public static Bentley.DgnPlatformNET.TextBlock CreateTextBlock(string text, DPoint3d origin, Angle angle, DgnTextStyle textStyle)
        {

            DgnModel model = Session.Instance.GetActiveDgnModel();

            // Block, paragraph and run properties all come from the same style and the active
            // model, so the text takes the style's font, size and spacing.
            TextBlockProperties txtBlockProps = new TextBlockProperties(textStyle, model);
            ParagraphProperties pProps = new ParagraphProperties(textStyle, model);
            RunProperties rProps = new RunProperties(textStyle, model);

            TextBlock tb = new TextBlock(txtBlockProps, pProps, rProps, model);
            if (tb != null)
            {

                tb.AppendText(text);
                tb.SetUserOrigin(origin);
                // Rotates the text about the world Z axis by angle, placing it in the XY plane.
                tb.SetOrientation(DMatrix3d.Rotation(DVector3d.UnitZ, angle));

            }
            else
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateTextBlock: Cannot create TextBlock");

            }

            return tb;
        }


        public static Element CreateTextElement(string text, DPoint3d origin, Angle angle, string textStyleName)
        {
            TextBlock tb = CreateTextBlock(text, origin, angle, textStyleName);

            // Returns null when the text block could not be built, for example when the style name
            // is unknown.
            return (tb == null) ? null : TextHandlerBase.CreateElement(null, tb);
        }


        /// <summary>
        /// point is in UORs and is converted to master units because the COM API places cells in
        /// master units. The default angle is zero radians.
        /// </summary>
        public static Bentley.DgnPlatformNET.Elements.Element CreateCOMCell(string cellName, DPoint3d point, Angle angle = default(Angle))
        {
            Bentley.Interop.MicroStationDGN.CellElement cell = null;
            Bentley.Interop.MicroStationDGN.Point3d origin = new Bentley.Interop.MicroStationDGN.Point3d();
            point = FromUor(point);

            origin.X = point.X;
            origin.Y = point.Y;
            origin.Z = point.Z;

            Bentley.Interop.MicroStationDGN.Point3d scale = new Bentley.Interop.MicroStationDGN.Point3d();
            scale.X = 1;
            scale.Y = 1;
            // Unit scale on every axis, so the cell is placed at its defined size.
            scale.Z = 1;

            Bentley.Interop.MicroStationDGN.Application app = Utilities.ComApp;
            // compute axis-angle matrix, rotate around Z-axis (2)
            try
            {
                Bentley.Interop.MicroStationDGN.Matrix3d matrix = app.Matrix3dFromAxisAndRotationAngle(2, angle.Radians);

                cell = app.CreateCellElement2(cellName, ref origin, ref scale, true, ref matrix);

                if (cell != null)
                {
                    // The cell is added to the active model first and then looked up by id as a
                    // .NET element; both steps depend on the active model.
                    app.ActiveModelReference.AddElement(cell);
                    return DgnNETElementFromCOM(cell);
                }

            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateCOMCell(" + cellName + "): " + ex.Message);
                return null;
            }
            // Reached when the COM call returns no cell; the caller gets null with no message.
            return null;
        }

        /// <summary>
        /// Put the cell on the level, with color, style and weight ByLevel
        /// </summary>
        public static void SetSymbology(ref CellHeaderElement element, LevelHandle level)
        {
            ElementPropertiesSetter setter = new ElementPropertiesSetter();
            // Applying to the entire element makes the settings reach the cell's components and
            // not only its header.
            setter.SetChangeEntireElement(true);
            setter.SetLevel((int)level.LevelId);
            // Color, line style and weight are all set to their ByLevel values, so the level
            // controls the display.
            setter.SetColor((uint)SymbologyValue.ColorByLevel);
            setter.SetLinestyle((int)SymbologyValue.StyleByLevel, null);
            setter.SetWeight((uint)SymbologyValue.WeightByLevel);
            setter.Apply(element);
        }

        /// <summary>
        /// The a System.Drawing.Color color to a string in HTML-format: #RRGGBB
        /// </summary>
        /// <param name="color"></param>
        public static string ColorToHexString(Color color)
        {
            // "{0:X}" gives no leading zero, so single digits are padded: R = 10 becomes "0A", and
            // (10, 255, 0) becomes "#0AFFFF00".
            string r = string.Format("{0:X}", color.R);
            string g = string.Format("{0:X}", color.G);
            string b = string.Format("{0:X}", color.B);
            if (r.Length == 1)
            {
                r = "0" + r;
            }
            if (g.Length == 1)
            {
                g = "0" + g;
            }
            if (b.Length == 1)
            {
                b = "0" + b;
            }
            return "#" + r + g + b;
        }

        /// <summary>
        /// Convert color string representing colorname, HTML-color or int32 to MU-long-color
        /// </summary>
        /// <param name="colorStr"></param>
        /// <returns></returns>
        public static uint GetRawColorFromString(string colorStr)
        {
            int iValue;
            // Lower-casing makes the "#" and "0x" prefix checks and color name lookups ignore
            // case.
            string htmlColorStr = colorStr.ToLower();
            bool isIndex = false;
            // Black is the fallback color when no branch produces a value.
            Color clr = Color.FromName("black");
            if ((!htmlColorStr.StartsWith("#")) &&
                (!htmlColorStr.StartsWith("0x")))
            {
                // Not hex value

                // try as a decimal integer value (i.e. MU long)
                if (!Int32.TryParse(htmlColorStr, out iValue))
                {
                    if (colorStr.StartsWith("idx:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // try as a color index value (=qvision Layer Color)
                        if (Int32.TryParse(colorStr.Substring(4), out iValue))
                        {
                            // The index travels in the alpha channel and is returned as is, so
                            // "idx:5" returns 5. Color.FromArgb only accepts 0 to 255 there and
                            // throws for values outside that range.
                            clr = Color.FromArgb(iValue, 0, 0, 0);
                            isIndex = true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Any text that is neither a number nor an "idx:" value is tried as a
                            // known color name such as "red".
                            clr = Color.FromName(htmlColorStr);
                        }
                        catch { }
                    }
                }
                else
                {
                    clr = Color.FromArgb(iValue);
                }
            }
            else
            {
                // Both "0x" and a leading "#" are removed, leaving only hex digits.
                string htmlColorValue = htmlColorStr.Replace("0x", string.Empty)
                                                    .TrimStart(new char[] { '#' });

                // Append alpha component if necessary.
                if (htmlColorValue.Length == 6)
                {
                    // Six digits are RGB only, so an opaque alpha is added: "#ff0000" becomes
                    // "ffff0000".
                    htmlColorValue = "FF" + htmlColorValue;
                }

                // Convert string (hex value) to int
                if (Int32.TryParse(htmlColorValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iValue))
                {
                    clr = Color.FromArgb(iValue);
                }
            }

            if (isIndex)
            {
                return clr.A;
            }
            // Every non-index result is mapped into the active model's color representation.
            return DgnHelper.GetRawColorFromSystemColor(clr);

        }

        public static ColorType GetColorTypeFromRawColor(uint color)
        {
            return ColorUtils.GetColorTypeFromRawColor(color, GetActiveModel());
        }

        /// <summary>
        /// The active model supplies the color context; the useIndex flag is not passed on.
        /// </summary>
        public static uint GetRawColorFromSystemColor(Color rgbColor, bool useIndex = true)
        {
            return ColorUtils.GetRawColorFromSystemColor(rgbColor, GetActiveModel());
        }

        public static Color GetSystemColorFromRawColor(uint rawColor)
        {
            return ColorUtils.GetSystemColorFromRawColor(rawColor, GetActiveModel());
        }

        public static TextElementJustification GetJustificationFromText(string just)
        {
            // Maps the "Center" vertical spellings to the enum's "Middle" names: "LeftCenter"
            // becomes "LeftMiddle".
            just = just.Equals("LeftCenter") ? "LeftMiddle" : just;
            just = just.Equals("CenterCenter") ? "CenterMiddle" : just;
            just = just.Equals("RightCenter") ? "RightMiddle" : just;

            // Enum.Parse is case-sensitive here and throws for any name that is not a member of
            // TextElementJustification.
            return (TextElementJustification)Enum.Parse(typeof(TextElementJustification), just);
        }

        /// <summary>
        /// Create a new BitMask that covers the element types specified
        /// </summary>
        /// <param name="elementTypes"></param>
        /// <returns></returns>
        public static BitMask CreateScanBitMask(Bentley.DgnPlatformNET.MSElementType[] elementTypes)
        {
            // Bits start cleared and only the listed types are set; a type value t sets bit t - 1.
            BitMask mask = new BitMask(false); // mask bit flags default to false

            UInt32 maxElementType = 0;
            for (int i = 0; i < elementTypes.Length; ++i)
            {
                UInt32 elementType = (UInt32)elementTypes[i];
                mask.SetBit(elementType - 1, true); // MSElementType.First == 1
                if (elementType > maxElementType)
                {
                    maxElementType = elementType;
                }
            }
            // Sizing example: types {1, 17} give a maximum of 17, so 18 bits, (18 + 7) / 8 = 3
            // bytes, 3 * 16 - 15 = 33, and a capacity of 34. An empty array gives a capacity of 2.
            UInt32 bitMaskSize = 1 + maxElementType;
            bitMaskSize = (bitMaskSize + 7) / 8; // number of bytes enough to cover element types range
            bitMaskSize = bitMaskSize * 16 - 15; // heuristic to cover all bit mask queries without reset caused by EnsureCapacity() inside Bentley.DgnPlatformNET.BitMaskArray.GetBit()
            mask.EnsureCapacity(bitMaskSize + 1);

            return mask;
        }

        /// <summary>
        /// Make a deep copy of element, in the source sense (does not copy other referenced elements)
        /// </summary>
        /// <param name="elementToCopy"></param>
        /// <returns></returns>
        public static Element Clone(ref Element elementToCopy)
        {
            Element elmCopy = null;
            // The native reference is captured before copying so the caller's Element can be
            // rebuilt from it afterwards.
            IntPtr original = elementToCopy.GetNativeElementRef();
            using (ElementCopyContext copyContext = new ElementCopyContext(Session.Instance.GetActiveDgnModelRef()))
            {
                // The copy is kept in memory and not written to a model. It gets new ids and
                // graphic groups, with annotation scaling disabled and dependents remapped.
                copyContext.WriteElements = false;
                copyContext.DisableAnnotationScaling = true;
                copyContext.PreserveElementIds = false;
                copyContext.AssignNewGraphicGroups = true;
                copyContext.ForceDependentsToRemap = true;

                elmCopy = copyContext.DoCopy(elementToCopy);
            }

            // is element was replaced during copying, then replace original object with one saved
            if (IntPtr.Zero != original)
            {
                // The caller's element is replaced with a fresh object for the same native
                // reference, which keeps it valid if the copy step replaced it.
                elementToCopy = Element.GetFromElementRef(original);
            }

            return elmCopy;
        }



        #region Element Templates

        public static bool ApplyElementTemplate(XDataTreeNode template, ref Element element, bool addTemplateReference)
        {
            // A null or non-displayable element fails this check before the null checks below, so
            // either returns false.
            if (element as DisplayableElement == null)
            {
                return false;
            }

            if (template == null || element == null)
            {
                return false;
            }

            bool ok;

            // A positive id marks an element already stored in a model; other ids are treated as
            // new, unwritten elements.
            if ((long)element.ElementId > 0)
            {
                // this is existing element - make a copy to work on and then replace original
                Element eleWork = Clone(ref element);
                ok = ElementTemplateMgr.ApplyTemplateDefaultsToElement(ref eleWork, template, addTemplateReference);
                if (ok)
                {
                    var replaceResult = eleWork.ReplaceInModel(element);
                    if (StatusInt.Success == replaceResult)
                    {
                        // On success the caller's reference now points to the element that
                        // replaced the original in the model.
                        element = eleWork;
                    }
                    else
                    {
                        ok = false;
                    }
                }
            }
            else
            {
                // this is a new element not yet written to model
                ok = ElementTemplateMgr.ApplyTemplateDefaultsToElement(ref element, template, addTemplateReference);
            }
            
            // True only when the template was applied and, for stored elements, the replacement in
            // the model also succeeded.
            return ok;
        }

        #endregion
    }
}
