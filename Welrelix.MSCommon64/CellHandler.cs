/*
 * Builds MicroStation cell elements in a target model from cell models stored in cell libraries.
 * At construction the handler fills a list of CellInformation entries, one per library cell or
 * only the one cell whose name is given, and each entry holds the loaded library model.
 * CreateCellElement finds an entry by name and builds a normal cell header: it clones the graphic
 * elements into the output model, converts units, then rotates, scales and moves the result. A
 * separate shared-cell routine creates a definition in the output model only when the active
 * design file has none of that name, then places an instance of it. Failures are reported through
 * DgnHelper.ShowMessage and show up to callers as a null result.
 */
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.DgnPlatformNET.UI;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace Welrelix.MSCommon64
{
    public class CellHandler
    {
        /// <summary>
        /// Describes one library cell together with its loaded model; the constructor sets
        /// IsAnnotation and CellExists to false and the shown loaders never change them.
        /// </summary>
        public class CellInformation
        {
            public string FileName { get; set; }

            public string Name { get; set; }

            public string Description { get; set; }

            public DgnModel Model { get; set; }

            public CellLibraryType Type { get; set; }

            public bool IsAnnotation { get; set; }

            public bool CellExists { get; set; }

            public Element CellElement { get; set; }

            public CellInformation(string name, string description, CellLibraryType type, string fileName,
                DgnModel model)
            {
                this.Name = name;
                this.Description = description;
                this.Model = model;
                this.Type = type;
                this.FileName = fileName;
                this.IsAnnotation = false;
                this.CellExists = false;
            }

            public override string ToString()
            {
                // With Name "A" and Description "B" this gives "A  [ B ]"; an empty description
                // gives just "A".
                return (this.Description.Length > 0) ? (this.Name + "  [ " + this.Description + " ]") : this.Name;
            }
        }

        /// <summary>
        /// Filled by the constructor and by any later LoadCellInfoByName call; lookups take the
        /// first entry whose name matches, so a later duplicate entry is never picked.
        /// </summary>
        private List<CellInformation> cellList;

        /// <summary>
        /// Target of every clone, cell header and shared-cell definition; its master unit is the
        /// unit that converted geometry is scaled to.
        /// </summary>
        private DgnModel outputModel;

        public CellHandler(DgnModel model, string cellName = null)
        {
            this.cellList = new List<CellInformation>();
            this.outputModel = model;
            // A null or empty name loads every cell from the libraries; a non-empty name loads at
            // most one entry.
            if (cellName != null && cellName.Length > 0)
                LoadCellInfoByName(cellName);
            else
                LoadCellInfo();
        }

        public CellHeaderElement CreateCellElement(string cellName, DPoint3d origin, double scale, Angle angle,
            string levelName)
        {
            CellHeaderElement elem = null;
            try
            {
                // The name match ignores case, so "Door" finds an entry named "DOOR".
                var cellInfoByName = GetCellInfoByName(cellName);
                if (cellInfoByName == null)
                {
                    DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "CreateCellElement: Cannot find cell <" + cellName + ">",
                        String.Empty, Bentley.DgnPlatformNET.OutputMessageAlert.None);
                    return null;
                }
                // An exception thrown here or inside the builder is caught, reported and leaves
                // the return value null.
                elem = GetNormalCellElement(cellInfoByName, origin, scale, angle, levelName);
            }
            catch (System.Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "CreateCellElement: " + ex.Message, String.Empty,
                    Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }

            return elem;
        }

        public List<CellInformation> GetCellList()
        {
            // Returns the handler's own list, so a caller that adds or removes entries changes
            // what CreateCellElement can find.
            return this.cellList;
        }

        private void LoadCellInfo()
        {
            // Unlike the by-name loader, annotation cells are not requested here.
            CellLibraryCollection cellLibraryCollection =
                new CellLibraryCollection(CellLibraryOptions.Cells | CellLibraryOptions.SharedCells);
            foreach (CellLibraryInfo cellLibraryInfo in cellLibraryCollection)
            {
                // Each library's model id is found by its name and loaded as a root model; the
                // load status from the out parameter is discarded.
                DgnModel model = cellLibraryInfo.File
                    .LoadRootModelById(out var _, cellLibraryInfo.File.FindModelIdByName(cellLibraryInfo.Name));
                this.cellList.Add(new CellInformation(cellLibraryInfo.Name, cellLibraryInfo.Description,
                    cellLibraryInfo.Type, cellLibraryInfo.File.GetFileName(), model));
            }
        }

        /// <summary>
        /// Public and additive: it searches libraries in collection order and each model index
        /// inside them, appends only the first case-insensitive name match and returns at once.
        /// When nothing matches, the list stays unchanged and no message is shown.
        /// </summary>
        public void LoadCellInfoByName(string cellName)
        {
            try
            {
                CellLibraryCollection cellLibraryCollection = new CellLibraryCollection(
                    CellLibraryOptions.Annotation | CellLibraryOptions.Cells | CellLibraryOptions.SharedCells);
                foreach (CellLibraryInfo cellLibraryInfo in cellLibraryCollection)
                {
                    ModelIndexCollection indexCollection =
                        cellLibraryInfo.File.GetModelIndexCollection();
                    string fileName = cellLibraryInfo.File.GetFileName();
                    foreach (ModelIndex modelIndex in indexCollection)
                    {
                        if(modelIndex.Name.Equals(cellName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            DgnModel model = cellLibraryInfo.File
                                .LoadRootModelById(out var _, modelIndex.Id);
                            // The type is stored as Unknown because a model index carries no
                            // library type, so the shared-cell path would not flag this cell as a
                            // point cell.
                            this.cellList.Add(new CellInformation(modelIndex.Name, modelIndex.Description,
                                CellLibraryType.Unknown, fileName, model));
                            return;
                        }
                    }
                }
            }
            catch(System.Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "LoadCellInfo: " + ex.Message, "", Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }

        }

        private CellInformation GetCellInfoByName(string name)
        {
            CellInformation cellInfo = null;
            foreach (CellInformation cell in this.cellList)
            {
                // Linear scan over the list; returns null when no entry matches.
                if (cell.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    cellInfo = cell;
                    break;
                }
            }

            return cellInfo;
        }

        private CellHeaderElement GetNormalCellElement(CellInformation cellInfo, DPoint3d origin, double userScale,
            Angle angle, string levelName)
        {
            List<Element> elementList = new List<Element>();
            CellHeaderElement result = null;
            // The level is looked up in the active design file; a null name skips the lookup, and
            // the result is only applied at the end.
            LevelHandle levelHandle =
                (levelName != null) ? DgnHelper.GetActiveDesignFile().GetLevelCache().GetLevelByName(levelName) : null;
            // Missing info or a missing model is reported and returns null before anything is
            // cloned.
            if (cellInfo?.Model == null)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error,
                    "GetNormalCellElement: Cellinfo does not contain a model. Returning null", "",
                    Bentley.DgnPlatformNET.OutputMessageAlert.None);
                return null;
            }

            try
            {
                UnitDefinition masterUnit = cellInfo.Model.GetModelInfo().GetMasterUnit();
                this.outputModel.GetModelInfo().GetMasterUnit().GetConversionFactorFrom(out double conversion,
                    masterUnit);
                // The conversion factor between the library model's master unit and the output
                // model's master unit becomes a uniform scale matrix, applied while the geometry
                // is in master units.
                DMatrix3d unitConversion = DMatrix3d.Scale(conversion);
                TransformInfo transform = new TransformInfo(new DTransform3d(unitConversion));
                // Only graphic elements are copied, so non-graphic entries in the cell model never
                // reach the header.
                foreach (Element element in cellInfo.Model.GetElements())
                {
                    if (element.IsGraphics)
                    {
                        Element copy = CellHandler.Clone(element, this.outputModel);
                        // Each copy is taken from the library's storage units into master units,
                        // scaled by the unit factor, then taken into the output model's storage
                        // units.
                        DgnHelper.UOR2MU(ref copy, cellInfo.Model, true);
                        copy.ApplyTransform(transform);
                        DgnHelper.MU2UOR(ref copy, this.outputModel, true);
                        elementList.Add(copy);
                    }
                }

                // The header is built at the origin with identity rotation, so its children keep
                // their coordinates relative to the library model's origin until the placement
                // transform moves them.
                DPoint3d localOrigin = DPoint3d.FromXYZ(0.0, 0.0, 0.0);
                result = new CellHeaderElement(this.outputModel, cellInfo.Name, localOrigin, DMatrix3d.Identity,
                    elementList);
                // Rotation is about axis index 2 (Z), with the user scale applied on top. For
                // example, angle 90°, scale 2 and origin (10,0,0) move a child point at (1,0,0) to
                // (0,1,0), then to (0,2,0), and finally to (10,2,0).
                DMatrix3d rotationAndScale = DMatrix3d.Rotation(2, angle);
                rotationAndScale.ScaleInPlace(userScale);
                DTransform3d placement =
                    DTransform3d.FromMatrixAndFixedPoint(rotationAndScale,
                        localOrigin);
                // The fixed point is the local origin, so the matrix alone adds no translation;
                // setting Translation is what puts the cell at the requested origin.
                placement.Translation = origin;
                TransformInfo transformInfo = new TransformInfo(placement);
                result.ApplyTransform(transformInfo);
                // Level symbology is applied only when the named level was found, and only after
                // placement.
                if (levelHandle != null)
                {
                    DgnHelper.SetSymbology(ref result, levelHandle);
                }
            }
            catch (System.Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "GetNormalCellElement: " + ex.Message,
                    string.Empty, Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }

            return result;
        }

        /// <summary>
        /// Reuses a shared-cell definition when one exists; otherwise it builds one from the
        /// library model, then returns a scaled instance.
        /// </summary>
        private Element GetSharedCellElement(CellInformation cellInfo, DPoint3d origin, double userScale)
        {
            List<Element> elementList = new List<Element>();
            SharedCellElement result = null;
            if (cellInfo?.Model == null)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error,
                    "Cell Info does not contain a model. Returning null", "",
                    Bentley.DgnPlatformNET.OutputMessageAlert.None);
                return null;
            }

            try
            {
                // An existing definition with this name is reused as it stands, so geometry from
                // the library model is converted only the first time.
                if (!CheckIfCellDefinitionExists(cellInfo.Name))
                {
                    UnitDefinition masterUnit = cellInfo.Model.GetModelInfo().GetMasterUnit();
                    this.outputModel.GetModelInfo().GetMasterUnit().GetConversionFactorFrom(out var conversion,
                        masterUnit);
                    DMatrix3d unitConversion = DMatrix3d.Scale(conversion);
                    TransformInfo transform = new TransformInfo(new DTransform3d(unitConversion));
                    IEnumerator<Element> enumerator = cellInfo.Model.GetElements().GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        Element current = enumerator.Current;
                        // This path filters differently from the normal-cell path: it skips
                        // elements whose type is MicroStation instead of keeping only graphic
                        // elements.
                        if (current.ElementType != MSElementType.MicroStation)
                        {
                            Element element = CellHandler.Clone(current, this.outputModel);
                            DgnHelper.UOR2MU(ref element, cellInfo.Model, false);
                            element.ApplyTransform(transform);
                            DgnHelper.MU2UOR(ref element, this.outputModel, false);
                            elementList.Add(element);
                        }
                    }

                    // The point-cell flag comes from the library type, and the annotation flag
                    // from the CellInformation entry.
                    CreateSharedCellDefinition(cellInfo.Name, cellInfo.Description,
                        cellInfo.Type == CellLibraryType.PointCells, cellInfo.IsAnnotation, elementList);
                }

                // The instance is created at the origin with identity rotation and unit scale.
                // Scaling about the origin keeps that point fixed, so with userScale 0.5 a child 4
                // units from the origin ends up 2 units away.
                result = GetElement(cellInfo.Name, origin, DMatrix3d.Identity);
                TransformInfo transformInfo = new TransformInfo(DTransform3d.FromMatrixAndFixedPoint(DMatrix3d.Scale(userScale), origin));
                result.ApplyTransform(transformInfo);
            }
            catch (System.Exception ex)
            {
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Error, "GetSharedCellElement: " + ex.Message,
                    String.Empty, Bentley.DgnPlatformNET.OutputMessageAlert.None);
            }

            return result;
        }

        private SharedCellElement GetElement(string cellName, DPoint3d origin, DMatrix3d rotation)
        {
            DPoint3d scale = DPoint3d.FromXYZ(1, 1, 1);
            SharedCellElement element = new SharedCellElement(this.outputModel, null, cellName, origin, rotation, scale);
            // Color, style and weight overrides are switched on for the instance.
            SharedCellOverrideFlags overrides = new SharedCellOverrideFlags { Color = true, Style = true, Weight = true };
            element.SharedCellOverrides = overrides;
            
            
            return element;
        }

        private static bool CheckIfCellDefinitionExists(string cellName)
        {
            bool result = false;
            // The found definition is disposed straight away; only whether it exists is returned.
            Element element = SharedCellQuery.FindDefinitionByName(cellName, DgnHelper.GetActiveDesignFile());
            if (element != null)
            {
                result = true;
                element.Dispose();
            }

            return result;
        }

        private void CreateSharedCellDefinition(string cellName, string cellDescription, bool isPointCell,
            bool isAnnotation, List<Element> elementList)
        {
            // The definition is created in the output model with its flags set before children are
            // added. AddChildComplete must finish the child list before AddToModel writes the
            // definition.
            SharedCellDefinitionElement sharedCellDefinitionElement =
                new SharedCellDefinitionElement(this.outputModel, cellName)
                {
                    IsAnnotation = isAnnotation,
                    IsPointCell = isPointCell
                };
            foreach (Element child in elementList)
            {
                sharedCellDefinitionElement.AddChildElement(child);
            }

            sharedCellDefinitionElement.AddChildComplete();
            sharedCellDefinitionElement.AddToModel();
        }

        /// <summary>
        /// Copies an element into the context of the given model without writing it; the caller
        /// receives an element that is not yet in the target model.
        /// </summary>
        public static Element Clone(Element elementToCopy, DgnModelRef outputModel)
        {
            Element result;
            using (ElementCopyContext copyContext = new ElementCopyContext(outputModel))
            {
                copyContext.WriteElements = false;
                // Annotation scaling is disabled so that only the explicit transforms applied by
                // the callers change the copy's size.
                copyContext.DisableAnnotationScaling = true;
                result = copyContext.DoCopy(elementToCopy);
            }

            return result;
        }
    }
}
