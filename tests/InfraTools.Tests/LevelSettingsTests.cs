/*
 * Drives the level settings dialog: listing .dat files, saving the levels of a picked view,
 * applying a file to one or all views, and resetting. Open points LOCALAPPDATA and
 * ZALLERA_LEVELS_DIR at the workspace before the key-in. The dialog then lists the workspace's
 * standard.dat and saves user files under local/TRVADM. View picks are made by key-ins such as
 * xy=10,10 after a button has set the prompt. Results are checked in the written file and in each
 * view's off lists and level overrides.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static InfraTools.Tests.Workspace;

namespace InfraTools.Tests
{
    public class LevelSettingsTests
    {
        // sample.dgn: levels Default(1), Väg(2: colour 3, style 2), Text(3: off in view 1), Skyltar(4: RGB 0:0:255, style Streckad);
        // attachments Grund (ref1.dgn: Default, Byggnader (colour 5), Träd (off in view 1)) and Ref2 (ref2.dgn: Default, El)
        static LevelSettingsForm Open(Workspace w)
        {
            // These are set before the key-in that opens the dialog. The TRVADM folder is created
            // so saving has a folder to write into.
            Environment.SetEnvironmentVariable("LOCALAPPDATA", w.PathOf("local"));
            Environment.SetEnvironmentVariable("ZALLERA_LEVELS_DIR", w.Dir + "/");
            Directory.CreateDirectory(w.PathOf("local/TRVADM"));
            w.Keyin("INFRATOOLS LEVELS");
            return Application.OpenForms.OfType<LevelSettingsForm>().Last();
        }

        static T Get<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true).Single(); }

        static string[] Listed(Form f)
        {
            // Each row is returned as file name|description.
            return Get<ListView>(f, "ListView_SettingsFiles").Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text).ToArray();
        }

        /// <summary>
        /// View n of the active file. Its OffFor lists the level ids turned off for a given model
        /// or attachment.
        /// </summary>
        static Bentley.DgnPlatformNET.ViewData View(int n) { return StandInHost.Host.ActiveFile.View(n); }

        [Fact]
        public void SavesTheLevelsOfAPickedView()
        {
            var w = new Workspace();
            w.Keyin("INFRATOOLS UNNEST Grund"); // ref2.dgn, Default is now attached twice
            var form = Open(w);
            Assert.Equal(new[] { "standard.dat|Vägar och byggnader" }, Listed(form));
            Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
            Get<TextBox>(form, "TextBox_Filename").Text = "mina";
            Get<TextBox>(form, "TextBox_Description").Text = "Mina lager";
            Get<Button>(form, "Button_Save").PerformClick();
            // Saving first asks for a view; the file is written only after the pick.
            Assert.Equal("Välj en vy...", StandInHost.Host.Prompt);
            w.Keyin("xy=10,10");

            // Comment and blank lines are dropped, so only Filter and Level lines are compared.
            var lines = File.ReadAllLines(w.PathOf("local/TRVADM/mina.dat")).Where(l => !l.StartsWith("#") && l.Length > 0).ToArray();
            Assert.Contains("#  Description: Mina lager", File.ReadAllLines(w.PathOf("local/TRVADM/mina.dat")));
            // The active model comes first as !,* and is followed by one section per attachment,
            // including the copied nested ones. Text and Träd are left out because they are off in
            // the picked view.
            Assert.Equal(new[]
            {
                "Filter = !,*", "Level = Default@-,-,-,-", "Level = Väg@3,2,-,-", "Level = Skyltar@0:0:255,Streckad,-,-",
                "Filter = ref1.dgn,Default", "Level = Default@-,-,-,-", "Level = Byggnader@5,-,-,-",
                "Filter = ref2.dgn,Default", "Level = Default@-,-,-,-", "Level = El@-,-,-,-",
                "Filter = ref2.dgn,Default", "Level = Default@-,-,-,-", "Level = El@-,-,-,-",
                "Filter = ref2.dgn,Plan", "Level = Default@-,-,-,-", "Level = El@-,-,-,-",
            }, lines);

            Get<TabControl>(form, "tabControl1").SelectedIndex = 0;
            // After saving, the new user file is listed first with a * mark.
            Assert.Equal(new[] { "*mina.dat|Mina lager", "standard.dat|Vägar och byggnader" }, Listed(form));
            Get<TabControl>(form, "tabControl1").SelectedIndex = 1;

            // A description-only update rewrites just the header and needs no view pick.
            Get<CheckBox>(form, "CheckBox_UpdateDescriptionOnly").Checked = true;
            Get<TextBox>(form, "TextBox_Description").Text = "Ny beskrivning";
            Get<Button>(form, "Button_Save").PerformClick();
            Assert.Equal("Beskrivningen uppdaterad", w.LastMessage);
            Assert.Contains("#  Description: Ny beskrivning", File.ReadAllLines(w.PathOf("local/TRVADM/mina.dat")));
        }

        [Fact]
        public void AppliesAFileToAPickedViewAndResetsAllByLevel()
        {
            var w = new Workspace();
            var form = Open(w);
            var list = Get<ListView>(form, "ListView_SettingsFiles");
            // The first row is standard.dat. With AllViews off, applying waits for a view pick,
            // made here in view 2.
            list.Items[0].Selected = true;
            Get<CheckBox>(form, "CheckBox_AllViews").Checked = false;
            Get<Button>(form, "Button_Apply").PerformClick();
            w.Keyin("view 2", "xy=10,10");

            // In view 2 the file turns off levels 1, 3 and 4 of the active model and 1 and 3 of
            // Grund, and leaves Ref2 alone. View 1 keeps only its own Text level off.
            Assert.Equal(new[] { 1, 3, 4 }, View(2).OffFor("model:Default").OrderBy(x => x));
            Assert.Equal(new[] { 1, 3 }, View(2).OffFor("attachment:Grund").OrderBy(x => x));
            Assert.Empty(View(2).OffFor("attachment:Ref2"));
            Assert.Equal(new[] { 3 }, View(1).OffFor("model:Default"));
            var vag = Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnFile().GetLevelCache().GetLevelByName("Väg");
            // Väg gets colour and weight overrides from the file but no line style override.
            Assert.True(vag.OverrideColorOn && vag.OverrideWeightOn && !vag.OverrideLineStyleOn);
            Assert.Equal(5u, vag.GetOverrideColor().Color);
            Assert.Equal(3u, vag.OverrideWeight);
            var att = Model.GetDgnAttachments().First(a => a.LogicalName == "Grund");
            // Overrides set on the active file do not reach Byggnader in the Grund attachment.
            Assert.False(att.GetLevelCache().GetLevelByName("Byggnader").OverrideColorOn);

            // The reset key-in ends the pending pick and view 1 is made active. With AllViews on,
            // ResetAll acts without a pick.
            w.Keyin("reset", "view 1");
            Get<CheckBox>(form, "CheckBox_AllViews").Checked = true;
            Get<Button>(form, "Button_ResetAll").PerformClick();
            // Resetting turns every level back on in view 1. It also clears all colour, style and
            // weight overrides in both the active file and the attachment.
            Assert.Empty(View(1).OffFor("model:Default"));
            Assert.Empty(View(1).OffFor("attachment:Grund"));
            Assert.DoesNotContain(new Bentley.DgnPlatformNET.FileLevelCache[] { StandInHost.Host.ActiveFile.GetLevelCache(), att.GetLevelCache() }
                .SelectMany(c => c.GetHandles()), l => l.OverrideColorOn || l.OverrideLineStyleOn || l.OverrideWeightOn);
        }

        [Fact]
        public void DoubleClickOpensTheFileInNotepad()
        {
            var w = new Workspace();
            // A shell script named notepad.exe records its first argument. Putting the workspace
            // first on PATH shows which file the double-click opens.
            File.WriteAllText(w.PathOf("notepad.exe"), "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/opened.txt\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + w.PathOf("notepad.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", w.Dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            var list = Get<ListView>(Open(w), "ListView_SettingsFiles");
            list.Items[0].Selected = true;
            // OnDoubleClick is protected, so it is invoked by reflection to raise the list's
            // DoubleClick event.
            typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            // The script runs as a separate process, so the test polls for its output for up to 5
            // s (50 × 100 ms).
            for (int i = 0; i < 50 && !File.Exists(w.PathOf("opened.txt")); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(w.Dir + "/standard.dat", File.ReadAllText(w.PathOf("opened.txt")).Trim());
        }

        [Fact]
        public void MistakesTheDialogChecks()
        {
            var w = new Workspace();
            var form = Open(w);
            // With no file selected, Apply reports that no settings file was chosen.
            Get<Button>(form, "Button_Apply").PerformClick();
            Assert.Equal("Ingen inställningsfil har valts", w.LastMessage);
            // Cleared so the next check sees only the message from Save.
            StandInHost.Host.Messages.Clear();
            Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
            Get<Button>(form, "Button_Save").PerformClick();
            Assert.Equal("Ingen inställningsfil har valts", w.LastMessage);
            // A description-only update of a file that does not exist reports the file missing.
            Get<TextBox>(form, "TextBox_Filename").Text = "saknas";
            Get<CheckBox>(form, "CheckBox_UpdateDescriptionOnly").Checked = true;
            Get<Button>(form, "Button_Save").PerformClick();
            Assert.Contains("Filen finns inte", StandInHost.Host.Messages);
        }

    }
}
