using System;
using System.IO;
using System.Linq;
using StandInHost;

namespace InfraTools.Tests
{
    /// <summary>A folder with copies of the sample files, opened in the host with the add-in loaded.</summary>
    public class Workspace
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "infratools-" + Guid.NewGuid().ToString("N"));

        public Workspace(string design = "sample.dgn")
        {
            Directory.CreateDirectory(Dir);
            string samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
            foreach (var f in Directory.GetFiles(samples)) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            Environment.SetEnvironmentVariable("MS_CELLLIST", Path.Combine(Dir, "cells.cel"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
            Host.Messages.Clear();
            Host.Open(Path.Combine(Dir, design));
            Keyin("mdl load " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InfraTools.dll"));
        }

        public string Path_(string name) { return Path.Combine(Dir, name); }

        public void Keyin(params string[] keyins)
        {
            foreach (var k in keyins) Host.Keyin(k);
        }

        public string LastMessage { get { return Host.Messages.LastOrDefault(); } }
    }
}
