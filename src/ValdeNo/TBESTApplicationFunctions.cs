/*
 * Sets up the process-wide application object at startup. It checks the registry installation,
 * then loads the application, its workspaces and its transit systems in a fixed order, picks the
 * single active workspace, and keeps the first command-line argument for later use. A failed load
 * step ends the process, and any exception is reported through ErrorHandling before the process
 * exits.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using TBESTFramework.App;
using TBESTFramework.Management;
using TBESTFramework.Utilities;
using WelvaNix;

namespace ValdeNo
{
    static class TBESTApplicationFunctions
    {
        /// <summary>
        /// Shared by every caller in the process; InitializeApp fills in its Workspaces,
        /// ActiveWorkspace and TransitSystems.
        /// </summary>
        public static TBESTApplication mTBESTApplication = new TBESTApplication();

        // To handle unhandled language exceptions
        public static ErrorHandling ErrorHandling = new ErrorHandling();

        // To handle model licenses
        public static DrataDexs mRenveTix = null;

        //to handle loading a single product by velid license key
        public static string LoadArgument = "";

        /// <summary>
        /// Must run before anything reads the workspaces or systems of mTBESTApplication. A failed
        /// load step calls Environment.Exit, so when the method returns the object is loaded, apart
        /// from the cases below that only warn.
        /// </summary>
        public async static Task InitializeApp(string[] strArgs)
        {
            
            try
            {
                if (mTBESTApplication.RegistryInstallation == TBESTApplication.RegistryInstall.TBEST_NoInstall)
                {
                    TBESTInteraction.MsgBox("Unable to access local TBEST Registry keys.", MsgBoxStyle.Information, "CalvoDor Solutions TBEST Subscription Manager");
                    Environment.Exit(0);
                }
                // Empties the Path variable for this process only, before Load runs; processes
                // started later from this one inherit the empty value.
                Environment.SetEnvironmentVariable("Path", "");
                if (mTBESTApplication.Load() == false)
                    Environment.Exit(0);

                // The workspaces must be created and loaded before the active one can be picked
                // below.
                mTBESTApplication.Workspaces = new TBESTWorkspaces(mTBESTApplication);

                if (await mTBESTApplication.Workspaces.Load() == false)
                {
                    Environment.Exit(0);
                }

                // Populate active workspace
                var nWorkspace = (from n in mTBESTApplication.Workspaces.List
                                  where n.IsActive == true
                                      select n).ToList();
                // Zero or several active workspaces only produce a warning; startup goes on with
                // ActiveWorkspace left unchanged.
                if (nWorkspace.Count != 1)
                {
                    MessageBox.Show("Unable to load TBEST Workspaces. Failed to initialize TBEST.", "TBEST", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                    mTBESTApplication.ActiveWorkspace = nWorkspace[0];

                // Initialize TBEST base layer
                if (Directory.Exists(mTBESTApplication.BaseLayersPath) == false)
                    TBESTInteraction.MsgBox("The TBEST Source File Directory '" + mTBESTApplication.BaseLayersPath + "' is invalid.",
                        MsgBoxStyle.Exclamation, "TBEST");

                

                // Transit systems are created and loaded only after the workspace step; a false
                // result from their Load ends the process.
                mTBESTApplication.TransitSystems = new TransitSystems(mTBESTApplication);
                await mTBESTApplication.LoadDownloadSettings();
               
                if (await mTBESTApplication.TransitSystems.Load(true) == false) Environment.Exit(0);

                // Only the first argument is kept; with no arguments LoadArgument stays empty.
                if (strArgs.Length > 0)
                {
                    LoadArgument = strArgs[0];
                }
            }

            catch (Exception ex)
            {
                TBESTInteraction.MsgBox("Unable to initialize the CalvoDor Solutions TBEST Subscription Manager.", MsgBoxStyle.Information, "TBEST CalvoDor Solutions Subscription Manager");
                ErrorHandling.ErrHandlerMsg(ex);
                Environment.Exit(0);
            }
        }
    }
}
