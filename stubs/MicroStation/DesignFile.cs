// Stand-in for MicroStation's design file storage: a small XML file of the stand-in's own.
//
// <design uor="1000" origin="0,0,0" activeModel="Default" activeView="1" activeLevel="1">
//   <level id="1" name="Default" display="true" color="3" colorOn="false" style="0" styleOn="false" weight="0" weightOn="false"/>
//   <lineStyle number="-1" name="Dashed"/>            custom line styles (numbers below 0)
//   <textStyle name="Standard"/>
//   <color index="3" rgb="255,0,0"/>                  colour table entries that differ from the default table
//   <template name="Road" level="1" color="2" weight="3"/>   element templates
//   <model id="0" name="Default" type="Design|Drawing|Sheet" description="...">
//     <element id="1" type="Line|LineString|Shape|Arc|CellHeader|Text" level="1" color="0" weight="0" style="0"
//              points="x,y,z x,y,z"  (Line, LineString, Shape)
//              center="x,y,z" v0="x,y,z" v90="x,y,z" start="deg" sweep="deg"   (Arc)
//              name="SIGN" origin="x,y,z" matrix="9 numbers, row by row"       (CellHeader; Text: text="...")>
//       child elements of a cell
//     </element>
//     <attachment file="ref.dgn" model="Default" logical="R1" description="" displayed="true">
//       <level .../>  its own level table;  <attachment .../>  nested attachments
//     </attachment>
//   </model>
//   <view number="1" origin="x,y,z" delta="x,y,z" matrix="9 numbers">
//     <levels model="Default" off="2 5"/>  or  <levels attachment="R1" off="3"/>   levels turned off in the view
//   </view>
//   <fence points="x,y,z ..."/>  or  <fence element="id"/>
// </design>
// Coordinates are in UOR; a master unit is `uor` UOR, counted from `origin`.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.GeometryNET;

namespace Bentley.DgnPlatformNET
{
    internal static class Xml
    {
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
        public static string Text(this XElement e, string name, string def = "") { var a = e.Attribute(name); return a == null ? def : a.Value; }
        public static double Number(this XElement e, string name, double def = 0) { var a = e.Attribute(name); return a == null ? def : double.Parse(a.Value, C); }
        public static long Long(this XElement e, string name, long def = 0) { var a = e.Attribute(name); return a == null ? def : long.Parse(a.Value, C); }
        public static bool Flag(this XElement e, string name, bool def = false) { var a = e.Attribute(name); return a == null ? def : bool.Parse(a.Value); }
        public static double[] Numbers(string s) { return s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, C)).ToArray(); }
        public static DPoint3d Point(this XElement e, string name) { var n = Numbers(e.Text(name, "0,0,0")); return new DPoint3d(n[0], n[1], n.Length > 2 ? n[2] : 0); }
        public static DVector3d Vector(this XElement e, string name) { return new DVector3d(e.Point(name)); }
        public static List<DPoint3d> Points(string s)
        {
            return s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => { var n = Numbers(p); return new DPoint3d(n[0], n[1], n.Length > 2 ? n[2] : 0); }).ToList();
        }
        public static DMatrix3d Matrix(this XElement e, string name)
        {
            var a = e.Attribute(name);
            if (a == null) return DMatrix3d.Identity;
            var n = Numbers(a.Value);
            return new DMatrix3d(n[0], n[1], n[2], n[3], n[4], n[5], n[6], n[7], n[8]);
        }
        public static string Format(double d) { return Math.Round(d, 9).ToString("R", C); }
        public static string Format(DPoint3d p) { return Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z); }
        public static string Format(DVector3d v) { return Format(new DPoint3d(v.X, v.Y, v.Z)); }
        public static string Format(DMatrix3d m) { return string.Join(" ", Enumerable.Range(0, 9).Select(i => Format(m[i / 3, i % 3]))); }
    }

    /// <summary>One element as stored in a model.</summary>
    internal class ElementData
    {
        public long Id;
        public MSElementType Type;
        public int Level = 1;
        public uint Color, Weight;
        public int Style;
        public List<DPoint3d> Points = new List<DPoint3d>();
        public DEllipse3d Arc;
        public string Name = "";
        public DPoint3d Origin;
        public DMatrix3d Matrix = DMatrix3d.Identity;
        public List<ElementData> Children = new List<ElementData>();

        public ElementData Clone()
        {
            var c = (ElementData)MemberwiseClone();
            c.Points = Points.ToList();
            c.Children = Children.Select(x => x.Clone()).ToList();
            return c;
        }

        public void Transform(DTransform3d t)
        {
            Points = Points.Select(t.Multiply).ToList();
            Arc.Center = t.Multiply(Arc.Center);
            Arc.Vector0 = t.Matrix.Multiply(Arc.Vector0);
            Arc.Vector90 = t.Matrix.Multiply(Arc.Vector90);
            Origin = t.Multiply(Origin);
            Matrix = t.Matrix * Matrix;
            foreach (var c in Children) c.Transform(t);
        }

        /// <summary>The element's geometry as curves (cells: their children's).</summary>
        public IEnumerable<CurvePrimitive> Curves()
        {
            switch (Type)
            {
                case MSElementType.Line:
                case MSElementType.LineString:
                case MSElementType.Shape:
                    return new[] { CurvePrimitive.CreateLineString(Points) };
                case MSElementType.Arc:
                    return new[] { CurvePrimitive.CreateArc(Arc) };
                case MSElementType.CellHeader:
                    return Children.SelectMany(c => c.Curves());
                default:
                    return new[] { CurvePrimitive.CreateLineString(new[] { Origin }) };
            }
        }

        public IEnumerable<DPoint3d> RangePoints()
        {
            if (Type == MSElementType.CellHeader && Children.Count > 0) return Children.SelectMany(c => c.RangePoints());
            if (Type == MSElementType.Arc) return CurvePrimitive.CreateArc(Arc).Stroke(0);
            return Points.Count > 0 ? Points : new List<DPoint3d> { Origin };
        }

        public static ElementData FromXml(XElement e)
        {
            var d = new ElementData
            {
                Id = e.Long("id"),
                Type = (MSElementType)Enum.Parse(typeof(MSElementType), e.Text("type")),
                Level = (int)e.Long("level", 1),
                Color = (uint)e.Long("color"),
                Weight = (uint)e.Long("weight"),
                Style = (int)e.Long("style"),
                Points = Xml.Points(e.Text("points")),
                Name = e.Text("name", e.Text("text")),
                Origin = e.Point("origin"),
                Matrix = e.Matrix("matrix"),
                Children = e.Elements("element").Select(FromXml).ToList(),
            };
            if (d.Type == MSElementType.Arc)
                d.Arc = new DEllipse3d { Center = e.Point("center"), Vector0 = e.Vector("v0"), Vector90 = e.Vector("v90"), Start = Angle.FromDegrees(e.Number("start")), Sweep = Angle.FromDegrees(e.Number("sweep", 360)) };
            return d;
        }

        public XElement ToXml()
        {
            var e = new XElement("element", new XAttribute("id", Id), new XAttribute("type", Type), new XAttribute("level", Level),
                new XAttribute("color", Color), new XAttribute("weight", Weight), new XAttribute("style", Style));
            if (Points.Count > 0 && Type != MSElementType.Text) e.Add(new XAttribute("points", string.Join(" ", Points.Select(Xml.Format))));
            if (Type == MSElementType.Arc)
                e.Add(new XAttribute("center", Xml.Format(Arc.Center)), new XAttribute("v0", Xml.Format(Arc.Vector0)), new XAttribute("v90", Xml.Format(Arc.Vector90)),
                      new XAttribute("start", Xml.Format(Arc.Start.Degrees)), new XAttribute("sweep", Xml.Format(Arc.Sweep.Degrees)));
            if (Type == MSElementType.CellHeader || Type == MSElementType.Text)
                e.Add(new XAttribute(Type == MSElementType.Text ? "text" : "name", Name), new XAttribute("origin", Xml.Format(Origin)), new XAttribute("matrix", Xml.Format(Matrix)));
            e.Add(Children.Select(c => c.ToXml()));
            return e;
        }
    }

    /// <summary>A view: its geometry and the levels turned off in it, per model or attachment.</summary>
    internal class ViewData
    {
        public int Number;
        public DPoint3d Origin;
        public DPoint3d Delta = new DPoint3d(100000, 100000, 0);
        public DMatrix3d Rotation = DMatrix3d.Identity;
        public Dictionary<string, HashSet<int>> Off = new Dictionary<string, HashSet<int>>();

        public HashSet<int> OffFor(string key)
        {
            HashSet<int> s;
            if (!Off.TryGetValue(key, out s)) Off[key] = s = new HashSet<int>();
            return s;
        }

        public static ViewData FromXml(XElement e)
        {
            var v = new ViewData { Number = (int)e.Long("number", 1), Origin = e.Point("origin"), Delta = e.Point("delta"), Rotation = e.Matrix("matrix") };
            foreach (var l in e.Elements("levels"))
            {
                string key = l.Attribute("attachment") != null ? "attachment:" + l.Text("attachment") : "model:" + l.Text("model");
                v.OffFor(key).UnionWith(Xml.Numbers(l.Text("off")).Select(x => (int)x));
            }
            return v;
        }

        public XElement ToXml()
        {
            return new XElement("view", new XAttribute("number", Number), new XAttribute("origin", Xml.Format(Origin)),
                new XAttribute("delta", Xml.Format(Delta)), new XAttribute("matrix", Xml.Format(Rotation)),
                Off.Where(o => o.Value.Count > 0).Select(o => new XElement("levels",
                    new XAttribute(o.Key.Substring(0, o.Key.IndexOf(':')), o.Key.Substring(o.Key.IndexOf(':') + 1)),
                    new XAttribute("off", string.Join(" ", o.Value.OrderBy(x => x))))));
        }
    }
}
