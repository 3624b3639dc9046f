/*
 * Reads a comma-separated licence file into a list of DrataDex. There is one entry for each
 * non-blank line after the header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TBESTFramework.Utilities;

namespace WelvaNix;

public class DrataDexs
{
    private List<DrataDex> mcol;

    public List<DrataDex> List
    {
        get
        {
            return this.mcol;
        }

        set
        {
            this.mcol = value;
        }
    }
    public DrataDexs() : base()
    {
        this.mcol = new List<DrataDex>();
    }

    /// <summary>
    /// A missing file is not an error. The list keeps what it held, which is empty for a new
    /// instance. Loading again appends and does not clear.
    /// </summary>
    public void Load(string Filepath)
    {
        // A header line, then ModelName,AddIns,ExpirationDate,ModelSubsciption,ModelURL
        if (!File.Exists(Filepath))
            return;

        // Splits only on the platform's newline sequence, so records must end with that sequence.
        string[] records = FileFunctions.GetTextFile(Filepath).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        // Starts at 1 to skip the header line.
        for (int i = 1; i < records.Length; i++)
        {
            // Skips blank lines, such as the empty record left after a trailing newline.
            if (string.IsNullOrEmpty(records[i]))
                continue;

            // Fields are not quoted, so no field may contain a comma. A record with fewer than
            // five fields throws.
            string[] fields = records[i].Split(',');

            // For example, "StopReports;RouteMaps" becomes two add-ins, and an empty add-in field
            // gives a one-item list holding "". The date is parsed culture-independently, so
            // "2020-06-30" means 30 June 2020.
            this.mcol.Add(new DrataDex
            {
                ModelName = fields[0],
                AddIns = new List<string>(fields[1].Split(';')),
                ExpirationDate = DateTime.Parse(fields[2], CultureInfo.InvariantCulture),
                ModelSubsciption = fields[3],
                ModelURL = fields[4]
            });
        }
    }
}
