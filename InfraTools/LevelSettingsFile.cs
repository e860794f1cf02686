/*
 * Reads, writes and applies text settings files that record, for the active file and each
 * referenced file and model, which levels are shown in a view and which color, line style and
 * weight overrides those levels carry. Write walks the active model and every displayed
 * attachment, writing one filter section per source followed by one level line per level. Read
 * parses such a file back into Sections and keeps any catch-all filter last. Apply matches the
 * active file and each displayed attachment to the first fitting section, writes level overrides
 * into its level cache and switches level display in one viewport through a native call. Read must
 * run before Apply or Dump, because only Read fills Sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Diagnostics;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;
using Welrelix.MSCommon64;

namespace InfraTools
{
    class LevelSettingsFile
    {

        /// <summary>
        /// Supplies the settings file name and the skip options used when writing; it stays null
        /// when the single-argument constructor gets a null filename.
        /// </summary>
        private LevelFormParameters parameters;

        /// <summary>
        /// Filled only by ReadSettingsFile, in match priority order; GetMatchingSection returns the
        /// first section that fits, so order decides which filter wins.
        /// </summary>
        public Collection<FileSection> Sections;

        public string FilePath = null;   // the full path to the settings file
        public string Description = "";  // file description

        /// <summary>
        /// Native call that switches one level on or off in one view for the model reference passed
        /// as a pointer; SetLevelDisplay supplies the pointer.
        /// </summary>
        [DllImport("stdmdlbltin.dll")]
        static extern int mdlView_setLevelDisplay(IntPtr ipDMR, int iViewNumber, int uiLevelID, bool bSet);

        // constructor of the class, with or without specific settings
        internal LevelSettingsFile(string filename)
        {
            // A null filename leaves FilePath null, which makes ReadSettingsFile build a
            // match-everything section instead of reading a file; otherwise the path is split so
            // that FilePath plus parameters.Filename rebuilds it.
            if (filename != null)
            {
                parameters = new LevelFormParameters();
                parameters.Filename = Path.GetFileName(filename);
                FilePath = Path.GetDirectoryName(filename) + "/";
            }
        }
        /// <summary>
        /// FilePath is joined directly to param.Filename with no separator added, so the filename
        /// passed here must be the directory part ending in a separator.
        /// </summary>
        internal LevelSettingsFile(string filename, LevelFormParameters param)
        {
            FilePath = filename;
            parameters = param;
            Description = param.Description;
        }

        /// <summary>
        /// Returns false when the file cannot be read or yields no filter sections; on success
        /// Sections is ready for Apply.
        /// </summary>
        internal bool Read()
        {
            return ReadSettingsFile();
        }

        /// <summary>
        /// The viewport supplies the effective level display that is recorded as each level's
        /// on/off status.
        /// </summary>
        internal bool Write(Viewport viewport)
        {
            return CreateSettingsFile(viewport);
        }

        /// <summary>
        /// Every comment line that contains "Description:" (case-sensitive here) is replaced, and
        /// the whole file is rewritten in the same default encoding, so all other lines keep their
        /// text.
        /// </summary>
        internal void UpdateDescription(string newDescription)
        {
            string lines = "";
            string completeFilePath = FilePath + parameters?.Filename;

            // The FilePath check comes first because a null FilePath means there is no file to
            // edit, even when a file name is set.
            if (FilePath == null || !File.Exists(completeFilePath))
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Filen finns inte");
                return;
            }
            try
            {
                using (StreamReader sr = new StreamReader(completeFilePath, Encoding.Default))
                {
                    string text;
                    while ((text = sr.ReadLine()) != null)
                    {
                        // Example: "#  Description: old" becomes "#  Description: new" after
                        // trimming the new text; a non-comment line containing the word is left
                        // alone.
                        if (text.StartsWith("#") && text.Contains("Description:"))
                        {
                            text = "#  Description: " + newDescription.Trim();
                        }

                        lines += text + Environment.NewLine;
                    }
                }

                // An empty file produces no text, so nothing is written and no message is shown.
                if (lines.Length > 0)
                {
                    File.WriteAllText(completeFilePath, lines, Encoding.Default);
                    DgnHelper.ShowMessage(OutputMessagePriority.Info, "Beskrivningen uppdaterad");
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "UpdateDescription: " + e.Message);
            }
        }

        /// <summary>
        /// Sections must already be filled by Read; an empty collection leaves all levels and
        /// overrides untouched.
        /// </summary>
        internal void Apply(Viewport viewport)
        {
            if (Sections.Count > 0)
                SetLevelsFromSettings(viewport);
        }

        #region ---------------------- Helper methods ----------------------

        /// <summary>
        /// Will read in level settings from a settings file
        ///
        /// Set Sections property to a collection of file sections if parsed OK
        /// </summary>
        /// <returns></returns>
        private bool ReadSettingsFile()
        {
            string line;
            string[] values;
            FileSection masterSection = null, section = null;
            LevelSettings level = null;

            bool ret = true;

            // Sections is replaced on every call, so a second Read discards the previous result
            // even if the new read fails.
            Sections = new Collection<FileSection>();

            // if filename is null, we will read the settings from the active model
            if (FilePath == null)
            {
                // Without a file, a single section with a wildcard file name and one wildcard
                // level line stands in for the settings, so every attachment matches it.
                section = new FileSection("*.*");
                level = new LevelSettings("*@,,,");

                section.LevelSettingsCollection.Add(level);
                Sections.Add(section);

                return ret;
            }

            string completeFilePath = FilePath + parameters.Filename;

            try
            {
                using (var sr = new StreamReader(completeFilePath, Encoding.Default))
                {
                    // Only tabs are stripped from each line; spaces are kept because level names
                    // may contain them.
                    while ((line = sr.ReadLine()) != null)
                    {
                        // strip off heading tabs, blanks are needed for lines
                        line = line.Trim('\t');

                        // skip zero length lines and comments
                        if (line.Length == 0 || line.StartsWith("#"))
                        {
                            string upper = line.ToUpper();
                            if (upper.Contains("DESCRIPTION:"))
                            {
                                line = line.TrimStart('#');
                                Description = line.Replace("Description:", "").Trim();
                            }

                            continue;
                        }

                        // expect format 'Filter=*.dgn,Model' or 'Level=lvlname@symbology'
                        values = line.Split('=');
                        // A line without '=' leaves the keyword empty and is ignored; with several
                        // '=' only the text between the first and second is kept as the value.
                        string keyword = "";
                        string keyvalue = "";

                        if (values.Length > 1)
                        {
                            keyword = values[0].Trim().ToUpper();
                            // The value is upper-cased, so file filters and level names are stored
                            // in upper case; GetMatchingLevel upper-cases both sides before
                            // matching.
                            keyvalue = values[1].Trim().ToUpper();
                        }

                        if (keyword.Equals("FILTER"))
                        {
                            // create a file filter section
                            section = new FileSection(keyvalue);
                            //Pick first filter as master if none exists
                            section.IsMaster = (Sections.Count == 0) ? true : false;

                            // Only the filter values "*" and "*.DGN" count as catch-all; a later
                            // catch-all replaces an earlier one, and level lines that follow it
                            // still go to it through section.
                            if (section.FileName.Equals("*") || section.FileName.Equals("*.DGN"))
                            {
                                // always put catch-all file section last
                                masterSection = section;
                            }
                            else
                            {
                                // add new section to collection
                                Sections.Add(section);
                            }
                        }
                        else if (keyword.Equals("LEVEL"))
                        {
                            // create a level setting
                            level = new LevelSettings(keyvalue);
                            // Level lines that appear before the first Filter line have no section
                            // and are dropped.
                            if (section != null) section.LevelSettingsCollection.Add(level);
                        }
                    }

                    sr.Close();
                }

                // if there is a match all file section, add it last
                if (masterSection != null)
                {
                    // Adding the catch-all after the loop makes GetMatchingSection try every
                    // specific filter before it, e.g. "ROAD*.DGN" is checked before "*.DGN" for an
                    // attachment ROAD1.dgn.
                    Sections.Add(masterSection);
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "ReadSettingsFile: " + ex.Message);
                ret = false;
            }

            // A file with no Filter lines, or a read that failed before any section was added, is
            // reported and makes Read return false.
            if (Sections.Count == 0)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Filen " + completeFilePath + " har inte ett korrekt format");
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Create a settings file
        /// </summary>
        /// <param name="viewport">Viewport to use for reading level display</param>
        /// <returns>True if file was created, else false</returns>
        internal bool CreateSettingsFile(Viewport viewport)
        {
            // Keys are "file,model" strings; with SkipModels they end in ",*", so a file attached
            // several times produces only one section.
            Dictionary<string, FileSection> refModels = new Dictionary<string, FileSection>();

            string completeFilePath = FilePath + parameters.Filename;

            try
            {
                using (StreamWriter sw = new StreamWriter(completeFilePath, false, Encoding.Default))
                {
                    WriteHeader(sw);

                    // start with active model
                    FileSection masterSection = new FileSection("Active file", "!", "*");
                    // The active file section is written first; on reading it is matched by
                    // GetMatchingSection("!", "*") in SetLevelsFromSettings.
                    WriteSectionHeader(sw, masterSection);
                    sw.WriteLine(masterSection.GetDatString(parameters.SkipModels));

                    // The active model is passed as an attachment so the same display lookup and
                    // level cache path serve the active file and the references.
                    WriteLevelsToFile(sw, DgnHelper.GetActiveModel().AsDgnAttachment(), viewport, parameters.SkipOff, parameters.SkipDgnlibs);

                    foreach (DgnAttachment attachment in DgnHelper.GetActiveModel().GetDgnAttachments())
                    {
                        if (!attachment.IsDisplayed)
                            continue;

                        // With SkipModels the key is the attach file name plus ",*"; otherwise it
                        // is the file name, a comma and the referenced model's name.
                        string masterKeyString = attachment.AttachFileName;
                        masterKeyString = (parameters.SkipModels)
                            ? masterKeyString += ",*"
                            : masterKeyString + "," + attachment.GetDgnModel().ModelName;

                        // Without SkipModels every displayed attachment writes its own section,
                        // even when an identical key was already written.
                        if (!refModels.ContainsKey(masterKeyString) || !parameters.SkipModels)
                        {
                            var section = new FileSection(masterKeyString);

                            refModels[masterKeyString] = section;

                            WriteSectionHeader(sw, section);
                            sw.WriteLine(section.GetDatString(parameters.SkipModels));
                            WriteLevelsToFile(sw, attachment, viewport, parameters.SkipOff, parameters.SkipDgnlibs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "CreateSettingsFile: " + ex.Message);
                return false;
            }
            DgnHelper.ShowMessage(OutputMessagePriority.Info, "Filen " + completeFilePath + " sparad", "", OutputMessageAlert.Balloon);

            return true;
        }

        private void WriteLevelsToFile(StreamWriter txtStream, DgnAttachment attachment, Viewport viewPort, bool skipOff, bool skipDgnlib)
        {
            try
            {
                // A null attachment falls back to the active design file's level cache.
                LevelCache levelCache = (attachment == null)
                     ? DgnHelper.GetActiveDesignFile().GetLevelCache() : attachment.GetLevelCache();

                foreach (LevelHandle level in levelCache.GetHandles())
                {
                    if (!level.IsValid)
                        continue;

                    bool isDisplayed = false;
                    // The effective display for this attachment and level in the given viewport
                    // becomes the status written for the level.
                    viewPort.GetViewInformation().GetEffectiveLevelDisplay(out isDisplayed, attachment, level.LevelId);

                    var settings = new LevelSettings
                    {
                        Name = level.Name,
                        Status = isDisplayed,
                    };

                    // Levels that are off are skipped only when skipOff is set; levels that are on
                    // are always written.
                    if (settings.Status || !skipOff)
                    {

                        // A null color writes no color override, so reading it back leaves the
                        // color override off.
                        settings.OverrideColor = !level.OverrideColorOn ? null : (uint?)level.GetOverrideColor().Color;

                        // Negative style numbers are custom line styles and are written by name;
                        // zero and positive numbers are written as digits.
                        int overrideStyle = level.GetOverrideLineStyle().Style;
                        string overrideStyleName = overrideStyle < 0
                            ? LineStyleManager.GetNameFromNumber(overrideStyle, DgnHelper.GetActiveDesignFile())
                            : overrideStyle.ToString();

                        // An empty or missing name becomes null, so the line below writes "-" for
                        // it.
                        overrideStyleName = (overrideStyleName == null || overrideStyleName.Length == 0) ? null : overrideStyleName;

                        // "-" is written whenever the style override is off, whatever style the
                        // level holds.
                        settings.OverrideStyle = (level.OverrideLineStyleOn) ? (overrideStyleName ?? "-") : "-";

                        settings.OverrideWeight = !level.OverrideWeightOn ? null : (uint?)level.OverrideWeight;

                        txtStream.WriteLine(settings.GetDatString());
                    }
                }
            }
            catch (Exception ex)
            {
                // One failing level ends the loop for this attachment, but CreateSettingsFile
                // still writes the remaining attachments.
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "Error processing level: " + ex.Message);
            }
        }


        /// <summary>
        /// Set level settings for attached files and active model
        /// </summary>
        /// <param name="viewport"></param>
        private void SetLevelsFromSettings(Viewport viewport)
        {
            FileSection settings = null;

            // A null viewport means the active viewport is used for display changes and the final
            // redraw.
            Viewport usedViewport = viewport ?? Session.GetActiveViewport();

            // set level overrides on active file
            settings = GetMatchingSection("!", "*");
            // The active file is changed only when a section fits "!" with any model and that
            // section has a non-empty name.
            if (settings != null && settings.Name.Length > 0)
            {
                SetOverrides(DgnHelper.GetActiveDesignFile().GetLevelCache(), settings);
                SetLevels(usedViewport, (DgnHelper.GetActiveModel()).AsDgnAttachment(), settings);
            }

            // and apply to attachments
            foreach (DgnAttachment attachment in (DgnHelper.GetActiveModel()).GetDgnAttachments())
            {
                // Attachments that are not displayed are skipped, matching how CreateSettingsFile
                // wrote them.
                if (!attachment.IsDisplayed)
                    continue;

                // find matching section, attach level overrides
                settings = GetMatchingSection(attachment.AttachFileName, attachment.AttachModelName);
                // An attachment that fits no section keeps its current overrides and level
                // display.
                if (settings != null)
                {
                    // set level overrides on each attachment
                    SetOverrides(attachment.GetLevelCache(), settings);
                    SetLevels(usedViewport, attachment, settings);
                }
            }
            // redraw focal viewport
            DgnHelper.RedrawView(usedViewport.ViewNumber);
        }

        /// <summary>
        /// Apply level overrides based on settings
        /// </summary>
        /// <param name="levelCache"></param>
        /// <param name="section"></param>
        private void SetOverrides(LevelCache levelCache, FileSection section)
        {
            // The active design file resolves color values and line style names for every level
            // cache, including attachments.
            DgnFile file = DgnHelper.GetActiveDesignFile();

            try
            {
                foreach (LevelHandle handle in levelCache.GetHandles())
                {
                    if (!handle.IsValid)
                        continue;

                    // Levels that match no level line are left unchanged; matched levels have each
                    // override set or cleared from the setting.
                    LevelSettings levelSetting = GetMatchingLevel(handle.Name, section);

                    // Both the setting and an edit handle are required before any override is
                    // written.
                    var levelEdit = handle.GetEditHandle();
                    if (levelSetting != null && levelEdit != null)
                    {
                        // set color overrides
                        if (levelSetting.OverrideColor != null)
                        {
                            // Colors are resolved against the active design file.
                            levelEdit.SetOverrideColor(new LevelDefinitionColor((uint)levelSetting.OverrideColor, file));
                            levelEdit.OverrideColorOn = true;
                        }
                        else
                        {
                            levelEdit.OverrideColorOn = false;
                        }

                        // set style overrides
                        if (levelSetting.OverrideStyle != null)
                        {
                            // Any non-null style string is looked up by name in the active design
                            // file to get its style number.
                            int styleNumber = LineStyleManager.GetNumberFromName(levelSetting.OverrideStyle, file);
                            var lineStyleDef = new LevelDefinitionLineStyle(styleNumber, (LineStyleParameters)null, file);
                            levelEdit.SetOverrideLineStyle(lineStyleDef);
                            levelEdit.OverrideLineStyleOn = true;
                        }
                        else
                        {
                            levelEdit.OverrideLineStyleOn = false;
                        }

                        // set weight overrides
                        if (levelSetting.OverrideWeight >= 0)
                        {
                            // The weight check above is false for a null weight, so a missing
                            // weight clears the weight override.
                            levelEdit.OverrideWeight = (uint)levelSetting.OverrideWeight;
                            levelEdit.OverrideWeightOn = true;
                        }
                        else
                        {
                            levelEdit.OverrideWeightOn = false;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "SetOverrides: " + ex.Message);
            }
            finally
            {
                // Write runs in finally, so edits made before an exception are still stored in the
                // level cache.
                levelCache.Write();
            }
        }

        /// <summary>
        /// Set level display settings
        /// </summary>
        /// <param name="viewport"></param>
        /// <param name="attachment"></param>
        /// <param name="section"></param>
        private void SetLevels(Viewport viewport, DgnAttachment attachment, FileSection section)
        {
            // The attachment may be null (active file); viewport and section may not.
            if (viewport == null || section == null)
            {
                DgnHelper.ShowMessage(OutputMessagePriority.Error, "SetLevels: parameters cannot be null");
                return;
            }

            LevelCache levelCache = (attachment == null)
                ? DgnHelper.GetActiveDesignFile().GetLevelCache() : attachment.GetLevelCache();

            // Only levels whose Display flag is set are touched; others keep their current state
            // in the view.
            foreach (LevelHandle level in levelCache.GetHandles())
            {
                // Each such level is first turned off, then back on only if a matching level line
                // has status on, so unmatched levels end up off.
                if (level.Display)
                {
                    // turn off level in viewport
                    SetLevelDisplay(attachment, viewport.ViewNumber, (int)level.LevelId, false);

                    // The first matching level line decides, so an earlier wildcard line can hide
                    // a later specific line for the same level.
                    LevelSettings setting = GetMatchingLevel(level.Name, section);
                    if (setting != null && setting.Status)
                    {
                        SetLevelDisplay(attachment, viewport.ViewNumber, (int)level.LevelId, true);
                    }
                }
            }
        }

        /// <summary>
        /// A null attachment means the active model's native reference is used.
        /// </summary>
        public static int SetLevelDisplay(DgnAttachment attachment, int iViewNumber, int levelId, bool bSet)
        {
            IntPtr nativeRef = (attachment == null)
                ? (DgnHelper.GetActiveModel()).GetNative() : attachment.GetNative();

            //Returns a SUCCESS(0) or ERROR(-1) value
            return mdlView_setLevelDisplay(nativeRef, iViewNumber, levelId, bSet);
        }

        /// <summary>
        /// Returns the first section whose file and model patterns both match, or null; order of
        /// Sections therefore sets priority.
        /// </summary>
        private FileSection GetMatchingSection(string filename, string modelname)
        {
            foreach (FileSection section in Sections)
            {
                if (InfraUtils.IsMatchStr(filename, section.FileName) && InfraUtils.IsMatchStr(modelname, section.ModelName))
                {
                    return section;
                }
            }
            return null;
        }

        /// <summary>
        /// Both names are upper-cased before matching, so level matching ignores case.
        /// </summary>
        private LevelSettings GetMatchingLevel(string levelname, FileSection section)
        {
            foreach (LevelSettings lev in section.LevelSettingsCollection)
            {
                // The section's own level name acts as the pattern, e.g. a "*" line matches every
                // level.
                if (InfraUtils.IsMatchStr(levelname.ToUpper(), lev.Name.ToUpper()))
                {
                    return lev;
                }
            }
            return null;
        }

        /// <summary>
        /// The blank line and surrounding comment lines are skipped when reading, since empty lines
        /// and lines starting with "#" are ignored.
        /// </summary>
        private void WriteSectionHeader(StreamWriter sw, FileSection section)
        {
            sw.WriteLine("");
            sw.WriteLine("#");
            sw.WriteLine("#---- File: " + section.Name + " --------------------------");
            sw.WriteLine("#");
        }

        /// <summary>
        /// The Description line here is found again by ReadSettingsFile and rewritten by
        /// UpdateDescription; every other header line is a comment.
        /// </summary>
        private void WriteHeader(StreamWriter sw)
        {
            sw.WriteLine("#----------------------------------------------------------------------");
            sw.WriteLine("#");
            sw.WriteLine("#  Description: " + Description);
            sw.WriteLine("#");
            sw.WriteLine("#  Copyright 2025 - Dalralia IT AB, Welrelix Consulting AB");
            sw.WriteLine("#");
            sw.WriteLine("#  Date: " + DateTime.Now.ToString("yyyy-MM-dd"));
            sw.WriteLine("#");
            sw.WriteLine("#  History: Created with ZALLERA ");
            sw.WriteLine("#");
            sw.WriteLine("#  Syntax: Filter= is the file filter, defined as:");
            sw.WriteLine("#          Filter=[FileName.dgn],[Model] or");
            sw.WriteLine("#          Filter=[MSTN variabel]:[FileName.dgn],[Model] or");
            sw.WriteLine("#          Filter=! (active file)");
            sw.WriteLine("#          the [FileName.dgn] and [Model] can contain '?' or '*' characters.");
            sw.WriteLine("#");
            sw.WriteLine("#          First part: Level name");
            sw.WriteLine("#          Level=            defines levels which should be turned on. By default, all");
            sw.WriteLine("#                            levels will be tured off.");
            sw.WriteLine("#          Level= *        , means all levels on.");
            sw.WriteLine("#          Level= Level 1  , means level with level name 'Level 1' will be");
            sw.WriteLine("#                            turned on.");
            sw.WriteLine("#          Level= -Level 2 , means level with level name 'Level 2' will be");
            sw.WriteLine("#                            turned off (should follow by Level=*).");
            sw.WriteLine("#");
            sw.WriteLine("#          Second part: Level symbology (optional)");
            sw.WriteLine("#          '@[Color],[Style],[Weight],[Fill color]' defines override symbology");
            sw.WriteLine("#");
            sw.WriteLine("#          Example: 'Level=Track@-,-,1,-'");
            sw.WriteLine("#          Elements on level 'Track' will have weight overrides, i.e. elements will");
            sw.WriteLine("#          be shown with weight 1.");
            sw.WriteLine("#");
            sw.WriteLine("#          Valid values:");
            sw.WriteLine("#          Color:   0-255 or RGB values as R:G:B");
            sw.WriteLine("#          Style:   0-7 or custom linestyle name");
            sw.WriteLine("#          Weight:  0-31");
            sw.WriteLine("#          Fill color: 0-255 or RGB values as R:G:B (not used)");
            sw.WriteLine("#");
            sw.WriteLine("#          Value ' - ' will turn off symbology override for the specified position");
            sw.WriteLine("#");
            sw.WriteLine("#----------------------------------------------------------------------");
        }

        #endregion

        /// <summary>
        /// Prints every section and its level lines as settings file text; Debug.Print only
        /// produces output in debug builds.
        /// </summary>
        public void Dump()
        {
            foreach (FileSection section in Sections)
            {
                // False is passed so the model part is kept in each section line.
                Debug.Print(section.GetDatString(false));
                foreach (LevelSettings lev in section.LevelSettingsCollection)
                {
                    if (lev != null)
                        Debug.Print(lev.GetDatString());
                }
            }
        }
    }

}
