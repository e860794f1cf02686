/*
 * Checks two diagnostic key-ins: the version message and the colour-string test.
 */
using System;
using Xunit;

namespace InfraTools.Tests
{
    public class HostTests
    {
        [Fact]
        public void VersionKeyinShowsVersionAndBuildDate()
        {
            var w = new Workspace();
            w.Keyin("INFRATOOLS VERSION");
            var v = typeof(Commands).Assembly.GetName().Version;
            // The expected date is the assembly build number counted as days from the base date
            // used here. InRange then requires that build to be from today or yesterday.
            string date = new DateTime(2000, 1, 1).AddDays(v.Build).ToShortDateString();
            Assert.Equal("Version 1.2 (" + date + ") Copyright Dalralia IT, Welrelix Consulting AB 2025", w.LastMessage);
            Assert.InRange((DateTime.Today - new DateTime(2000, 1, 1).AddDays(v.Build)).TotalDays, 0, 1);
        }

        [Fact]
        public void TestKeyinShowsErrorOnlyForAStringThatIsNoColour()
        {
            var w = new Workspace();
            // Both an RGB triple and a plain index count as colours, and neither posts a message.
            w.Keyin("INFRATOOLS TEST 255,0,0", "INFRATOOLS TEST 12");
            Assert.Empty(StandInHost.Host.Messages);
            w.Keyin("INFRATOOLS TEST nonsense");
            Assert.Equal("ERROR", w.LastMessage);
        }
    }
}
