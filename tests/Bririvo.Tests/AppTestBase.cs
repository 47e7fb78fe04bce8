using System;
using System.IO;
using System.Linq;
using Bririvo.Host;
using ClinicServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Bririvo.Tests
{
    /// <summary>
    /// Each test gets a fresh ClinicServer in-process on a free loopback port and starts the app through
    /// the host's own code, in folders of its own (cache, secure storage).
    /// </summary>
    public abstract class AppTestBase : IDisposable
    {
        /// <summary>The theme app of clinic.json.</summary>
        protected static readonly Guid ThemeAppId = Guid.Parse("3f6c2a9e-5b1d-4c8e-9a27-6d0e4b7f1c35");

        protected readonly WebApplication Server;
        protected readonly string DataDir = Directory.CreateTempSubdirectory("bririvo-test").FullName;
        protected HostSession Session;

        protected AppTestBase()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(DataDir, "config"));
            Server = ClinicServerApp.Create("http://127.0.0.1:0");
            Server.Start();
        }

        protected PatientState Patients => PatientApi.GetState(Server.Services);

        protected string Start(Guid? appId = null)
        {
            Session = new HostSession(Server.Urls.First(), appId, Path.Combine(DataDir, "cache"));
            return Session.Start();
        }

        /// <summary>Runs the commands one by one and returns the last screen.</summary>
        protected string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = Session.Execute(command);
            return screen;
        }

        public void Dispose()
        {
            Server.StopAsync().Wait();
            Server.DisposeAsync().AsTask().Wait();
        }
    }
}
