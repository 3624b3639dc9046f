/*
 * Checks the subscription workflow end to end. The tests cover app start-up from registry
 * settings, the product list and installed versions, licence loading, expiry checks, reports to
 * the server and the cases where an install is refused. Each test builds its own temporary install
 * folder, so tests don't share files. The tests that contact the server expect the test server
 * started by the shell script, and they expect Temp set to a folder beside that server's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using ValdeNo;
using WelvaNix;
using Xunit;

// Run through stubs/tbest-host.sh, which starts the server stand-in and sets Temp.
public class SubscriptionTests
{
    /// <summary>
    /// The GUID makes the folder unique for every call.
    /// </summary>
    private static string NewHost()
    {
        // The trailing separator lets callers append subfolder names such as "Models" by plain
        // string concatenation.
        string host = Path.Combine(Path.GetTempPath(), "tbest-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(host + "Models");
        return host;
    }

    // Places this assembly (product version 2.1.0.15) as the installed model's equation.
    private static string PlaceModel(string host, string model)
    {
        string file = Path.Combine(host, "Models", model, "TBESTModelEquation.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // Copying a real assembly gives the file a version resource that the installed-version
        // check can read.
        File.Copy(typeof(SubscriptionTests).Assembly.Location, file);
        return file;
    }

    [Fact]
    public async Task InitializeApp_LoadsTheActiveWorkspaceAndKeepsTheArgument()
    {
        string host = NewHost();
        Directory.CreateDirectory(host + "Workspaces/Other");
        Directory.CreateDirectory(host + "Workspaces/Default/Tallahassee");
        // Points the app at the test folder and names Default as the active workspace; writing
        // under LocalMachine needs rights to that registry hive.
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\TBEST\5.0"))
        {
            key.SetValue("InstallPath", host);
            key.SetValue("ActiveWorkspace", "Default");
        }

        await TBESTApplicationFunctions.InitializeApp(new[] { "MetroRidership" });

        var app = TBESTApplicationFunctions.mTBESTApplication;
        // Both workspace folders are found, and only the one named in the registry is marked
        // active.
        Assert.Equal(2, app.Workspaces.List.Count);
        Assert.Same(app.Workspaces.List.Single(n => n.IsActive), app.ActiveWorkspace);
        // The transit system comes from the active workspace's subfolder, not from Other.
        Assert.Equal(host + "Workspaces/Default/Tallahassee", app.TransitSystems.List.Single().SourcePath);
        // The start argument is kept for the form, which uses it to pick a product to install.
        Assert.Equal("MetroRidership", TBESTApplicationFunctions.LoadArgument);
    }

    [Fact]
    public void ProductList_ComesFromTheServerWithTheInstalledVersions()
    {
        string host = NewHost();
        string installed = PlaceModel(host, "MetroRidership");
        var products = new BraroTos();

        products.Load(host);

        // The three products, in server order, with Model or AddIn as their type.
        Assert.Equal(new[] { "MetroRidership", "RuralRidership", "StopReports" }, products.List.Select(n => n.ProductName));
        Assert.Equal(new[] { BraroToType.Model, BraroToType.Model, BraroToType.AddIn }, products.List.Select(n => n.ProductType).ToArray());
        Assert.Equal("2.1.0.17", products.List[0].LatestVersionAvailable);
        Assert.Equal("2.1.0.15", products.List[0].GetInstalledVersion());
        Assert.Equal(installed, Path.GetFullPath(products.List[0].GetDeployedProductFile()));
        // A product with no installed file gives empty strings, not null, for both version and
        // file.
        Assert.Equal("", products.List[1].GetInstalledVersion());
        Assert.Equal("", products.List[1].GetDeployedProductFile());
    }

    [Fact]
    public void InstalledVersion_IsReadForAShortOrMissingProductVersion()
    {
        string host = NewHost();
        string installed = PlaceModel(host, "MetroRidership");
        var product = new BraroTo(host) { ProductName = "MetroRidership", ProductType = BraroToType.Model, Filename = "TBESTModelEquation" };

        // Overwrites the model with an assembly whose product version is 2.0.0.0.
        File.Copy(typeof(Xunit.Abstractions.ITest).Assembly.Location, installed, true); // product version 2.0.0.0
        Assert.Equal("2.0.0.0", product.GetInstalledVersion());
        // A file with no version resource gives an empty version rather than an exception.
        File.WriteAllText(installed, "no version resource");
        Assert.Equal("", product.GetInstalledVersion());
    }

    [Fact]
    public void FTPRequest_FailsForAFileTheServerLacks()
    {
        // FTPRequest returns false for a file the server lacks, and no partial copy is left in
        // Temp.
        Assert.False(LicenseFilesTools.FTPRequest("missing.csv", "DownloadableAddIns/"));
        Assert.False(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("Temp"), "missing.csv")));
    }

    [Fact]
    public void Licenses_AreReadFromTheLicenceFile()
    {
        string file = Path.Combine(NewHost(), "Licenses.csv");
        // A header line, then one licence whose add-ins are separated by a semicolon.
        File.WriteAllText(file, "ModelName,AddIns,ExpirationDate,ModelSubsciption,ModelURL\n" +
            "MetroRidership,StopReports;RouteMaps,2020-06-30,0,https://www.tbestmods.example/ModFiles/TBEST50/DownloadableModels/Metro\n");
        var licenses = new DrataDexs();

        licenses.Load(file);
        var empty = new DrataDexs();
        // Loading a path that does not exist must leave the list empty.
        empty.Load(file + ".missing");

        DrataDex license = licenses.List.Single();
        Assert.Equal("MetroRidership", license.ModelName);
        Assert.Equal(new[] { "StopReports", "RouteMaps" }, license.AddIns);
        Assert.Equal(new DateTime(2020, 6, 30), license.ExpirationDate);
        Assert.Equal("0", license.ModelSubsciption);
        Assert.EndsWith("DownloadableModels/Metro", license.ModelURL);
        Assert.Empty(empty.List);
    }

    [Fact]
    public void ExpirationDate_HoldsThroughToday()
    {
        // A licence expiring today is still valid; one that expired yesterday is not.
        Assert.True(LicenseFilesTools.CheckExpirationDate(DateTime.Today));
        Assert.False(LicenseFilesTools.CheckExpirationDate(DateTime.Today.AddDays(-1)));
    }

    [Fact]
    public void ModelFileUpdate_IsRecordedOnTheServer()
    {
        // The server stand-in serves the host folder's server/, beside Temp
        string updates = Path.Combine(Environment.GetEnvironmentVariable("Temp"), "..", "server", "ModFiles", "TBEST50", "ModelUpdates");
        string[] before = Directory.GetFiles(updates);

        new DrataDex { ModelName = "MetroRidership" }.SendModelFileUpdateInfo();

        // Except(before) isolates the one file this call added, even if earlier runs left reports
        // behind.
        string record = File.ReadAllText(Directory.GetFiles(updates).Except(before).Single());
        Assert.StartsWith("MetroRidership," + Environment.MachineName + ",", record);
    }

    [Fact]
    public async Task InstallProduct_IsRefusedWithAnExpiredLicence()
    {
        string host = NewHost();
        string installed = PlaceModel(host, "MetroRidership");
        byte[] before = File.ReadAllBytes(installed);
        var licenses = new DrataDexs();
        // Expired since yesterday, so the install must be refused before any download.
        licenses.List.Add(new DrataDex { ModelName = "MetroRidership", ExpirationDate = DateTime.Today.AddDays(-1), ModelSubsciption = "1",
            ModelURL = "https://www.tbestmods.example/ModFiles/TBEST50/DownloadableModels/MetroRidership" });
        var product = new BraroTo(host) { ProductName = "MetroRidership", ProductType = BraroToType.Model, Filename = "TBESTModelEquation" };

        Assert.False(await product.InstallProduct(new TBESTFramework.App.TBESTApplication(), licenses, true));
        // The installed file must be byte-for-byte unchanged.
        Assert.Equal(before, File.ReadAllBytes(installed));
    }

    [Fact]
    public async Task InstallProduct_DeclinedIsNoSuccess()
    {
        string host = NewHost();
        var product = new BraroTo(host) { ProductName = "RuralRidership", ProductType = BraroToType.Model, Filename = "TBESTModelEquation" };
        // Answers the install question with No
        var answer = new System.Windows.Forms.Timer { Interval = 200 };
        // Setting DialogResult on a modal form closes it with that answer, here No.
        answer.Tick += (s, e) => { foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray()) box.DialogResult = System.Windows.Forms.DialogResult.No; };
        answer.Start();

        Assert.False(await product.InstallProduct(new TBESTFramework.App.TBESTApplication(), new DrataDexs(), true));
        // Stopped only after the install returns, so every question asked was answered.
        answer.Dispose();
        // A declined install must not create the product's folder.
        Assert.False(Directory.Exists(host + "Models/RuralRidership"));
    }
}
