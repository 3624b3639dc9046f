// Stand-in for the host program's framework library (TBESTFramework.Management), which can't be
// had: the transit systems and scenarios, read from the folders laid out as App.cs says.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TBESTFramework.App;

namespace TBESTFramework.Management
{
    public class TransitSystems
    {
        private readonly TBESTApplication app;

        public TransitSystems(TBESTApplication app) { this.app = app; }

        public List<TransitSystem> List { get; } = new List<TransitSystem>();

        // The systems are always read afresh from the active workspace's folders.
        public Task<bool> Load(bool refresh)
        {
            List.Clear();
            if (app.ActiveWorkspace != null)
                List.AddRange(Directory.GetDirectories(app.ActiveWorkspace.Folder).Select(n => new TransitSystem { SourcePath = n }));
            return Task.FromResult(true);
        }
    }

    public class TransitSystem
    {
        public string SourcePath { get; set; }
        public TBESTScenarios Scenarios { get; set; }

        // The system's model: the folder under its Model folder.
        internal string ModelName
        {
            get
            {
                string folder = Path.Combine(SourcePath, "Model");
                return Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).FirstOrDefault() ?? "" : "";
            }
        }

        // Validated when the system holds its model's equation.
        public Task<bool> IsModelValidated() =>
            Task.FromResult(File.Exists(Path.Combine(SourcePath, "Model", ModelName, "TBESTModelEquation.dll")));
    }

    public class TBESTScenarios
    {
        private readonly TransitSystem system;

        public TBESTScenarios(TransitSystem system) { this.system = system; }

        public List<TBESTScenario> List { get; } = new List<TBESTScenario>();

        public Task Load()
        {
            string folder = Path.Combine(system.SourcePath, "Scenarios");
            string model = system.ModelName;
            List.Clear();
            if (Directory.Exists(folder))
                List.AddRange(Directory.GetDirectories(folder).Select(n => new TBESTScenario { ModelName = model }));
            return Task.CompletedTask;
        }
    }

    public class TBESTScenario
    {
        public string ModelName { get; set; }
    }
}
