/*
 * Describes one file and model filter. It is parsed from a file,model string or built from parts,
 * holds a collection of LevelSettings, and renders itself as a Filter line.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Bentley.MstnPlatformNET.InteropServices;

namespace InfraTools
{
    class FileSection
    {
        public string Name;
        public string FileName;
        public string ModelName;
        public bool IsMaster = false;

        public Collection<LevelSettings> LevelSettingsCollection = new Collection<LevelSettings>();

        public FileSection()
        {
            Name = "*";
            FileName = "*";
            ModelName = "*";
            IsMaster = false;
        }

        public FileSection(string name, string fileName, string modelName)
        {
            Name = name;
            FileName = fileName;
            ModelName = modelName;
        }

        public FileSection(string sectionStr)
        {
            string str = sectionStr.Trim();

            // Without a comma, the whole string is the file name and the model defaults to *; Name
            // keeps the untrimmed input.
            if (!str.Contains(","))
            {
                Name = sectionStr;
                FileName = str;
                ModelName = "*";
            }
            else
            {
                // Only the first two parts are used: a.dgn,Design gives FileName a.dgn and
                // ModelName Design, and Name is the trimmed whole string.
                string[] strArr = str.Split(',');
                Name = str;
                FileName= strArr[0];
                ModelName = strArr[1];
            }
        }

        public string GetDatString(bool skipModel)
        {
            // skipModel widens the filter to every model, for example Filter = a.dgn,*.
            string model = skipModel ? "*" : ModelName;
            return "Filter = " + FileName + "," + model;
        }

    }
}
