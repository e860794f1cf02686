// Stand-in for MicroStation's Bentley.DgnPlatformNET.Elements and the DgnPlatformNET tool framework:
// an Element is a working copy of an element of a model; ReplaceInModel / AddToModel write it back, DeleteFromModel removes it.
// Tools: one active tool; a data point runs OnDynamicFrame (dynamics on), then OnDataButton.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET.Elements
{
    public class Element : IDisposable
    {
        internal ElementData Data;
        internal DgnModel Model;
        static readonly List<Tuple<DgnModel, long>> refs = new List<Tuple<DgnModel, long>>();

        internal Element(ElementData d, DgnModel m) { Data = d; Model = m ?? StandIn.ActiveModel; }

        internal static Element Wrap(ElementData d, DgnModel m)
        {
            switch (d.Type)
            {
                case MSElementType.CellHeader: return new CellHeaderElement(d, m);
                case MSElementType.Line: return new LineElement(d, m);
                case MSElementType.Text: return new TextHandlerBase(d, m);
                default: return new DisplayableElement(d, m);
            }
        }

        public MSElementType ElementType { get { return Data.Type; } }
        public ElementId ElementId { get { return (ElementId)Data.Id; } }
        public DgnModel DgnModel { get { return Model; } }
        public bool IsGraphics { get { return Data.Type != MSElementType.SharedCellDefinition; } }

        public StatusInt ApplyTransform(TransformInfo t)
        {
            Data.Transform(t.Transform);
            return StatusInt.Success;
        }

        /// <summary>Writes this element in the place of the original (it takes the original's id).</summary>
        public StatusInt ReplaceInModel(Element original)
        {
            int i = original.Model.Store.FindIndex(e => e.Id == original.Data.Id);
            if (i < 0) return StatusInt.Error;
            Data.Id = original.Data.Id;
            original.Model.Store[i] = Data.Clone();
            return StatusInt.Success;
        }

        public StatusInt AddToModel()
        {
            Data.Id = Model.Add(Data.Clone()).Id;
            return StatusInt.Success;
        }

        public StatusInt DeleteFromModel()
        {
            return Model.Store.RemoveAll(e => e.Id == Data.Id) > 0 ? StatusInt.Success : StatusInt.Error;
        }

        /// <summary>Zero for an element that is not in a model.</summary>
        public IntPtr GetNativeElementRef()
        {
            if (Data.Id == 0) return IntPtr.Zero;
            int i = refs.FindIndex(r => r.Item1 == Model && r.Item2 == Data.Id);
            if (i < 0) { refs.Add(Tuple.Create(Model, Data.Id)); i = refs.Count - 1; }
            // The pointer is only the 1-based position of a (model, id) pair in the static refs
            // list, where MicroStation hands out a native ElementRef. GetFromElementRef looks the
            // element up again by that id.
            return new IntPtr(i + 1);
        }

        public static Element GetFromElementRef(IntPtr p)
        {
            var r = refs[(int)p - 1];
            return r.Item1.FindElementById((ElementId)r.Item2);
        }

        public void Invalidate() { Data.Id = -1; }
        /// <summary>
        /// Dispose does nothing in this stub, whereas DgnPlatformNET's Element frees its native
        /// element data.
        /// </summary>
        public void Dispose() { }
    }

    public class DisplayableElement : Element
    {
        internal DisplayableElement(ElementData d, DgnModel m) : base(d, m) { }
        public StatusInt CalcElementRange(out DRange3d range)
        {
            range = DRange3d.FromPoints(Data.RangePoints());
            return StatusInt.Success;
        }
    }

    public class CellHeaderElement : DisplayableElement
    {
        internal CellHeaderElement(ElementData d, DgnModel m) : base(d, m) { }
        public CellHeaderElement(DgnModel model, string cellName, DPoint3d origin, DMatrix3d rotation, IList<Element> children)
            : base(new ElementData { Type = MSElementType.CellHeader, Name = cellName, Origin = origin, Matrix = rotation, Children = children.Select(c => c.Data.Clone()).ToList() }, model)
        {
            if (Data.Children.Count > 0) Data.Level = Data.Children[0].Level;
        }
        public string CellName { get { return Data.Name; } }
        public void GetSnapOrigin(out DPoint3d origin) { origin = Data.Origin; }
        public void GetOrientation(out DMatrix3d rotation) { rotation = Data.Matrix; }
    }

    public class LineElement : DisplayableElement
    {
        internal LineElement(ElementData d, DgnModel m) : base(d, m) { }
        public LineElement(DgnModel model, Element template, DSegment3d segment)
            : base(new ElementData { Type = MSElementType.Line, Points = { segment.StartPoint, segment.EndPoint } }, model)
        {
            if (template != null) { Data.Level = template.Data.Level; Data.Color = template.Data.Color; Data.Weight = template.Data.Weight; Data.Style = template.Data.Style; }
        }
    }

    /// <summary>An instance of a shared cell: a copy of its definition's elements.</summary>
    public class SharedCellElement : DisplayableElement
    {
        public SharedCellElement(DgnModel model, Element template, string cellName, DPoint3d origin, DMatrix3d rotation, DPoint3d scale)
            : base(new ElementData { Type = MSElementType.CellHeader, Name = cellName }, model)
        {
            var def = SharedCellQuery.FindDefinitionByName(cellName, model.File);
            if (def != null) Data.Children = def.Data.Children.Select(c => c.Clone()).ToList();
            var m = rotation * new DMatrix3d(scale.X, 0, 0, 0, scale.Y, 0, 0, 0, scale.Z);
            Data.Transform(new DTransform3d(m) { Translation = origin });
        }
        public SharedCellOverrideFlags SharedCellOverrides { get; set; }
    }

    public class SharedCellDefinitionElement : Element
    {
        public SharedCellDefinitionElement(DgnModel model, string name)
            : base(new ElementData { Type = MSElementType.SharedCellDefinition, Name = name }, model) { }
        public bool IsAnnotation { get; set; }
        public bool IsPointCell { get; set; }
        public void AddChildElement(Element child) { Data.Children.Add(child.Data.Clone()); }
        public void AddChildComplete() { }
    }

    public static class SharedCellQuery
    {
        public static Element FindDefinitionByName(string name, DgnFile file)
        {
            foreach (var m in file.Models)
                foreach (var d in m.Store)
                    if (d.Type == MSElementType.SharedCellDefinition && d.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return Element.Wrap(d.Clone(), m);
            return null;
        }
    }

    public class TextHandlerBase : DisplayableElement
    {
        internal TextHandlerBase(ElementData d, DgnModel m) : base(d, m) { }
        public string Text { get { return Data.Name; } }
        public static TextHandlerBase CreateElement(Element template, TextBlock block)
        {
            return new TextHandlerBase(new ElementData { Type = MSElementType.Text, Name = block.Text, Origin = block.Origin, Matrix = block.Orientation }, null);
        }
    }

    public static class CurvePathQuery
    {
        /// <summary>The curves of a line, line string, shape or arc; null for anything else.</summary>
        public static CurveVector ElementToCurveVector(Element element)
        {
            var t = element.Data.Type;
            if (t != MSElementType.Line && t != MSElementType.LineString && t != MSElementType.Shape && t != MSElementType.Arc) return null;
            return new CurveVector(element.Data.Curves());
        }
    }
}

namespace Bentley.DgnPlatformNET
{
    public enum ElementSource { Pick, SelectionSet, Fence }

    public class DgnButtonEvent
    {
        public DPoint3d Point { get; internal set; }
        public Viewport Viewport { get; internal set; }
    }

    public class HitPath
    {
        readonly Element head;
        internal HitPath(Element e) { head = e; }
        public Element GetHeadElement() { return head; }
    }

    public static class AccuSnap
    {
        public static bool SnapEnabled { get; set; }
        public static bool LocateEnabled { get; set; }
    }

    /// <summary>Base of the tools: the host hands it data points and resets.</summary>
    public abstract class DgnTool
    {
        internal bool DynamicsOn;

        protected abstract string GetToolName();
        protected abstract void OnRestartTool();
        protected abstract bool OnDataButton(DgnButtonEvent ev);
        protected abstract bool OnResetButton(DgnButtonEvent ev);
        protected virtual bool OnInstall() { return true; }
        protected virtual void OnPostInstall() { }
        protected virtual void OnCleanup() { }
        protected virtual void OnDynamicFrame(DgnButtonEvent ev) { }

        /// <summary>Ends the active tool, then makes this one active.</summary>
        public StatusInt InstallTool()
        {
            var previous = StandIn.ActiveTool;
            StandIn.ActiveTool = null;
            if (previous != null) previous.OnCleanup();
            StandIn.ActiveTool = this;
            if (!OnInstall()) { StandIn.ActiveTool = null; return StatusInt.Error; }
            OnPostInstall();
            return StatusInt.Success;
        }

        protected void ExitTool()
        {
            if (StandIn.ActiveTool == this) StandIn.ActiveTool = null;
            OnCleanup();
        }

        protected void OnReinitialize() { OnRestartTool(); }
        protected void BeginDynamics() { DynamicsOn = true; }

        internal void DataPoint(DgnButtonEvent ev)
        {
            if (DynamicsOn) OnDynamicFrame(ev);
            OnDataButton(ev);
        }
        internal void Reset(DgnButtonEvent ev) { OnResetButton(ev); }
        internal void End() { ExitTool(); }
    }

    public abstract class DgnPrimitiveTool : DgnTool
    {
        /// <summary>
        /// Both ids are ignored here, while MicroStation uses them to look up the tool's name and
        /// prompt strings.
        /// </summary>
        protected DgnPrimitiveTool(int toolId, int promptId) { }
    }

    public abstract class DgnElementSetTool : DgnTool
    {
        protected DgnElementSetTool() { }
        protected virtual bool IsModifyOriginal() { return true; }
        protected virtual void SetupAndPromptForNextAction() { }
        protected virtual bool OnPostLocate(HitPath path, out string cantAcceptReason) { cantAcceptReason = ""; return true; }
        public abstract StatusInt OnElementModify(Element element);
        protected override void OnPostInstall() { SetupAndPromptForNextAction(); }
        /// <summary>
        /// This method is empty, and so is SetElementSource below; in MicroStation they set the
        /// locate cursor and whether elements come from a pick, a selection set or a fence.
        /// DoLocate searches only the active model.
        /// </summary>
        protected void SetLocateCursor(bool enableLocate) { }
        protected void SetElementSource(ElementSource source) { }

        /// <summary>The element of the active model nearest the point (in XY), within 1/100 of the view's width.</summary>
        protected HitPath DoLocate(DgnButtonEvent ev, bool newSearch, int complexComponent)
        {
            var model = StandIn.ActiveModel;
            double tolerance = Math.Max(ev.Viewport.Data.Delta.X, ev.Viewport.Data.Delta.Y) / 100;
            var best = model.Store.Where(d => d.Type != MSElementType.SharedCellDefinition)
                .Select(d => new { d, dist = d.Curves().Select(c => c.Closest(ev.Point, true).Distance).Concat(new[] { d.Origin.DistanceXY(ev.Point) }.Where(x => d.Type == MSElementType.CellHeader)).DefaultIfEmpty(double.MaxValue).Min() })
                .Where(x => x.dist <= tolerance).OrderBy(x => x.dist).FirstOrDefault();
            if (best == null) return null;
            var hit = new HitPath(Element.Wrap(best.d.Clone(), model));
            string reason;
            if (OnPostLocate(hit, out reason)) return hit;
            if (!string.IsNullOrEmpty(reason)) StandIn.OnMessage(reason);
            return null;
        }
    }

    public class RedrawElems
    {
        /// <summary>What was drawn in dynamics last (there is no renderer).</summary>
        internal static readonly List<Element> Drawn = new List<Element>();
        public RedrawElems() { Drawn.Clear(); }
        /// <summary>
        /// This method is empty because the stub has no views to draw into.
        /// </summary>
        public void SetDynamicsViewsFromActiveViewSet(Viewport viewport) { }
        public DgnDrawMode DrawMode { get; set; }
        public DrawPurpose DrawPurpose { get; set; }
        /// <summary>
        /// Nothing is rendered: the element is only appended to Drawn, which the constructor
        /// clears.
        /// </summary>
        public void DoRedraw(Element element) { Drawn.Add(element); }
    }

    public class ElementAgendaDisplayable : IDisposable
    {
        readonly List<Element> items = new List<Element>();
        internal bool Hilited;
        public void Hilite() { Hilited = true; }
        public void ClearHilite() { Hilited = false; }
        /// <summary>
        /// dropHilite is ignored, and Hilited stays as it was.
        /// </summary>
        public void Empty(bool dropHilite) { items.Clear(); }
        public Element Insert(Element e, bool atHead) { items.Insert(atHead ? 0 : items.Count, e); return e; }
        public void DropInvalidEntries() { items.RemoveAll(e => e.Data.Id < 0); }
        public void Dispose() { items.Clear(); }
    }

    public class ElementPropertiesSetter
    {
        int? level, style;
        uint? color, weight;
        bool entire;
        public void SetChangeEntireElement(bool on) { entire = on; }
        public void SetColor(uint c) { color = c; }
        public void SetWeight(uint w) { weight = w; }
        public void SetLevel(int l) { level = l; }
        /// <summary>
        /// The parameters are dropped, and only the style id is applied.
        /// </summary>
        public void SetLinestyle(int styleId, LineStyleParameters parameters) { style = styleId; }
        public bool Apply(Element e) { Apply(e.Data); return true; }
        void Apply(ElementData d)
        {
            if (level.HasValue) d.Level = level.Value;
            if (color.HasValue) d.Color = color.Value;
            if (weight.HasValue) d.Weight = weight.Value;
            if (style.HasValue) d.Style = style.Value;
            if (entire) foreach (var c in d.Children) Apply(c);
        }
    }

    public class ElementPropertiesGetter
    {
        /// <summary>
        /// The element is not read: LineStyle is always a new default object, whereas MicroStation
        /// fills it from the element's line style.
        /// </summary>
        public ElementPropertiesGetter(Element e) { LineStyle = new LineStyleParameters(); }
        public LineStyleParameters LineStyle { get; private set; }
    }
}
