// Stand-in for the host program's framework library (TBESTFramework.RidershipForecasting), which
// can't be had: the installed models are the folders of the models folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using TBESTFramework.RidershipForecasting.ModelEquationSettings;

namespace TBESTFramework.RidershipForecasting
{
    public class Models
    {
        internal readonly string Folder;

        // The host keeps models under BasePath and LocalPath; in the stand-in both are one folder.
        public Models(string BasePath, string LocalPath)
        {
            Folder = BasePath;
            if (Directory.Exists(BasePath))
                List.AddRange(Directory.GetDirectories(BasePath).Select(n => new ModelSettings { ModelName = Path.GetFileName(n) }));
        }

        public List<ModelSettings> List { get; } = new List<ModelSettings>();

        public ModelSettings ReturnModel(string ModelName) => List.Find(n => n.ModelName == ModelName);
    }

    public static class ModelHelpers
    {
        // A model's folder is named after its product, so its name is its key.
        public static Task<string> GetLocalModelKey(ModelSettings Model) => Task.FromResult(Model.ModelName);

        // Unpacks a downloaded model archive (a zip here) into the models folder: "" or the error.
        public static string ExtractModelFiles(string ArchivePath, Models TBESTModels)
        {
            try
            {
                ZipFile.ExtractToDirectory(ArchivePath, TBESTModels.Folder);
                return "";
            }
            catch (Exception ex)
            {
                return "The model files could not be extracted: " + ex.Message;
            }
        }
    }
}

namespace TBESTFramework.RidershipForecasting.ModelEquationSettings
{
    public class ModelSettings
    {
        public string ModelName { get; set; }
    }
}
