/*
 * Options for saving level settings. Assigning Filename adds .dat unless it already ends so in any
 * letter case, so views becomes views.dat and a null value throws.
 */
using System;

namespace InfraTools
{
    class LevelFormParameters
    {
        private string filename = null;
        public string Filename
        {
            set { filename = value.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) ? value : value + ".dat"; }
            get { return filename; }
        }

        public string Description;
        public bool SkipOff;
        public bool SkipModels;
        public bool SkipDgnlibs;

    }
}
