/*
 * One level's on/off state and optional display overrides, read from and written back to a single
 * DAT line of the form [-]name@color,style,weight,fill. Colors are turned to and from color
 * indices through the active model's color conversion, so parsing and writing depend on the active
 * model. Null overrides and a style of - mean no override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET.InteropServices;

using Welrelix.MSCommon64;

namespace InfraTools
{
    class LevelSettings
    {
        public string Name;
        public bool Status;             // on/off
        public uint? OverrideColor;     // Färgindex
        public uint? OverrideWeight;    // Linjetjocklek
        public string OverrideStyle;    // Linjestil
        public uint? OverrideFill;      // Fyllnadsfärg

        public LevelSettings()
        {
            Name = "*";                     // Namn inkl. alla andra parametrar
            // The default instance is off, unlike a parsed line without a leading dash, which is
            // on.
            Status = false;  
            OverrideColor = null;  
            OverrideWeight = null; 
            OverrideStyle = "-";   
            OverrideFill = null;    
        }

        public LevelSettings(string levelString)
        {
            // Format i strängen är <Nivåstatus><Nivånamn>@<Nivåfärg>,<Linjestil>,<Linjevikt>,<FyllnadsFärg>
            // Exempel:
            //  CL@245,0,2,- - grå, heldragen, tjock linje, ingen fyllnad
            //  CL@-,3,-,- - grå, streckad, förvald linjevikt, ingen fyllnad
            //  SK@213,-,-,- - röd, förvald linjestil, förvald linjevikt, ingen fyllnad
            //  GARASJE@137,0,3,-234  - blå, heldragen, linjevikt 3, grön fyllnad"

            string[] strArr;
            string name;
            List<string> displayStrArr = new List<string>();
            bool status = true;


            // Without @ the line holds only the name, so every override keeps its default.
            if (levelString.Contains("@"))
            { 
                strArr = levelString.Trim().Split('@');
                name = strArr[0].Trim();
                displayStrArr = strArr[1].Split(',').ToList();
            }
            else
            {
                name = levelString.Trim();
            }

            if (name.StartsWith("-"))
            {
                // All leading dashes are stripped and mark the level off: -SK@213,-,-,- gives Name
                // SK and Status false.
                name = name.TrimStart('-');
                status = false;
            }

            Name = name;
            Status = status;

            if (displayStrArr != null)
            {

                if (displayStrArr.Count > 0)
                {
                    // Each field is used only when it is present, non-empty and not a lone -;
                    // fields past the fourth are ignored.
                    if ((displayStrArr[0].Length > 0) && (displayStrArr[0] != "-"))
                    {
                        // Colons stand in for commas inside a color because the comma separates
                        // the fields; GetDatString converts back.
                        string colorStr = displayStrArr[0].Replace(":", ",");
                        OverrideColor = (uint?)(Utilities.ComApp.ActiveModelReference.InternalColorFromString(colorStr));
                    }
                }

                if (displayStrArr.Count > 1)
                {
                    if ((displayStrArr[1].Length > 0) && (displayStrArr[1] != "-"))
                    {
                        OverrideStyle = displayStrArr[1];
                    }
                }

                if (displayStrArr.Count > 2)
                {
                    if ((displayStrArr[2].Length > 0) && (displayStrArr[2] != "-"))
                    {
                        uint weight;
                        // A weight that does not parse as an unsigned integer is silently ignored
                        // and the override stays null.
                        if (UInt32.TryParse(displayStrArr[2], out weight))
                            OverrideWeight = weight;
                    }
                }

                if (displayStrArr.Count > 3)
                {
                    // Fill is handled like the color field; in GARASJE@137,0,3,-234 the text -234
                    // is not a lone dash, so it is passed to the color conversion.
                    if ((displayStrArr[3].Length > 0) && (displayStrArr[3] != "-"))
                    {
                        string colorStr = displayStrArr[3].Replace(":", ",");
                        OverrideFill = (uint?)(Utilities.ComApp.ActiveModelReference.InternalColorFromString(colorStr));
                    }

                }

            }

        }


        public string GetDatString()
        {
            // Format i strängen är <Nivåstatus><Nivånamn>@<Nivåfärg>,<Linjestil>,<Linjevikt>,<FyllnadsFärg>
            // Exempel:
            //  CL@245,0,2,- - grå, heldragen, tjock linje, ingen fyllnad
            //  CL@-,3,-,- - grå, streckad, förvald linjevikt, ingen fyllnad
            //  SK@213,-,-,- - röd, förvald linjestil, förvald linjevikt, ingen fyllnad
            //  GARASJE@137,0,3,-234  - blå, heldragen, linjevikt 3, grön fyllnad"

            string displayStr = "";

            string status = Status ? "" : "-";    // Om vald skall inte - läggas till i strängen

            string color = "-";
            if (OverrideColor != null)
            {
                // The color index goes back to text with commas replaced by colons, mirroring the
                // parser so the line reads back the same way.
                color = Utilities.ComApp.ActiveModelReference.InternalColorToString((int)OverrideColor, false, false);
                color = color.Replace(",", ":"); 
            }
                

            string style = OverrideStyle;
            string weight = OverrideWeight == null ? "-" : OverrideWeight.ToString();

            string fill = "-";
            if (OverrideFill != null)
            {
                fill = Utilities.ComApp.ActiveModelReference.InternalColorToString((int)OverrideFill, false, false);
                fill = fill.Replace(",", ":");
            }


            // Example: an off level SK with no overrides and the default style gives Level =
            // -SK@-,-,-,-.
            displayStr = "Level = " + status + Name + "@" + color + "," + style + "," + weight +  "," + fill;

            return displayStr;
        }


    }
}
