using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace WelvaNix;

public static class LicenseFilesTools
{
    // The vendor's download server, from the program's appSettings.
    internal static string ServerAddress => ConfigurationManager.AppSettings["DownloadServer"];

    public static bool FTPRequest(string FileName, string Folder)
    {
        // Downloads the server's Folder + FileName into the Temp folder under FileName
        try
        {
            using (var client = new WebClient())
            {
                client.DownloadFile(ServerAddress + Folder + FileName, Path.Combine(Environment.GetEnvironmentVariable("Temp"), FileName));
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool CheckExpirationDate(DateTime ExpirationDate)
    {
        return ExpirationDate.Date >= DateTime.Today;
    }
}
