// Stand-in for MicroStation's Bentley.MstnPlatformNET (session, add-ins, WinForms adapter), its COM
// interop (Bentley.Interop.MicroStationDGN), element templates and colour utilities. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;

namespace Bentley.MstnPlatformNET
{
    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDesc) { }
        protected abstract int Run(string[] commandLine);
        internal int Start(string[] commandLine) { return Run(commandLine); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public class Session
    {
        public static Session Instance { get; } = new Session();
        public DgnModel GetActiveDgnModel() { return StandIn.ActiveModel; }
        public DgnFile GetActiveDgnFile() { return StandIn.ActiveFile; }
        public DgnModelRef GetActiveDgnModelRef() { return StandIn.ActiveModel; }
        public void Keyin(string keyin) { StandIn.KeyinHandler(keyin); }
        public static Viewport GetActiveViewport()
        {
            var f = StandIn.ActiveFile;
            var v = f.View(f.ActiveView) ?? f.Views[0];
            return new Viewport(v);
        }
        /// <summary>Replaces each $(NAME) by the configuration variable or environment variable; "" when it is not defined.</summary>
        public static string ExpandEmbeddedVariables(string text)
        {
            return Regex.Replace(text, @"\$\(([^)]+)\)", m => StandIn.Variable(m.Groups[1].Value) ?? "");
        }
    }

    public static class Settings
    {
        public static int ActiveLevelId { get { return StandIn.ActiveFile.ActiveLevel; } }
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>A form that MicroStation hosts: a top-level window, or the tool settings window.</summary>
    public class Adapter : System.Windows.Forms.Form
    {
        /// <summary>The main window of the host, when there is one.</summary>
        internal static System.Windows.Forms.Form MainWindow;
        /// <summary>The form shown as the tool settings window.</summary>
        public static Adapter ToolSettings { get; private set; }

        public Adapter() { }

        /// <summary>
        /// The addIn, retainedHidden and name arguments are ignored, and the form is never
        /// registered with a window manager; this stub only makes the host main window its owner,
        /// whereas MicroStation hosts the form in its own managed window.
        /// </summary>
        public void AttachAsTopLevelForm(AddIn addIn, bool retainedHidden, string name)
        {
            if (MainWindow != null) Owner = MainWindow;
        }

        /// <summary>
        /// MicroStation shows the form inside its tool settings window; this stub keeps a separate
        /// form, sets it beside the host main window when there is one, and only records it in
        /// ToolSettings.
        /// </summary>
        public void AttachToToolSettings(AddIn addIn)
        {
            if (MainWindow != null)
            {
                Owner = MainWindow;
                StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                Location = new System.Drawing.Point(MainWindow.Right, MainWindow.Top);
            }
            ToolSettings = this;
        }

        public void DetachFromMicroStation()
        {
            if (ToolSettings == this) ToolSettings = null;
            Close();
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.Application();
    }
}

namespace Bentley.Internal.MstnPlatformNET
{
    public enum ColorType { ByLevel, ByCell, Index, Rgb }

    /// <summary>Raw colours: 0-255 index the file's colour table, 0x01RRGGBB is a true colour, then ByLevel and ByCell.</summary>
    public static class ColorUtils
    {
        internal const uint ByLevel = 0xFFFFFFFF, ByCell = 0xFFFFFFFE, RgbFlag = 0x01000000;

        public static ColorType GetColorTypeFromRawColor(uint color, DgnModel model)
        {
            if (color == ByLevel) return ColorType.ByLevel;
            if (color == ByCell) return ColorType.ByCell;
            return color < 256 ? ColorType.Index : ColorType.Rgb;
        }

        /// <summary>The index of that colour in the table, else a true colour.</summary>
        public static uint GetRawColorFromSystemColor(Color color, DgnModel model)
        {
            for (int i = 0; i < 256; i++)
            {
                var c = model.File.ColorAt(i);
                if (c.R == color.R && c.G == color.G && c.B == color.B) return (uint)i;
            }
            return RgbFlag | (uint)(color.R << 16 | color.G << 8 | color.B);
        }

        public static Color GetSystemColorFromRawColor(uint color, DgnModel model)
        {
            switch (GetColorTypeFromRawColor(color, model))
            {
                case ColorType.Index: return model.File.ColorAt((int)color);
                case ColorType.Rgb: return Color.FromArgb((int)(color >> 16 & 255), (int)(color >> 8 & 255), (int)(color & 255));
                default: return Color.Empty;
            }
        }
    }
}

namespace Bentley.DgnPlatformNET.XDataTree
{
    public class XDataTreeNode
    {
        internal System.Xml.Linq.XElement Data;
    }
}

namespace Bentley.MstnPlatformNET.XDataTree
{
    using Bentley.DgnPlatformNET.Elements;
    using Bentley.DgnPlatformNET.XDataTree;

    /// <summary>An element template of a design file (its &lt;template&gt; entries).</summary>
    public class ElementTemplateNode : XDataTreeNode
    {
        public static ElementTemplateNode FindByPath(string path, DgnFile file)
        {
            var t = file.Templates.FirstOrDefault(x => x.Text("name") == path);
            return t == null ? null : new ElementTemplateNode { Data = t };
        }
    }

    public static class ElementTemplateMgr
    {
        /// <summary>Gives the element the template's level, colour and weight.</summary>
        public static bool ApplyTemplateDefaultsToElement(ref Element element, XDataTreeNode template, bool addReference)
        {
            var t = template.Data;
            if (t.Attribute("level") != null) element.Data.Level = (int)t.Long("level");
            if (t.Attribute("color") != null) element.Data.Color = (uint)t.Long("color");
            if (t.Attribute("weight") != null) element.Data.Weight = (uint)t.Long("weight");
            return true;
        }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    /// <summary>Placeholder: nothing of DgnEC is called.</summary>
    public static class DgnECManager { }
}

namespace Bentley.DgnPlatformNET.Extensions
{
    /// <summary>Placeholder: nothing of the extensions is called.</summary>
    public static class DgnPlatformExtensions { }
}

namespace Bentley.DgnPlatformNET.UI
{
    /// <summary>Placeholder: nothing of the UI namespace is called.</summary>
    public static class DgnUIPlaceholder { }
}

namespace Bentley.Interop.MicroStationDGN
{
    using Bentley.Internal.MstnPlatformNET;
    using StandInHost;

    public enum MsdV7Action { AskUser, UpgradeToV8, Workmode }

    public struct Point3d
    {
        public double X, Y, Z;
    }

    public struct Matrix3d
    {
        internal DMatrix3d M;
    }

    public class Element
    {
        internal ElementData Data;
        public long ID64 { get { return Data.Id; } }
    }

    public class CellElement : Element { }

    public class ModelReference
    {
        internal DgnModel Model;
        public string Name { get { return Model.ModelName; } }

        /// <summary>"5" is a colour index, "255,0,0" a true colour; anything else is refused.</summary>
        public int InternalColorFromString(string text)
        {
            var n = text.Split(',').Select(s => { int v; return int.TryParse(s.Trim(), out v) && v >= 0 && v < 256 ? v : -1; }).ToArray();
            if (n.Length == 1 && n[0] >= 0) return n[0];
            if (n.Length == 3 && n.All(v => v >= 0)) return (int)(ColorUtils.RgbFlag | (uint)(n[0] << 16 | n[1] << 8 | n[2]));
            throw new COMException("Invalid color: " + text);
        }

        public string InternalColorToString(int color, bool a, bool b)
        {
            if ((uint)color < 256) return color.ToString();
            var c = ColorUtils.GetSystemColorFromRawColor((uint)color, Model);
            return c.R + "," + c.G + "," + c.B;
        }

        public void AddElement(Element element) { Model.Add(element.Data); }
    }

    public class ModelReferences : IEnumerable<ModelReference>
    {
        readonly DgnFile file;
        internal ModelReferences(DgnFile f) { file = f; }
        public IEnumerator<ModelReference> GetEnumerator() { return file.Models.Select(m => new ModelReference { Model = m }).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>Removes a model; the active model can't be deleted.</summary>
        public void Delete(ModelReference model)
        {
            if (model.Model == file.ActiveModel) throw new COMException("The active model can't be deleted");
            file.Models.Remove(model.Model);
        }
    }

    /// <summary>A view of a design file; points in master units from the global origin.</summary>
    public class View
    {
        internal DgnFile File;
        internal ViewData Data;
        public Point3d Origin { get { var o = File.GlobalOrigin; return new Point3d { X = (Data.Origin.X - o.X) / File.Uor, Y = (Data.Origin.Y - o.Y) / File.Uor, Z = (Data.Origin.Z - o.Z) / File.Uor }; } }
        public Point3d Extents { get { return new Point3d { X = Data.Delta.X / File.Uor, Y = Data.Delta.Y / File.Uor, Z = Data.Delta.Z / File.Uor }; } }
    }

    public class Views
    {
        internal DgnFile File;
        /// <summary>The view of this number (1 to 8).</summary>
        public View this[int index] { get { return new View { File = File, Data = File.View(index) ?? throw new COMException("No view " + index) }; } }
    }

    public class DesignFile
    {
        internal DgnFile File;
        public ModelReferences Models { get { return new ModelReferences(File); } }
        public Views Views { get { return new Views { File = File }; } }
        public Element GetElementByID64(long id)
        {
            var d = File.Models.SelectMany(m => m.Store).FirstOrDefault(e => e.Id == id);
            return d == null ? null : new Element { Data = d };
        }
    }

    public class Application
    {
        public ModelReference ActiveModelReference { get { return new ModelReference { Model = StandIn.ActiveModel }; } }
        public DesignFile ActiveDesignFile { get { return new DesignFile { File = StandIn.ActiveFile }; } }

        /// <summary>Closes the active file (it is written back) and opens this one.</summary>
        public DesignFile OpenDesignFile(string path, bool readOnly, MsdV7Action action)
        {
            Host.Open(path);
            return ActiveDesignFile;
        }

        public Matrix3d Matrix3dFromAxisAndRotationAngle(int axis, double radians)
        {
            return new Matrix3d { M = DMatrix3d.Rotation(axis, Angle.FromRadians(radians)) };
        }

        /// <summary>A cell of the MS_CELLLIST libraries at an origin in master units; null when there is no such cell.</summary>
        public CellElement CreateCellElement2(string name, ref Point3d origin, ref Point3d scale, bool trueScale, ref Matrix3d rotation)
        {
            var active = StandIn.ActiveFile;
            foreach (var lib in StandIn.FilesOf("MS_CELLLIST"))
            {
                var cell = lib.Models.FirstOrDefault(m => m.ModelName.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (cell == null) continue;
                double unit = trueScale ? lib.MetresPerMaster / active.MetresPerMaster : 1;
                var toMaster = new DTransform3d(DMatrix3d.Scale(1 / lib.Uor)) { Translation = new DPoint3d(-lib.GlobalOrigin.X / lib.Uor, -lib.GlobalOrigin.Y / lib.Uor, -lib.GlobalOrigin.Z / lib.Uor) };
                var place = new DTransform3d(rotation.M * new DMatrix3d(scale.X * unit, 0, 0, 0, scale.Y * unit, 0, 0, 0, scale.Z * unit)) { Translation = new DPoint3d(origin.X, origin.Y, origin.Z) };
                var toUor = new DTransform3d(DMatrix3d.Scale(active.Uor)) { Translation = active.GlobalOrigin };
                var all = toUor * place * toMaster;
                var d = new ElementData { Type = MSElementType.CellHeader, Name = cell.ModelName, Level = active.ActiveLevel, Children = cell.Store.Select(e => e.Clone()).ToList() };
                d.Transform(all);
                d.Origin = toUor.Multiply(new DPoint3d(origin.X, origin.Y, origin.Z));
                d.Matrix = rotation.M;
                return new CellElement { Data = d };
            }
            return null;
        }
    }
}
