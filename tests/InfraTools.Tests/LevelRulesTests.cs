/*
 * Unit tests for the level rule text format: LevelSettings lines, FileSection filters, wildcard
 * matching, and reading whole .dat files.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace InfraTools.Tests
{
    public class LevelRulesTests
    {
        [Fact]
        public void LevelSettingsParseAndWriteBack()
        {
            new Workspace();
            // A leading minus marks the level off. After @ come colour, style, weight and fill,
            // and a - leaves that override unset.
            var off = new LevelSettings("-CL@245,0,2,-");
            Assert.Equal("CL", off.Name);
            Assert.False(off.Status);
            Assert.Equal(245u, off.OverrideColor);
            Assert.Equal("0", off.OverrideStyle);
            Assert.Equal(2u, off.OverrideWeight);
            Assert.Null(off.OverrideFill);
            Assert.Equal("Level = -CL@245,0,2,-", off.GetDatString());

            // Colours may be given as R:G:B. Writing back gives an unset style as empty text
            // rather than -, while an unset weight stays -.
            var rgb = new LevelSettings("SK@255:0:0,-,-,1:2:3");
            Assert.True(rgb.Status);
            Assert.Null(rgb.OverrideStyle);
            Assert.Null(rgb.OverrideWeight);
            Assert.Equal("Level = SK@255:0:0,,-,1:2:3", rgb.GetDatString());

            // A LevelSettings built without parsing writes every override as -.
            Assert.Equal("Level = Plain@-,-,-,-", new LevelSettings { Name = "Plain", Status = true }.GetDatString());
        }

        [Fact]
        public void FileSectionsAndWildcards()
        {
            var s = new FileSection("ref1.dgn,Default");
            Assert.Equal(new[] { "ref1.dgn", "Default" }, new[] { s.FileName, s.ModelName });
            // GetDatString(true) writes * in place of the model name; a section without a model
            // gets * either way.
            Assert.Equal("Filter = ref1.dgn,*", s.GetDatString(true));
            Assert.Equal("Filter = *.dgn,*", new FileSection("*.dgn").GetDatString(false));

            // Matching ignores case, and * matches any text, but the whole name must match, not
            // just a prefix.
            Assert.True(InfraUtils.IsMatchStr("ref1.dgn", "REF*.DGN"));
            Assert.True(InfraUtils.IsMatchStr("!", "*"));
            Assert.False(InfraUtils.IsMatchStr("ref2.dgn", "ref1.dgn"));
            Assert.False(InfraUtils.IsMatchStr("Byggnader", "Bygg"));
            Assert.False(InfraUtils.IsMatchStr("Grund", "Grundx"));
            // Regex characters such as ( and [ are taken literally, so a lone ( neither throws nor
            // matches.
            Assert.False(InfraUtils.IsMatchStr("a", "("));
            Assert.True(InfraUtils.IsMatchStr("ref(1)[2].dgn", "ref(1)[2].dgn"));
        }

        [Fact]
        public void ReadPutsTheCatchAllSectionLastAndRefusesAWrongFormat()
        {
            var w = new Workspace();
            File.WriteAllLines(w.PathOf("a.dat"), new[] { "#  Description: Test", "Filter = *.dgn", "Level = *", "Filter = ref1.dgn,Plan", "Level = -Träd" });
            var file = new LevelSettingsFile(w.PathOf("a.dat"));
            // Read takes the description from the comment header, uppercases names, and puts the
            // *.dgn catch-all section after the specific one.
            Assert.True(file.Read());
            Assert.Equal("Test", file.Description);
            Assert.Equal(new[] { "REF1.DGN", "*.DGN" }, file.Sections.Select(x => x.FileName));
            Assert.Equal("TRÄD", file.Sections[0].LevelSettingsCollection.Single().Name);

            File.WriteAllLines(w.PathOf("b.dat"), new[] { "Level = *" });
            // A file holding only a Level line is refused, and a format message is posted.
            Assert.False(new LevelSettingsFile(w.PathOf("b.dat")).Read());
            Assert.EndsWith("har inte ett korrekt format", w.LastMessage);
        }
    }
}
