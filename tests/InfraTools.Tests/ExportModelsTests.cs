/*
 * Drives the model export dialog and the UNNEST key-in through a fresh Workspace, then checks
 * which models end up in which files. Each test opens the dialog by key-in and finds its controls
 * by name. Click answers the modal message boxes a button raises. Exported files are read back as
 * XML to list their model names or the logical names of their attachments.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static InfraTools.Tests.Workspace;

namespace InfraTools.Tests
{
    public class ExportModelsTests
    {
        /// <summary>Clicks a button and answers each message box it shows; returns their texts.</summary>
        static List<string> Click(Button button, DialogResult answer)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks on the UI thread, and it also ticks inside a message
            // box's modal loop. That lets it close boxes while PerformClick is still waiting for
            // them.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Boxes are found by type name. The list is copied with ToList, so OpenForms is
                // not enumerated while boxes are being closed.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    // The box text is read by reflection from a non-public field. If that field is
                    // absent, this line throws.
                    shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    // Setting DialogResult on a modal form ends its modal loop, so the button's
                    // handler resumes with this answer.
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            button.PerformClick();
            // Stopped once the click returns, so later boxes are not answered. The list holds one
            // text per box, in the order the boxes were seen.
            timer.Stop();
            return shown;
        }

        static ExportModelsForm Open(Workspace w)
        {
            w.Keyin("INFRATOOLS EXPORTMODELS");
            // Takes the most recently opened ExportModelsForm, so a dialog left open by an earlier
            // key-in is not picked.
            return Application.OpenForms.OfType<ExportModelsForm>().Last();
        }

        /// <summary>
        /// Searches nested controls as well. Single throws unless exactly one control has the name.
        /// </summary>
        static T Get<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true).Single(); }

        static string[] ModelsOf(string file)
        {
            // Loads the .dgn file as XML and returns the name attribute of each top-level model
            // element, in file order.
            return System.Xml.Linq.XElement.Load(file).Elements("model").Select(m => (string)m.Attribute("name")).ToArray();
        }

        [Fact]
        public void ExportsTheCheckedSheetsEachToItsOwnFile()
        {
            var w = new Workspace();
            var form = Open(w);
            var list = Get<ListView>(form, "ListView_Models");
            Assert.Equal(w.Dir, Get<TextBox>(form, "TextBox_ExportFolder").Text);
            // Each row is compared as name|type|description|checked; only the two Sheet models
            // start out checked.
            Assert.Equal(new[] { "Default|Design|Huvudmodell|False", "Plan|Drawing|Ritning|False", "Blad1|Sheet|Blad 1|True", "Blad2|Sheet|Blad 2|True" },
                list.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text + "|" + i.SubItems[2].Text + "|" + i.Checked));
            Directory.CreateDirectory(w.PathOf("ut"));
            Get<TextBox>(form, "TextBox_ExportFolder").Text = w.PathOf("ut");

            // Cancelling the confirmation shows exactly one box and writes nothing into the
            // folder.
            Assert.Single(Click(Get<Button>(form, "Button_Export"), DialogResult.Cancel));
            Assert.Empty(Directory.GetFiles(w.PathOf("ut")));

            var shown = Click(Get<Button>(form, "Button_Export"), DialogResult.OK);
            // Answering OK leads to a summary box. Carriage returns are stripped so the text
            // compares the same under either line ending.
            Assert.Equal("Exporterade 2 modeller till \n" + w.PathOf("ut") + "/", shown.Last().Replace("\r", ""));
            Assert.Equal(new[] { "Blad1" }, ModelsOf(w.PathOf("ut/Blad1.dgn")));
            Assert.Equal(new[] { "Blad2" }, ModelsOf(w.PathOf("ut/Blad2.dgn")));
            // Exporting leaves the active file open with all four of its models.
            Assert.Equal(w.PathOf("sample.dgn"), StandInHost.Host.ActiveFile.GetFileName());
            Assert.Equal(new[] { "Default", "Plan", "Blad1", "Blad2" }, ModelsOf(w.PathOf("sample.dgn")));
        }

        [Fact]
        public void ExportUnNestsWhenAskedAndRefusesAMissingFolder()
        {
            var w = new Workspace();
            var form = Open(w);
            var list = Get<ListView>(form, "ListView_Models");
            // Only Default is checked, so the export writes just Default.dgn.
            foreach (ListViewItem i in list.Items) i.Checked = i.Text == "Default";
            Get<CheckBox>(form, "CheckBox_Unnest").Checked = true;
            Click(Get<Button>(form, "Button_Export"), DialogResult.OK);
            // With un-nesting on, the exported model lists the two direct attachments plus the two
            // nested ones copied in.
            var logical = System.Xml.Linq.XElement.Load(w.PathOf("Default.dgn")).Element("model").Elements("attachment").Select(a => (string)a.Attribute("logical"));
            Assert.Equal(new[] { "Grund", "Ref2", "Ledningar", "Ledningsplan" }, logical);

            Get<TextBox>(form, "TextBox_ExportFolder").Text = w.PathOf("saknas");
            // A folder that does not exist yields a single box naming it, and nothing is exported.
            Assert.Equal(new[] { "Mappen " + w.PathOf("saknas") + " finns inte" }, Click(Get<Button>(form, "Button_Export"), DialogResult.OK));
        }

        [Fact]
        public void UnNestCopiesNestedAttachmentsOnce()
        {
            var w = new Workspace();
            // A pattern matching no attachment copies nothing. Gr* matches Grund, whose two nested
            // attachments are then copied in.
            w.Keyin("INFRATOOLS UNNEST X*");
            Assert.Equal("Kopierade in 0 nestade referensfiler", w.LastMessage);
            w.Keyin("INFRATOOLS UNNEST Gr*");
            Assert.Equal("Kopierade in 2 nestade referensfiler", w.LastMessage);
            // The last attachment is one of the copies; it points at ref2.dgn model Plan and
            // carries its own level list.
            var copied = Model.GetDgnAttachments().Last();
            Assert.Equal(new[] { "ref2.dgn", "Plan", "Ledningsplan" }, new[] { copied.AttachFileName, copied.AttachModelName, copied.LogicalName });
            Assert.Equal(new[] { "Default", "El" }, copied.GetLevelCache().GetHandles().Select(l => l.Name));
            // With no pattern, every attachment is considered, yet the test expects 0, so nested
            // attachments already copied are not copied again.
            w.Keyin("INFRATOOLS UNNEST");
            Assert.Equal("Kopierade in 0 nestade referensfiler", w.LastMessage);
            w.Keyin("exit");
            // After exit the saved file holds four attachments: the two originals and the two
            // copies.
            Assert.Equal(4, System.Xml.Linq.XElement.Load(w.PathOf("sample.dgn")).Element("model").Elements("attachment").Count());
        }
    }
}
