// Stand-in for MicroStation's Bentley.DgnPlatformNET (files, models, attachments, levels, views,
// styles, cell libraries, notifications, configuration). Called members only, doing plain real work
// on the stand-in's design files (see DesignFile.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt { Success = 0, Error = 32768 }
    public enum OutputMessagePriority { None, Error, Warning, Info, Debug }
    public enum OutputMessageAlert { None, Dialog, Balloon }
    public enum NotifyTextAttributes { None }
    public enum DgnModelType { Normal, Sheet, Drawing }
    public enum DgnFileFormatType { Current }
    public enum LevelCacheErrorCode { Success, CannotFindLevel }
    public enum SymbologyValue : uint { ColorByLevel = 0xffffffff, WeightByLevel = 0xffffffff, StyleByLevel = 0x7fffff00 }
    public enum DgnDrawMode { Normal, Erase, Hilite, TempDraw }
    public enum DrawPurpose { NotSpecified, Dynamics }
    public enum CellLibraryType { Unknown, Graphic, PointCells }
    public enum TextElementJustification { LeftTop, LeftMiddle, LeftBottom, CenterTop, CenterMiddle, CenterBottom, RightTop, RightMiddle, RightBottom }
    [Flags] public enum DgnLibSelector { SearchConfigPaths = 1, ExcludeAssetLibraries = 2 }
    [Flags] public enum CellLibraryOptions { Cells = 1, SharedCells = 2, Annotation = 4, FileNameInCAPS = 8, ExcludeCellTools = 16, ExcludeReferencedCells = 32 }
    public enum MSElementType
    {
        CellHeader = 2, Line = 3, LineString = 4, Shape = 6, Text = 17, ComplexString = 12, Arc = 16,
        BsplineCurve = 27, MicroStation = 66, SharedCell = 35, SharedCellDefinition = 34
    }

    public struct ElementId
    {
        readonly long v;
        ElementId(long v) { this.v = v; }
        public static explicit operator long(ElementId id) { return id.v; }
        public static explicit operator ElementId(long v) { return new ElementId(v); }
    }
    public struct LevelId
    {
        readonly int v;
        internal LevelId(int v) { this.v = v; }
        public static explicit operator int(LevelId id) { return id.v; }
    }
    public struct ModelId
    {
        readonly int v;
        internal ModelId(int v) { this.v = v; }
        public static explicit operator int(ModelId id) { return id.v; }
    }

    /// <summary>What the stand-in host shows and does; the host window listens to it.</summary>
    internal static class StandIn
    {
        public static DgnFile ActiveFile;
        public static DgnTool ActiveTool;
        public static Action<string> OnMessage = delegate { };
        public static Action<string> OnPrompt = delegate { };
        public static Func<string, bool> KeyinHandler = k => false;
        public static readonly Dictionary<string, string> Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string Variable(string name)
        {
            string v;
            return Variables.TryGetValue(name, out v) ? v : Environment.GetEnvironmentVariable(name);
        }

        /// <summary>The files named (';' between them) by a configuration variable, loaded once each.</summary>
        public static IEnumerable<DgnFile> FilesOf(string variable)
        {
            foreach (var p in (Variable(variable) ?? "").Split(new[] { ';', Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                DgnFile f;
                if (!libraries.TryGetValue(p, out f) && File.Exists(p)) libraries[p] = f = DgnFile.Load(p);
                if (f != null) yield return f;
            }
        }
        static readonly Dictionary<string, DgnFile> libraries = new Dictionary<string, DgnFile>();

        public static DgnModel ActiveModel { get { return ActiveFile.ActiveModel; } }
    }

    public static class NotificationManager
    {
        public static void OutputPrompt(string prompt) { StandIn.OnPrompt(prompt); }
        public static void OutputMessage(NotifyMessageDetails details) { StandIn.OnMessage(details.Brief); }
    }

    public class NotifyMessageDetails
    {
        internal string Brief;
        /// <summary>
        /// Priority, text attributes and alert are ignored in this stub, and only the brief text,
        /// with any detail in brackets, reaches the host. MicroStation uses priority and alert to
        /// decide how the message is shown.
        /// </summary>
        public NotifyMessageDetails(OutputMessagePriority priority, string brief, string detailed, NotifyTextAttributes attributes, OutputMessageAlert alert)
        {
            Brief = brief + (string.IsNullOrEmpty(detailed) ? "" : " (" + detailed + ")");
        }
    }

    public static class ConfigurationManager
    {
        public static bool IsVariableDefined(string name) { return StandIn.Variable(name) != null; }
        public static string GetVariable(string name) { return StandIn.Variable(name) ?? ""; }
        public static void DefineVariable(string name, string value) { StandIn.Variables[name] = value; }
    }

    public class ModelInfo
    {
        readonly DgnFile file;
        internal ModelInfo(DgnFile f) { file = f; }
        public double UorPerMaster { get { return file.Uor; } }
        public DPoint3d GlobalOrigin { get { return file.GlobalOrigin; } }
        public UnitDefinition GetMasterUnit() { return new UnitDefinition { Metres = file.MetresPerMaster }; }
    }

    public class UnitDefinition
    {
        internal double Metres;
        public StatusInt GetConversionFactorFrom(out double factor, UnitDefinition from)
        {
            factor = from.Metres / Metres;
            return StatusInt.Success;
        }
    }

    public class TransformInfo
    {
        internal DTransform3d Transform;
        public TransformInfo(DTransform3d t) { Transform = t; }
    }

    public class DgnFile
    {
        internal string FileName;
        internal double Uor = 1, MetresPerMaster = 1;
        internal DPoint3d GlobalOrigin;
        internal FileLevelCache Levels;
        internal List<Tuple<int, string>> LineStyles = new List<Tuple<int, string>>();
        internal List<DgnTextStyle> TextStyles = new List<DgnTextStyle>();
        internal Dictionary<int, System.Drawing.Color> Colors = new Dictionary<int, System.Drawing.Color>();
        internal List<XElement> Templates = new List<XElement>();
        internal List<DgnModel> Models = new List<DgnModel>();
        internal List<ViewData> Views = new List<ViewData>();
        internal string ActiveModelName;
        internal int ActiveView = 1, ActiveLevel = 1;
        internal XElement Fence;
        internal long NextId = 1;

        internal DgnModel ActiveModel { get { return Models.FirstOrDefault(m => m.ModelName == ActiveModelName) ?? Models.FirstOrDefault(); } }

        internal static DgnFile Load(string path)
        {
            var x = XElement.Load(path);
            var f = new DgnFile
            {
                FileName = Path.GetFullPath(path),
                Uor = x.Number("uor", 1),
                MetresPerMaster = x.Number("unit", 1),
                GlobalOrigin = x.Point("origin"),
                ActiveModelName = x.Text("activeModel", null),
                ActiveView = (int)x.Long("activeView", 1),
                ActiveLevel = (int)x.Long("activeLevel", 1),
                Fence = x.Element("fence"),
                Templates = x.Elements("template").ToList(),
            };
            f.Levels = FileLevelCache.FromXml(f, x);
            f.LineStyles = x.Elements("lineStyle").Select(e => Tuple.Create((int)e.Long("number"), e.Text("name"))).ToList();
            f.TextStyles = x.Elements("textStyle").Select(e => new DgnTextStyle { Name = e.Text("name") }).ToList();
            foreach (var c in x.Elements("color"))
            {
                var n = Xml.Numbers(c.Text("rgb"));
                f.Colors[(int)c.Long("index")] = System.Drawing.Color.FromArgb((int)n[0], (int)n[1], (int)n[2]);
            }
            f.Models = x.Elements("model").Select(m => DgnModel.FromXml(f, m)).ToList();
            f.Views = x.Elements("view").Select(ViewData.FromXml).ToList();
            if (f.Views.Count == 0) f.Views.Add(new ViewData { Number = 1 });
            f.NextId = 1 + f.Models.SelectMany(m => m.Store).Select(e => e.Id).DefaultIfEmpty(0).Max();
            return f;
        }

        internal void Save(string path)
        {
            var x = new XElement("design", new XAttribute("uor", Xml.Format(Uor)), new XAttribute("unit", Xml.Format(MetresPerMaster)),
                new XAttribute("origin", Xml.Format(GlobalOrigin)), new XAttribute("activeModel", ActiveModel == null ? "" : ActiveModel.ModelName),
                new XAttribute("activeView", ActiveView), new XAttribute("activeLevel", ActiveLevel));
            x.Add(Levels.ToXml());
            x.Add(LineStyles.Select(s => new XElement("lineStyle", new XAttribute("number", s.Item1), new XAttribute("name", s.Item2))));
            x.Add(TextStyles.Select(s => new XElement("textStyle", new XAttribute("name", s.Name))));
            x.Add(Colors.Select(c => new XElement("color", new XAttribute("index", c.Key), new XAttribute("rgb", c.Value.R + "," + c.Value.G + "," + c.Value.B))));
            x.Add(Templates);
            x.Add(Models.Select(m => m.ToXml()));
            x.Add(Views.Select(v => v.ToXml()));
            if (Fence != null) x.Add(Fence);
            x.Save(path);
        }

        /// <summary>The colour table: MicroStation's first eight colours, then a fixed spread, with the file's own entries.</summary>
        internal System.Drawing.Color ColorAt(int index)
        {
            System.Drawing.Color c;
            if (Colors.TryGetValue(index, out c)) return c;
            int[] first = { 0xFFFFFF, 0x0000FF, 0x00FF00, 0xFF0000, 0xFFFF00, 0xFF00FF, 0xFF7F00, 0x00FFFF };
            int rgb = index < 8 ? first[index] : ((index * 47) % 256) << 16 | ((index * 101) % 256) << 8 | ((index * 23) % 256);
            return System.Drawing.Color.FromArgb(rgb >> 16 & 255, rgb >> 8 & 255, rgb & 255);
        }

        internal ViewData View(int number) { return Views.FirstOrDefault(v => v.Number == number); }

        public string GetFileName() { return FileName; }
        public ModelIndexCollection GetModelIndexCollection() { return new ModelIndexCollection(Models.Select(m => new ModelIndex(m))); }
        public ModelId FindModelIdByName(string name)
        {
            var m = Models.FirstOrDefault(x => x.ModelName.Equals(name, StringComparison.OrdinalIgnoreCase));
            return new ModelId(m == null ? -1 : m.Id);
        }
        public DgnModel FindLoadedModelById(ModelId id) { return Models.FirstOrDefault(m => m.Id == (int)id); }
        public DgnModel LoadRootModelById(out StatusInt status, ModelId id, bool fillCache = true, bool loadRefs = true, bool includeUndisplayed = true)
        {
            var m = FindLoadedModelById(id);
            status = m == null ? StatusInt.Error : StatusInt.Success;
            return m;
        }
        public FileLevelCache GetLevelCache() { return Levels; }
        public IList<DgnTextStyle> GetTextStyles() { return TextStyles; }
        /// <summary>
        /// The format argument is ignored in this stub, which always writes its own XML, whereas
        /// MicroStation saves a DGN file in the requested format.
        /// </summary>
        public StatusInt DoSaveTo(string path, DgnFileFormatType format)
        {
            Save(path);
            return StatusInt.Success;
        }
    }

    public class ModelIndex
    {
        internal ModelIndex(DgnModel m) { Name = m.ModelName; Description = m.Description; ModelType = m.Type; Id = new ModelId(m.Id); }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public DgnModelType ModelType { get; private set; }
        public ModelId Id { get; private set; }
    }

    public class ModelIndexCollection : IEnumerable<ModelIndex>
    {
        readonly List<ModelIndex> items;
        internal ModelIndexCollection(IEnumerable<ModelIndex> i) { items = i.ToList(); }
        public IEnumerator<ModelIndex> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class DgnModelRef
    {
        GCHandle handle;
        internal List<DgnAttachment> Attachments = new List<DgnAttachment>();

        /// <summary>A pointer that the native shims hand back (see FromNative).</summary>
        public IntPtr GetNative()
        {
            if (!handle.IsAllocated) handle = GCHandle.Alloc(this);
            return GCHandle.ToIntPtr(handle);
        }
        internal static DgnModelRef FromNative(IntPtr p) { return (DgnModelRef)GCHandle.FromIntPtr(p).Target; }
        /// <summary>The key of this model or attachment in a view's level display.</summary>
        internal abstract string ViewKey { get; }
        public IList<DgnAttachment> GetDgnAttachments() { return Attachments.ToList(); }
    }

    public class DgnModel : DgnModelRef
    {
        internal DgnFile File;
        internal int Id;
        internal DgnModelType Type;
        internal string Description = "";
        internal List<ElementData> Store = new List<ElementData>();

        public string ModelName { get; internal set; }
        internal override string ViewKey { get { return "model:" + ModelName; } }

        internal static DgnModel FromXml(DgnFile f, XElement x)
        {
            var m = new DgnModel
            {
                File = f,
                Id = (int)x.Long("id", f.Models.Count),
                ModelName = x.Text("name", "Default"),
                Type = (DgnModelType)Enum.Parse(typeof(DgnModelType), x.Text("type", "Design").Replace("Design", "Normal")),
                Description = x.Text("description"),
                Store = x.Elements("element").Select(ElementData.FromXml).ToList(),
            };
            m.Attachments = x.Elements("attachment").Select(a => DgnAttachment.FromXml(m, a)).ToList();
            return m;
        }

        internal XElement ToXml()
        {
            return new XElement("model", new XAttribute("id", Id), new XAttribute("name", ModelName),
                new XAttribute("type", Type.ToString().Replace("Normal", "Design")), new XAttribute("description", Description),
                Store.Select(e => e.ToXml()), Attachments.Select(a => a.ToXml()));
        }

        public ModelInfo GetModelInfo() { return new ModelInfo(File); }
        public DgnFile GetDgnFile() { return File; }
        public DgnAttachment AsDgnAttachment() { return null; }
        public Element FindElementById(ElementId id)
        {
            var d = Store.FirstOrDefault(e => e.Id == (long)id);
            return d == null ? null : Element.Wrap(d.Clone(), this);
        }
        public IEnumerable<Element> GetElements() { return Store.ToList().Select(d => Element.Wrap(d.Clone(), this)); }
        public StatusInt DeleteDgnAttachment(DgnAttachment a) { return Attachments.Remove(a) ? StatusInt.Success : StatusInt.Error; }
        /// <summary>
        /// Does nothing and returns Success in this stub, where attachments are already in memory
        /// from Load; MicroStation loads the model's attachments here.
        /// </summary>
        public StatusInt ReadAndLoadDgnAttachments(DgnAttachmentLoadOptions options) { return StatusInt.Success; }

        /// <summary>A new attachment of a model of a file; its levels and attachments are read from that file when it is there.</summary>
        public DgnAttachment CreateDgnAttachment(DgnDocumentMoniker moniker, string modelName)
        {
            var a = new DgnAttachment { Parent = this, AttachFileName = moniker.FileName, AttachModelName = modelName ?? "", LogicalName = "" };
            string path = Path.Combine(Path.GetDirectoryName(File.FileName ?? "./") ?? ".", moniker.FileName);
            if (System.IO.File.Exists(path))
            {
                var f = DgnFile.Load(path);
                var m = f.Models.FirstOrDefault(x => x.ModelName == modelName) ?? f.ActiveModel;
                a.Levels = f.Levels;
                a.Levels.File = File;
                if (m != null) a.Attachments = m.Attachments;
            }
            return a;
        }

        internal ElementData Add(ElementData d)
        {
            d.Id = File.NextId++;
            Store.Add(d);
            return d;
        }
    }

    public class DgnAttachment : DgnModelRef
    {
        internal DgnModelRef Parent;
        internal FileLevelCache Levels = new FileLevelCache();
        public string AttachFileName { get; internal set; }
        public string AttachModelName { get; internal set; }
        public string LogicalName { get; set; }
        public string AttachDescription { get; set; }
        public bool IsDisplayed { get; internal set; }
        internal override string ViewKey { get { return "attachment:" + LogicalName; } }

        internal DgnAttachment() { IsDisplayed = true; AttachDescription = ""; }

        internal static DgnAttachment FromXml(DgnModelRef parent, XElement x)
        {
            var a = new DgnAttachment
            {
                Parent = parent,
                AttachFileName = x.Text("file"),
                AttachModelName = x.Text("model", "Default"),
                LogicalName = x.Text("logical"),
                AttachDescription = x.Text("description"),
                IsDisplayed = x.Flag("displayed", true),
            };
            a.Levels = FileLevelCache.FromXml(null, x);
            a.Attachments = x.Elements("attachment").Select(n => FromXml(a, n)).ToList();
            return a;
        }

        internal XElement ToXml()
        {
            return new XElement("attachment", new XAttribute("file", AttachFileName), new XAttribute("model", AttachModelName),
                new XAttribute("logical", LogicalName ?? ""), new XAttribute("description", AttachDescription ?? ""),
                new XAttribute("displayed", IsDisplayed), Levels.ToXml(), Attachments.Select(a => a.ToXml()));
        }

        public FileLevelCache GetLevelCache() { return Levels; }
        /// <summary>
        /// Returns a new model named after the attached model and tied to the active file, with no
        /// elements or attachments. MicroStation instead returns the attached model with its
        /// contents.
        /// </summary>
        public DgnModel GetDgnModel() { return new DgnModel { ModelName = AttachModelName, File = StandIn.ActiveFile }; }
        /// <summary>
        /// Both lock setters are empty in this stub; in MicroStation they turn locating and
        /// snapping on or off for the attachment's elements.
        /// </summary>
        public void SetLocateLock(bool on) { }
        public void SetSnapLock(bool on) { }
        /// <summary>Writes a new attachment into its model.</summary>
        public StatusInt WriteToModel(bool setUndisplayed)
        {
            if (!Parent.Attachments.Contains(this)) Parent.Attachments.Add(this);
            return StatusInt.Success;
        }
    }

    public class DgnAttachmentLoadOptions
    {
        public DgnAttachmentLoadOptions(bool a, bool b, bool c) { }
    }

    public class DgnDocumentMoniker
    {
        internal string FileName;
        /// <summary>
        /// The search path is ignored in this stub, and the name is kept as given;
        /// CreateDgnAttachment resolves it against the folder of the active file. MicroStation uses
        /// the search path to find the file.
        /// </summary>
        public static DgnDocumentMoniker CreateFromFileName(string fileName, string searchPath) { return new DgnDocumentMoniker { FileName = fileName }; }
    }

    // ---------------------------------------------------------------- levels

    public class LevelCache
    {
        internal DgnFile File;
        internal List<LevelHandle> Handles = new List<LevelHandle>();
        public IEnumerable<LevelHandle> GetHandles() { return Handles.ToList(); }
        /// <summary>
        /// Writes nothing in this stub, because level edits already live in Handles in memory;
        /// MicroStation writes the level changes to the file here.
        /// </summary>
        public StatusInt Write() { return StatusInt.Success; }
    }

    public class FileLevelCache : LevelCache
    {
        internal static FileLevelCache FromXml(DgnFile f, XElement x)
        {
            var c = new FileLevelCache { File = f };
            c.Handles = x.Elements("level").Select(l => new LevelHandle
            {
                Cache = c,
                Id = (int)l.Long("id"),
                Name = l.Text("name"),
                Display = l.Flag("display", true),
                Color = (uint)l.Long("color"),
                OverrideColorOn = l.Flag("colorOn"),
                Style = (int)l.Long("style"),
                OverrideLineStyleOn = l.Flag("styleOn"),
                OverrideWeight = (uint)l.Long("weight"),
                OverrideWeightOn = l.Flag("weightOn"),
            }).ToList();
            return c;
        }

        internal IEnumerable<XElement> ToXml()
        {
            return Handles.Select(l => new XElement("level", new XAttribute("id", l.Id), new XAttribute("name", l.Name),
                new XAttribute("display", l.Display), new XAttribute("color", l.Color), new XAttribute("colorOn", l.OverrideColorOn),
                new XAttribute("style", l.Style), new XAttribute("styleOn", l.OverrideLineStyleOn),
                new XAttribute("weight", l.OverrideWeight), new XAttribute("weightOn", l.OverrideWeightOn)));
        }

        public LevelHandle GetLevelByName(string name) { return Handles.FirstOrDefault(l => l.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        internal LevelHandle GetLevelById(int id) { return Handles.FirstOrDefault(l => l.Id == id); }
        public LevelHandle CreateLevel(string name)
        {
            var l = new EditLevelHandle { Cache = this, Id = Handles.Select(h => h.Id).DefaultIfEmpty(0).Max() + 1, Name = name, Display = true };
            Handles.Add(l);
            return l;
        }
        public LevelHandle CopyLevel(LevelHandle source, bool copyOverrides)
        {
            var l = CreateLevel(source.Name);
            l.Display = source.Display;
            if (copyOverrides)
            {
                l.Color = source.Color; l.OverrideColorOn = source.OverrideColorOn;
                l.Style = source.Style; l.OverrideLineStyleOn = source.OverrideLineStyleOn;
                l.OverrideWeight = source.OverrideWeight; l.OverrideWeightOn = source.OverrideWeightOn;
            }
            return l;
        }
    }

    public class LevelHandle
    {
        internal LevelCache Cache;
        internal int Id;
        internal uint Color;
        internal int Style;
        public string Name { get; internal set; }
        public bool Display { get; set; }
        public bool IsValid { get { return Cache != null; } }
        public LevelCacheErrorCode Status { get { return IsValid ? LevelCacheErrorCode.Success : LevelCacheErrorCode.CannotFindLevel; } }
        public LevelId LevelId { get { return new LevelId(Id); } }
        public bool OverrideColorOn { get; set; }
        public bool OverrideLineStyleOn { get; set; }
        public bool OverrideWeightOn { get; set; }
        public uint OverrideWeight { get; set; }
        public LevelDefinitionColor GetOverrideColor() { return new LevelDefinitionColor(Color, null); }
        public LevelDefinitionLineStyle GetOverrideLineStyle() { return new LevelDefinitionLineStyle(Style, null, null); }
        public EditLevelHandle GetEditHandle() { return this as EditLevelHandle ?? new EditLevelHandle(this); }
    }

    /// <summary>Edits the level it was taken from.</summary>
    public class EditLevelHandle : LevelHandle
    {
        readonly LevelHandle target;
        internal EditLevelHandle() { target = this; }
        internal EditLevelHandle(LevelHandle l) { target = l; Cache = l.Cache; Id = l.Id; Name = l.Name; }
        public new bool OverrideColorOn { get { return target.OverrideColorOn; } set { target.OverrideColorOn = value; } }
        public new bool OverrideLineStyleOn { get { return target.OverrideLineStyleOn; } set { target.OverrideLineStyleOn = value; } }
        public new bool OverrideWeightOn { get { return target.OverrideWeightOn; } set { target.OverrideWeightOn = value; } }
        public new uint OverrideWeight { get { return target.OverrideWeight; } set { target.OverrideWeight = value; } }
        public void SetOverrideColor(LevelDefinitionColor c) { target.Color = c.Color; }
        public void SetOverrideLineStyle(LevelDefinitionLineStyle s) { target.Style = s.Style; }
    }

    public class LevelDefinitionColor
    {
        public LevelDefinitionColor(uint color, DgnFile file) { Color = color; }
        public uint Color { get; private set; }
    }

    public class LineStyleParameters { }

    public class LevelDefinitionLineStyle
    {
        public LevelDefinitionLineStyle(int style, LineStyleParameters parameters, DgnFile file) { Style = style; }
        public int Style { get; private set; }
    }

    /// <summary>Styles 0 to 7 by number; the file's own styles by name (numbers below 0).</summary>
    public static class LineStyleManager
    {
        public static string GetNameFromNumber(int number, DgnFile file)
        {
            var s = file.LineStyles.FirstOrDefault(x => x.Item1 == number);
            return s == null ? number.ToString() : s.Item2;
        }
        public static int GetNumberFromName(string name, DgnFile file)
        {
            int n;
            if (int.TryParse(name, out n)) return n;
            var s = file.LineStyles.FirstOrDefault(x => x.Item2.Equals(name, StringComparison.OrdinalIgnoreCase));
            return s == null ? 0 : s.Item1;
        }
    }

    public class LsMapEntry
    {
        public string StyleName { get; internal set; }
    }

    public class LsSystemMap
    {
        public static LsSystemMap GetSystemMap() { return new LsSystemMap(); }
        public ReadOnlyCollection<LsMapEntry> GetLsMapEntries()
        {
            return StandIn.ActiveFile.LineStyles.Select(s => new LsMapEntry { StyleName = s.Item2 }).ToList().AsReadOnly();
        }
    }

    public class DgnColorMap
    {
        public static DgnColorMap CreateActiveFileMap(bool resolved) { return new DgnColorMap(); }
    }

    // ---------------------------------------------------------------- libraries, cells, text

    /// <summary>The DgnLibs named by MS_DGNLIBLIST.</summary>
    public class DgnLibIterator : IEnumerable<DgnFile>
    {
        /// <summary>
        /// The selector is ignored in this stub, which lists every file named by the variable,
        /// unlike MicroStation, where the selector filters the libraries.
        /// </summary>
        public DgnLibIterator(DgnLibSelector selector) { }
        public IEnumerator<DgnFile> GetEnumerator() { return StandIn.FilesOf("MS_DGNLIBLIST").GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The cells (models) of the cell libraries named by MS_CELLLIST.</summary>
    public class CellLibraryCollection : IEnumerable<CellLibraryInfo>
    {
        public CellLibraryCollection(CellLibraryOptions options) { }
        public IEnumerator<CellLibraryInfo> GetEnumerator()
        {
            return StandIn.FilesOf("MS_CELLLIST").SelectMany(f => f.Models.Select(m =>
                new CellLibraryInfo { File = f, Name = m.ModelName, Description = m.Description, Type = CellLibraryType.Graphic })).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class CellLibraryInfo
    {
        public DgnFile File { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public CellLibraryType Type { get; internal set; }
    }

    public class SharedCellOverrideFlags
    {
        public bool Color { get; set; }
        public bool Style { get; set; }
        public bool Weight { get; set; }
    }

    public class DgnTextStyle
    {
        public string Name { get; internal set; }
    }

    public class TextBlockProperties { public TextBlockProperties(DgnTextStyle style, DgnModel model) { if (style == null) throw new ArgumentNullException("style"); } }
    public class ParagraphProperties { public ParagraphProperties(DgnTextStyle style, DgnModel model) { } }
    public class RunProperties { public RunProperties(DgnTextStyle style, DgnModel model) { } }

    public class TextBlock
    {
        internal string Text = "";
        internal DPoint3d Origin;
        internal DMatrix3d Orientation = DMatrix3d.Identity;
        public TextBlock(TextBlockProperties t, ParagraphProperties p, RunProperties r, DgnModel model) { }
        public void AppendText(string text) { Text += text; }
        public void SetUserOrigin(DPoint3d origin) { Origin = origin; }
        public void SetOrientation(DMatrix3d m) { Orientation = m; }
    }

    public class BitMask
    {
        readonly List<bool> bits = new List<bool>();
        readonly bool defaultValue;
        public BitMask(bool defaultBitValue) { defaultValue = defaultBitValue; }
        public void EnsureCapacity(uint n) { while (bits.Count < n) bits.Add(defaultValue); }
        public void SetBit(uint i, bool value) { EnsureCapacity(i + 1); bits[(int)i] = value; }
        public bool GetBit(uint i) { return i < bits.Count ? bits[(int)i] : defaultValue; }
        public uint Capacity { get { return (uint)bits.Count; } }
    }

    public class ElementCopyContext : IDisposable
    {
        readonly DgnModelRef target;
        public ElementCopyContext(DgnModelRef destination) { target = destination; }
        public bool WriteElements { get; set; }
        /// <summary>
        /// Of these options, only WriteElements and PreserveElementIds are read by DoCopy in this
        /// stub. The others change nothing here, unlike in MicroStation, where they control how a
        /// copy is made.
        /// </summary>
        public bool DisableAnnotationScaling { get; set; }
        public bool PreserveElementIds { get; set; }
        public bool AssignNewGraphicGroups { get; set; }
        public bool ForceDependentsToRemap { get; set; }
        /// <summary>A copy for the destination model, written into it with WriteElements.</summary>
        public Element DoCopy(Element source)
        {
            var model = target as DgnModel ?? StandIn.ActiveModel;
            var d = source.Data.Clone();
            d.Id = PreserveElementIds ? d.Id : 0;
            if (WriteElements) model.Add(d);
            return Element.Wrap(d.Clone(), model);
        }
        public void Dispose() { }
    }

    /// <summary>The fence of the active file: a block (points) or an element.</summary>
    public static class FenceManager
    {
        static XElement Fence { get { return StandIn.ActiveFile.Fence; } }
        public static bool IsFenceActive { get { return Fence != null; } }
        public static bool IsDefinedByElem { get { return Fence != null && Fence.Attribute("element") != null; } }
        public static Element GetFenceElement() { return StandIn.ActiveModel.FindElementById((ElementId)Fence.Long("element")); }
        public static DPoint3d[] GetFencePoints() { return Xml.Points(Fence.Text("points")).ToArray(); }
    }

    // ---------------------------------------------------------------- views

    public class Viewport
    {
        internal readonly ViewData Data;
        internal Viewport(ViewData d) { Data = d; }
        public int ViewNumber { get { return Data.Number; } }
        public ViewInformation GetViewInformation() { return new ViewInformation(Data); }
        public DMatrix3d GetRotation() { return Data.Rotation; }
        /// <summary>Centres the view on the point; a factor below 1 zooms in.</summary>
        public StatusInt Zoom(DPoint3d center, double factor, bool normalizeCamera)
        {
            Data.Delta = new DPoint3d(Data.Delta.X * factor, Data.Delta.Y * factor, Data.Delta.Z * factor);
            Data.Origin = new DPoint3d(center.X - Data.Delta.X / 2, center.Y - Data.Delta.Y / 2, Data.Origin.Z);
            return StatusInt.Success;
        }
    }

    public class ViewInformation
    {
        readonly ViewData data;
        internal ViewInformation(ViewData d) { data = d; }
        public DPoint3d Origin { get { return data.Origin; } }
        public DPoint3d Delta { get { return data.Delta; } }
        public void SetGeometry(DPoint3d origin, DPoint3d delta, DMatrix3d rotation)
        {
            data.Origin = origin; data.Delta = delta; data.Rotation = rotation;
        }
        /// <summary>A level shows when it is on in its level table and not turned off in this view.</summary>
        public StatusInt GetEffectiveLevelDisplay(out bool isOn, DgnAttachment attachment, LevelId level)
        {
            var cache = attachment == null ? StandIn.ActiveFile.Levels : attachment.Levels;
            var l = cache.GetLevelById((int)level);
            DgnModelRef key = (DgnModelRef)attachment ?? StandIn.ActiveModel;
            isOn = l != null && l.Display && !data.OffFor(key.ViewKey).Contains((int)level);
            return l == null ? StatusInt.Error : StatusInt.Success;
        }
    }
}
