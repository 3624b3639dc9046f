/*
 * Holds the products offered for download and fills them from a comma-separated product list,
 * fetched through LicenseFilesTools.FTPRequest into the Temp folder. Each data row becomes one
 * BraroTo that shares the root path passed to Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TBESTFramework.App;
using TBESTFramework.Utilities;
using TBESTFramework.Management;

namespace WelvaNix;

public class BraroTos
{
    /// <summary>
    /// Exposed directly through List, so callers share this instance and may replace it.
    /// </summary>
    private List<BraroTo> mcol;
    /// <summary>
    /// Empties the list when the object is collected, which also affects anyone holding the same
    /// list obtained through List.
    /// </summary>
    ~BraroTos()
    {
        mcol.Clear();
    }

    public List<BraroTo> List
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
    public BraroTos() : base()
    {
        this.mcol = new List<BraroTo>();
    }

    /// <summary>
    /// Appends to the existing list without clearing it, so a second call adds duplicate entries. A
    /// failed download or a missing file shows a message and leaves the list unchanged.
    /// </summary>
    public void Load( string TBESTPath)
    {
        // Load the internet Deployed Product URL

        

        string strInternetFileName = "deployedproducts.csv";

        // Create the FTP Request
        if (!LicenseFilesTools.FTPRequest(strInternetFileName, ""))

        {
            MessageBox.Show("The CalvoDor Solutions product list could not be intitiated. Please verify that this machine is connected to the internet. If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
        }
        else

        {
            string Filepath = Path.Combine(Environment.GetEnvironmentVariable("Temp"), strInternetFileName);

            if (!File.Exists(Filepath))
            {
                MessageBox.Show("The CalvoDor Solutions product list could not be intitiated. Please verify that this machine is connected to the internet and you have local write priviledges to temp directory at: " + Environment.GetEnvironmentVariable("Temp") + ".  If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                return;
            }

            else
            {

                string filetext = FileFunctions.GetTextFile(Filepath);

                string[] records = filetext.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

                string[] fields;

                int i = 0;

                foreach (string record in records)
                {
                    // The first record is treated as a header and skipped. i counts every record,
                    // including empty ones, so only the first physical line is skipped; &
                    // evaluates both sides.
                    if (!string.IsNullOrEmpty(record) & i > 0)
                    {
                        // Each row needs at least five fields: name, type, description, file name
                        // and latest version. A shorter row throws out of Load, and the rows
                        // already added stay in the list.
                        fields = record.Split(',');

                        // Only the exact, case-sensitive text AddIn gives an add-in; any other
                        // value, including an empty one, becomes a model. For example,
                        // Alpha,AddIn,Desc,AlphaTool,1.2 gives an add-in that GetInstalledVersion
                        // looks for under Tools\AddIns\Alpha\AlphaTool.exe.
                        var y = new BraroTo(TBESTPath)
                        {
                            ProductName = fields[0],
                            ProductType = fields[1] == "AddIn" ? BraroToType.AddIn : BraroToType.Model,
                            ProductDescription = fields[2],
                            Filename = fields[3],
                            LatestVersionAvailable = string.IsNullOrEmpty(fields[4]) ? "" : fields[4]
                        };

                        this.mcol.Add(y);
                    }

                    i += 1;
                }
            }
        }
    }

}
