// Stands in for the clinic's API server (https://api.clinic.example) that the app's Repository calls.
// It binds to 127.0.0.1 only and answers from the data file clinic.json beside it.
namespace ClinicServer
{
    public static class ClinicServerApp
    {
        /// <summary>A server on url (e.g. "http://127.0.0.1:0" for a free port) with its own fresh copy of the data.</summary>
        public static WebApplication Create(string url, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton(ClinicData.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(ClinicData).Assembly.Location), "clinic.json")));
            var app = builder.Build();
            CatalogueApi.Map(app);
            PatientApi.Map(app);
            return app;
        }

        public static void Main(string[] args)
        {
            var i = Array.IndexOf(args, "--urls");
            var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("ASPNETCORE_URLS") ?? "http://127.0.0.1:5080";
            Create(url).Run();
        }
    }
}
