/*
 * Describes one downloadable product, either a model or an add-in, and installs or updates it from
 * the server. Each product builds its expected local file path from the root passed to the
 * constructor plus a subfolder chosen by type, and whether that file exists decides between a
 * fresh install and an update. InstallProduct is the entry point: it finds a matching unexpired
 * license, then sends models through DownloadHostedModel or UpdateModelFiles and add-ins through
 * DownloadAddIn. Every download goes through LicenseFilesTools.FTPRequest and is then read back
 * from the Temp folder, and each step reports success as a bool, showing message boxes on failure.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TBESTFramework.App;
using TBESTFramework.RidershipForecasting;
using TBESTFramework.RidershipForecasting.ModelEquationSettings;
using TBESTFramework.Utilities;
using TBESTFramework.Management;
using System.Threading.Tasks;

namespace WelvaNix;

public class BraroTo
{
    public string ProductName { get; set; }
    public string ProductDescription { get; set; } = string.Empty;
    /// <summary>
    /// Decides both the subfolder and the extension: AddIn maps to Tools\AddIns and .exe, any other
    /// value to Models and .dll.
    /// </summary>
    public BraroToType ProductType { get; set; }
    /// <summary>
    /// Name without extension; the extension is added from ProductType.
    /// </summary>
    public string Filename { get; set; }
    public string LatestVersionAvailable { get; set; }



    /// <summary>
    /// Joined to the subfolders by plain string concatenation, so it must end with a directory
    /// separator for the built paths to be valid.
    /// </summary>
    private string tbestpath;
    public BraroTo(string TBESTPath)
    {
        this.tbestpath = TBESTPath;
    }


    /// <summary>
    /// Looks for root plus subfolder plus ProductName plus Filename with the extension, and returns
    /// an empty string when that file is missing. For example, the model Alpha with Filename
    /// AlphaEq is looked for at root plus Models\Alpha\AlphaEq.dll.
    /// </summary>
    public string GetInstalledVersion()
    {
        string tbestVersionOut = "";
        string addintype = (this.ProductType == BraroToType.AddIn ? "Tools\\AddIns\\" : "Models\\");
        string FilePath = tbestpath + addintype + ProductName;
        string Fullpathname = Path.Combine(FilePath, this.Filename) + (this.ProductType == BraroToType.AddIn ? ".exe" : ".dll");

        if (File.Exists(Fullpathname))
        {
            var version = FileVersionInfo.GetVersionInfo(Fullpathname);
            tbestVersionOut = version.ProductVersion ?? "";
            // Keeps at most two characters after the last dot. For 5.2.1.1234 the last dot is at
            // index 5, so Min(8, 10) keeps 5.2.1.12. For 5.2, Min(4, 3) keeps the whole text. With
            // no dot, -1 + 3 = 2 keeps only the first two characters, and an empty version stays
            // empty.
            tbestVersionOut = tbestVersionOut.Substring(0, Math.Min(tbestVersionOut.LastIndexOf('.') + 3, tbestVersionOut.Length));
        }

        return tbestVersionOut;
    }

    /// <summary>
    /// Builds the same path as GetInstalledVersion and returns it only when the file exists;
    /// otherwise it returns an empty string.
    /// </summary>
    public string GetDeployedProductFile()
    {
        string FileOut = "";

        

        string addintype = (this.ProductType == BraroToType.AddIn ? "Tools\\AddIns\\" : "Models\\");
        string FilePath = tbestpath + addintype + ProductName;
        FileOut = Path.Combine(FilePath, this.Filename) + (this.ProductType == BraroToType.AddIn ? ".exe" : ".dll");
        if (!File.Exists(FileOut))
        {
            FileOut = "";
        }
        return FileOut;
    }

    /// <summary>
    /// Returns true only when the install or update finished; every other path, including a
    /// declined prompt or an exception, returns false. silentmode hides the outcome messages but
    /// not the confirmation prompt, the messages shown inside the download methods, or the
    /// exception message.
    /// </summary>
    public async Task<bool> InstallProduct(TBESTApplication tbestapp, DrataDexs lic, bool silentmode)
    {
        bool outvalue = false;
        try
        {
            // Both operators are non-short-circuit, so CheckExpirationDate runs for every entry.
            // Find returns the first unexpired entry whose model name or add-in list matches
            // ProductName, or null when none matches.
            DrataDex license = lic.List.Find(n => (n.ModelName == ProductName | n.AddIns.Contains(ProductName)) & LicenseFilesTools.CheckExpirationDate(n.ExpirationDate));
            if (ProductType == BraroToType.Model)
            {
                string iVersion = this.GetInstalledVersion();
                // An empty installed version means the product file is absent, which selects a
                // first install; otherwise the files are updated in place.
                if (string.IsNullOrEmpty(iVersion))
                {
                    // Only Yes goes on; No and Cancel both lead to the not-installed message.
                    if (System.Windows.Forms.MessageBox.Show("Are you sure you want to install the " + this.ProductName + " files on this computer?", "CalvoDor Solutions Model Subscription", System.Windows.Forms.MessageBoxButtons.YesNoCancel) == System.Windows.Forms.DialogResult.Yes)
                    {
                        if (await this.DownloadHostedModel(tbestapp, license))
                        {
                            // The model list is read from disk again after the download so that
                            // the check below sees the newly extracted model.
                            var myModels = new Models(tbestapp.BaseLayersPath + @"Models\", tbestapp.LocalPath + @"\Models\");
                            if (myModels.ReturnModel(this.ProductName) == null)
                            {
                                if (!silentmode) System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " model failed to install. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                            }
                            else
                            {
                                if (!silentmode) System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " model has been successfully installed. Please restart TBEST to intialize the model files.", "CalvoDor Solutions Model Subscription");
                                outvalue = true;
                            }
                        }
                    }
                    else
                    {
                        if (!silentmode) System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " model files have not been installed.", "CalvoDor Solutions Model Subscription");
                    }
                }
                else
                {
                    if (!await this.UpdateModelFiles(tbestapp, license))
                    {
                        if (!silentmode) System.Windows.Forms.MessageBox.Show("The TBEST " + this.ProductName + " model files have not been updated. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                    }
                    else
                    {
                        if (!silentmode) System.Windows.Forms.MessageBox.Show("The TBEST " + this.ProductName + " model files have been updated.", "CalvoDor Solutions Model Subscription");
                        outvalue = true;
                    }
                }
            }
            else
            {
                // Add-ins skip the installed-version check and are always reinstalled through
                // DownloadAddIn.
                if (!this.DownloadAddIn(tbestapp, license))
                {
                    if (!silentmode) System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " Add-In failed to install.", "CalvoDor Solutions Model Subscription", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    if (!silentmode) System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " Add-In was successfully installed and can be accessed under the TBEST Tools menu.", "CalvoDor Solutions Model Subscription", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    outvalue = true;
                }
            }
        }
        catch (Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(this.ProductName + " failed to install. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information. The relevant error message is: " + ex.Message, "CalvoDor Solutions Model Subscription");
        }

        return outvalue;

    }


    /// <summary>
    /// Replaces TBESTModelEquation.dll for every local model whose local key equals ProductName. It
    /// does this in the base layer Models folder and in each transit system that has a validated
    /// model and whose first scenario uses that model. An empty ModelURL counts as nothing to
    /// update and returns true.
    /// </summary>
    public async Task<bool> UpdateModelFiles(TBESTApplication mTBESTApplication, DrataDex license)
    {
        // Download And Update Model Files
        // Replaces model files saved in TBEST folders
        // All TBEST systems are also updated
        bool UpdateModelFilesRet = false;

        bool boolOut = false;
        string strInternetFileName = "TBESTModelEquation.dll";


        try
        {

            if (license.ModelURL.Length == 0)
            {
                UpdateModelFilesRet = true;
                return UpdateModelFilesRet;
            }

            if (license.ModelSubsciption == "0")
            {
                System.Windows.Forms.MessageBox.Show("The CalvoDor Solutions TBEST Model Subscription is not enabled. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                UpdateModelFilesRet = false;
                return UpdateModelFilesRet;
            }

            if (!LicenseFilesTools.CheckExpirationDate(license.ExpirationDate))
            {
                System.Windows.Forms.MessageBox.Show("The CalvoDor Solutions TBEST Model Subscription Model hosting subscription has expired. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                UpdateModelFilesRet = false;
                return UpdateModelFilesRet;
            }

            string modelurl = license.ModelURL;
            // Only the length of the prefix is used, and the rest of ModelURL becomes the server
            // folder. The prefix followed by Alpha gives the request folder DeployedModels/Alpha/.
            // A ModelURL shorter than the prefix makes Substring throw, and the outer catch then
            // returns false.
            int HeaderLen = "https://www.tbestmods.example/ModFiles/TBEST50/DownloadableModels/".Length;
            string pDownloadModelFolder = modelurl.Substring(HeaderLen, modelurl.Length - HeaderLen);



            if (!LicenseFilesTools.FTPRequest(strInternetFileName, "DeployedModels/" + pDownloadModelFolder + "/"))
            {
                System.Windows.Forms.MessageBox.Show("The " + this.ProductName + " Model Files could not be accessed on the server. Please verify that this machine is connected to the internet.  If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                UpdateModelFilesRet = false;
                return UpdateModelFilesRet;
            }

            Cursor.Current = Cursors.WaitCursor;


            // The downloaded file is expected in the folder named by the Temp variable; if it is
            // missing there, the method returns false before anything is replaced.
            string Filepath = Path.Combine(Environment.GetEnvironmentVariable("Temp"), strInternetFileName);

            // Read the FTP Line and get the results
            if (!File.Exists(Filepath))
                return UpdateModelFilesRet;

            var myModels = new Models(mTBESTApplication.BaseLayersPath + @"Models\", mTBESTApplication.LocalPath + @"\Models\");
            TransitSystem pSystem = null;
            string pModelName = "";
            for (int i = 0; i < myModels.List.Count; i++)
            {
                var pModelSettings = myModels.List[i];
                pModelName = pModelSettings.ModelName;
                // Matches on the model's local key, not its ModelName; null on either side counts
                // as an empty string.
                if ((await ModelHelpers.GetLocalModelKey(pModelSettings) ?? "") == (ProductName ?? ""))
                {
                    // The base layer copy is replaced only when one already exists, so a model
                    // folder without the DLL is left as it is.
                    if (File.Exists(mTBESTApplication.BaseLayersPath + @"Models\" + pModelName + @"\TBESTModelEquation.dll"))
                    {
                        File.Delete(mTBESTApplication.BaseLayersPath + @"Models\" + pModelName + @"\TBESTModelEquation.dll");
                        File.Copy(Filepath, mTBESTApplication.BaseLayersPath + @"Models\" + pModelName + @"\TBESTModelEquation.dll");
                    }

                    // Update Systems as well
                    for (int n = 0; n < mTBESTApplication.TransitSystems.List.Count; n++)
                    {
                        pSystem = mTBESTApplication.TransitSystems.List[n];

                        // Awaited outside the inner try, so an exception here ends the whole
                        // update through the outer catch and returns false.
                        bool pModelValidated = await pSystem.IsModelValidated();

                        // A failure for one system, such as a scenario list still empty after Load
                        // or a missing Model folder, is swallowed so the remaining systems are
                        // still processed.
                        try
                        {
                            // Scenarios are loaded on demand when absent or empty, because the
                            // model name of the first scenario decides whether this system gets
                            // the new DLL.
                            if (pSystem.Scenarios is null || pSystem.Scenarios.List.Count == 0)
                            {
                                pSystem.Scenarios = new TBESTScenarios(pSystem);
                                await pSystem.Scenarios.Load();
                            }

                            // Test for Model and is validated
                            if (pModelValidated & (pSystem.Scenarios.List[0].ModelName ?? "") == (pModelName ?? ""))
                            {
                                // Only validated systems whose first scenario uses this model get
                                // the file. File.Copy throws if the target folder is missing, and
                                // the empty catch then moves on to the next system.
                                File.Delete(pSystem.SourcePath + @"\Model\" + pModelName + @"\TBESTModelEquation.dll");
                                File.Copy(Filepath, pSystem.SourcePath + @"\Model\" + pModelName + @"\TBESTModelEquation.dll");
                            }
                        }

                        catch
                        {
                        }
                    }
                }
            }

            // Reached only when no exception escaped the loops; the temporary DLL is deleted after
            // the update info is sent.
            license.SendModelFileUpdateInfo();
            File.Delete(Filepath);

            boolOut = true;
        }

        catch (Exception)
        {
        }

        finally
        {
            // Runs on every path, including early returns, so the wait cursor never outlives the
            // call. The assignment below does not change a value that was already returned; only
            // the final return reads it.
            Cursor.Current = Cursors.Default;
            UpdateModelFilesRet = boolOut;
        }

        return UpdateModelFilesRet;
    }

    /// <summary>
    /// Downloads a model manifest, then the archive it names, and extracts the model into the local
    /// Models folders. A model already deployed under license.ModelName returns false without
    /// downloading anything.
    /// </summary>
    public async Task<bool> DownloadHostedModel(TBESTApplication mTBESTApplication, DrataDex license )
    {
    // Download And Extract zipped TBEST Model files
    bool DownloadHostedModelRet = false;

    bool boolOut = false;

    // following file is on FTP server
    string strInternetFileName = "tbest-model-download.csv";

        try
        { 
            if (license.ModelSubsciption == "0")
                {
                MessageBox.Show("The CalvoDor Solutions TBEST Model Subscription is not enabled.  Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                DownloadHostedModelRet = false;
                return DownloadHostedModelRet;
            }

            if (!LicenseFilesTools.CheckExpirationDate(license.ExpirationDate))
                {
                MessageBox.Show("The CalvoDor Solutions TBEST Model Subscription Model hosting subscription has expired.  Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                DownloadHostedModelRet = false;
                return DownloadHostedModelRet;
            }

        var myModels = new Models(mTBESTApplication.BaseLayersPath + @"Models\", mTBESTApplication.LocalPath + @"\Models\");

            // test to see if model is already deployed
            if (myModels.ReturnModel(license.ModelName) != null)
                {
                DownloadHostedModelRet = false;
                return DownloadHostedModelRet;
            }

            // This prefix is shorter than the one in UpdateModelFiles, and the rest of the URL is
            // used as the folder with no DeployedModels/ in front. A ModelURL shorter than the
            // prefix throws, and the catch below reports it.
            int HeaderLen = "https://www.tbestmods.example/ModFiles/TBEST50/".Length;
            string pDownloadModelFolder = license.ModelURL.Substring(HeaderLen, license.ModelURL.Length - HeaderLen);

            if (!LicenseFilesTools.FTPRequest(strInternetFileName, pDownloadModelFolder + "/"))
                {
                MessageBox.Show("The " + license.ModelName + " Model Files could not be accessed on the server. Please verify that this machine is connected to the internet. If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                DownloadHostedModelRet = false;
                return DownloadHostedModelRet;
            }

                Cursor.Current = Cursors.WaitCursor;

            string Filepath = Path.Combine(Environment.GetEnvironmentVariable("Temp"), strInternetFileName);

            // Read the FTP Line and get the results
            if (!File.Exists(Filepath))
                return DownloadHostedModelRet;

            // Get the URL of the .CAB file on and Post (needs renaming)

            string filetext = FileFunctions.GetTextFile(Filepath);
            // Records are split on Environment.NewLine only. Each nonempty record overwrites both
            // values, so the last nonempty line of the manifest wins; a line with fewer than three
            // comma-separated fields throws and is reported by the catch.
            string[] records = filetext.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            string systemURL = "";
            string sysModelName = "";
                foreach (string record in records)
                {
                    if (record != "")
                    {
                           var fields = record.Split(',');
                        // For the record Alpha,x,folder/Alpha.cab this gives sysModelName Alpha
                        // and systemURL folder/Alpha.cab; the second field is never read.
                        sysModelName = fields[0];
                        systemURL = fields[2];
                    }
                }

            if (string.IsNullOrEmpty(systemURL))
                return DownloadHostedModelRet;

            // The archive name is the last slash-separated segment, Alpha.cab in the example
            // above, and it is fetched from the same server folder as the manifest.
            var splitSystemURL = systemURL.Split('/');
            string Cabfilename = splitSystemURL[splitSystemURL.Length - 1];

            if (!LicenseFilesTools.FTPRequest(Cabfilename, pDownloadModelFolder + "/"))
                {
                MessageBox.Show("The " + sysModelName + " Model Files could not be accessed on the server. Please verify that this machine is connected to the internet. If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                DownloadHostedModelRet = false;
                return DownloadHostedModelRet;
            }

            // Get the model file from the DLL
            if (myModels.ReturnModel(sysModelName) is null)
                {
                string localCabFilepath = Path.Combine(Environment.GetEnvironmentVariable("Temp"), Cabfilename);
                // A nonempty return text is treated as an error description and shown to the user;
                // an empty one means the extraction succeeded.
                var strReturnText = ModelHelpers.ExtractModelFiles(localCabFilepath, myModels);
                    if (!string.IsNullOrEmpty(strReturnText))
                    {
                        MessageBox.Show(strReturnText + ". Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                        DownloadHostedModelRet = false;
                    return DownloadHostedModelRet;
                    }
                }
            else
            {
                // Reached only when sysModelName from the manifest is already deployed although
                // license.ModelName was not; the existing files are then updated instead of
                // extracted.
                if (!await UpdateModelFiles(mTBESTApplication, license))
                    return DownloadHostedModelRet;
            }
            boolOut = true;
        }

        catch (Exception ex)
        {
            TBESTFramework.Utilities.ErrorHandling.ErrHandlerMsg(ex);
        }

        finally
        {
            Cursor.Current = Cursors.Default;
            // Early returns keep their false result. The value returned at the end is boolOut,
            // which is true only after the extraction or update succeeded.
            DownloadHostedModelRet = boolOut;
        }
        return DownloadHostedModelRet;
}

    
    /// <summary>
    /// Removes any existing folder for ProductName under the add-ins folder, downloads
    /// ProductName.zip and extracts it there. Unlike the model paths, it checks only the expiry
    /// date and not ModelSubsciption. It returns true only after extraction succeeds.
    /// </summary>
    public bool DownloadAddIn(TBESTApplication mTBESTApplication, DrataDex license)
    {

        // Download Plug-Ins for TBEST
        // This function downloads zipped Plug-Ins, unzips and deploys them in the TBEST file structure
        // Files are accessed via the license key

        bool boolOut = false;
        try
        {
            if (!LicenseFilesTools.CheckExpirationDate(license.ExpirationDate))
            {
                MessageBox.Show("The CalvoDor Solutions TBEST hosting subscription has expired. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                return boolOut;
            }

            // Set the current directory to the temp directory
            Environment.CurrentDirectory = Path.GetTempPath();


            string pAddInFolder = mTBESTApplication.BaseLayersPath + @"\Tools\AddIns\";
            var fileList = FileFunctions.GetFiles(pAddInFolder, true);


            // check for active files first
            foreach (string file in fileList)
            {
                // The same prefix is on both sides, so this is plain equality between a listed
                // entry and ProductName; the first match deletes that folder with all its
                // contents.
                if (pAddInFolder + file == pAddInFolder + ProductName)
                {
                    Directory.Delete(pAddInFolder + ProductName,true);
                    break;
    }
            }

            // check if Folder exists, if not recreate or,
            // test if locked because active, if active cancel update
            if (Directory.Exists(pAddInFolder + ProductName))
            {
                // If the folder still exists here, it could not be deleted, and the install stops
                // before downloading.
                MessageBox.Show("Unable to create or delete the TBEST Add-In directory at: " + pAddInFolder + ProductName + ". Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                return boolOut;
            }

            // An empty product folder is created before the download, so a failed download leaves
            // it empty.
            Directory.CreateDirectory(pAddInFolder + ProductName);

            if (!LicenseFilesTools.FTPRequest(ProductName + ".zip", "DownloadableAddIns/"))
            {
                MessageBox.Show("The " + ProductName + "  Files could not be accessed on the server. Please verify that this machine is connected to the internet. If unable to connect, please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                return boolOut;
            }
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Entries are extracted relative to the add-ins folder, not the product folder, so
                // files reach the new folder only when their archive paths begin with ProductName.
                // This overload does not overwrite, so an entry whose target file already exists
                // throws and is reported below as a failed install.
                System.IO.Compression.ZipFile.ExtractToDirectory(Path.Combine(Environment.GetEnvironmentVariable("Temp"), ProductName + ".zip"), pAddInFolder);

            }
            catch
            {
                MessageBox.Show("Unable to install the " + ProductName + " Add-In. Please contact CalvoDor Solutions Technical Support at www.tbestmods.example for more information.", "CalvoDor Solutions Model Subscription");
                return boolOut;
            }

            boolOut = true;
        }

        catch (Exception ex)
        {
            TBESTFramework.Utilities.ErrorHandling.ErrHandlerMsg(ex);
        }

        finally
        {
            Cursor.Current = Cursors.Default;
        }

        return boolOut;

    }

}
