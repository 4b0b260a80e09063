using Seltefen.App.Services;
using Microsoft.Extensions.Hosting;
using Velopack;

namespace Seltefen.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack handles its install/update hooks first and may exit the process here.
        VelopackApp.Build().Run();

        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.AddSeltefen(AppSettings.FromEnvironment());
        using var host = builder.Build();
        new App(host).Run();
    }
}
