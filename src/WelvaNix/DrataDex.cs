/*
 * One licence: a model, the add-ins it covers, its expiry date, a subscription value and a model
 * address. It can also report to the server that this machine updated the model file.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace WelvaNix;

public class DrataDex
{
    public string ModelName { get; set; }
    /// <summary>
    /// Defaults to an empty list, so a licence built without add-ins never gives null.
    /// </summary>
    public List<string> AddIns { get; set; } = new List<string>();
    public DateTime ExpirationDate { get; set; }
    public string ModelSubsciption { get; set; }
    public string ModelURL { get; set; }

    public void SendModelFileUpdateInfo()
    {
        // Tells the vendor's server that this licence's model file was updated on this machine
        DateTime now = DateTime.Now;
        // One line: model name, machine name and local time, separated by commas.
        string record = ModelName + "," + Environment.MachineName + "," + now.ToString("yyyy-MM-dd HH:mm:ss");
        using (var client = new WebClient())
        {
            // Model name, machine name and a compact timestamp from the same moment give each
            // report its own file name. A failed upload is not caught here.
            client.UploadString(LicenseFilesTools.ServerAddress + "ModelUpdates/" + ModelName + "_" + Environment.MachineName + "_" + now.ToString("yyyyMMddHHmmss") + ".csv", record);
        }
    }
}
