/*
 * Gives each test its own temporary folder holding copies of the sample files, then points the
 * environment at those copies and closes leftover forms. It also clears the shared host's message
 * log, opens the design and loads the add-in, in that order. Helpers then send key-ins, read the
 * last message and active model, find tool settings controls, and read back cell origins and
 * rotations.
 */
using System;
using System.IO;
using System.Linq;
using StandInHost;

namespace InfraTools.Tests
{
    /// <summary>A folder with copies of the sample files, opened in the host with the add-in loaded.</summary>
    public class Workspace
    {
        /// <summary>
        /// The GUID in N format makes each folder name unique, so copies made by different tests
        /// never collide.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "infratools-" + Guid.NewGuid().ToString("N"));

        public Workspace(string design = "sample.dgn")
        {
            Directory.CreateDirectory(Dir);
            string samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
            foreach (var f in Directory.GetFiles(samples)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            // These are set before the design opens and the add-in loads, so both steps see the
            // copied cell library, design library and config folder.
            Environment.SetEnvironmentVariable("MS_CELLLIST", Path.Combine(Dir, "cells.cel"));
            Environment.SetEnvironmentVariable("MS_DGNLIBLIST", Path.Combine(Dir, "lib.dgnlib"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            // ToList takes a snapshot of the open forms, because closing a form changes OpenForms
            // while the loop is running.
            foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) f.Close();
            // Clearing the log lets LastMessage and message counts see only this workspace's
            // output.
            Host.Messages.Clear();
            Host.Open(Path.Combine(Dir, design));
            Keyin("mdl load " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfraTools.dll"));
        }

        public string PathOf(string name) { return Path.Combine(Dir, name); }

        public void Keyin(params string[] keyins)
        {
            foreach (var k in keyins) Host.Keyin(k);
        }

        /// <summary>
        /// Returns null when no message has been logged.
        /// </summary>
        public string LastMessage { get { return Host.Messages.LastOrDefault(); } }

        public static Bentley.DgnPlatformNET.DgnModel Model { get { return Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnModel(); } }

        /// <summary>A control of the tool settings window.</summary>
        public static T Setting<T>(string name) where T : System.Windows.Forms.Control
        {
            return (T)Bentley.MstnPlatformNET.WinForms.Adapter.ToolSettings.Controls.Find(name, true).Single();
        }

        /// <summary>Origin (master units) and rotation about Z (degrees) of a cell.</summary>
        public static Tuple<Bentley.GeometryNET.DPoint3d, double> Cell(Bentley.DgnPlatformNET.Elements.Element e)
        {
            var cell = (Bentley.DgnPlatformNET.Elements.CellHeaderElement)e;
            Bentley.GeometryNET.DPoint3d o;
            Bentley.GeometryNET.DMatrix3d m;
            cell.GetSnapOrigin(out o);
            cell.GetOrientation(out m);
            // The snap origin is converted to master units. The rotation is the XY angle of the
            // cell's X axis, rounded to 6 places so that exact equality asserts hold.
            return Tuple.Create(Welrelix.MSCommon64.DgnHelper.UOR2MU(o), Math.Round(m.GetColumn(0).AngleXY.Degrees, 6));
        }

        public static void AssertPoint(double x, double y, double z, Bentley.GeometryNET.DPoint3d p)
        {
            Xunit.Assert.Equal(x, p.X, 6);
            Xunit.Assert.Equal(y, p.Y, 6);
            Xunit.Assert.Equal(z, p.Z, 6);
        }
    }
}
