/*
 * Starts the Blazor WebAssembly consent app. It mounts App at #app and HeadOutlet after head, then
 * registers an HttpClient based at the host address, local storage, Telerik, localization and the
 * managers, and runs the host. UserAccessManager's level comes from configuration. LanguageManager
 * and UserAccessManager are scoped, while NotificationManager is a singleton.
 */
namespace ConsentModule;

using System;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using ConsentModule.Managers;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor;

public class Program
{
    private static async Task Main( string[] args )
    {
        var Builder = WebAssemblyHostBuilder.CreateDefault( args );

        Builder.RootComponents.Add<App>( "#app" );
        Builder.RootComponents.Add<HeadOutlet>( "head::after" );

        // "api/..." and "sample-data/..." are relative to the app (/consent/)
        _ = Builder.Services.AddScoped( _ => new HttpClient { BaseAddress = new Uri( Builder.HostEnvironment.BaseAddress ) } );

        _ = Builder.Services.AddBlazoredLocalStorage();
        _ = Builder.Services.AddTelerikBlazor();
        // An empty ResourcesPath looks resources up by the type's full name, without a folder
        // prefix.
        _ = Builder.Services.AddLocalization( options => { options.ResourcesPath = ""; } );

        // Enum.Parse here is case-sensitive and throws when the service is first resolved if
        // "UserAccessLevel" holds a value that is not one of the four names.
        AddUserAccessManager( Builder.Services );
        _ = Builder.Services.AddScoped<LanguageManager>();
        _ = Builder.Services.AddSingleton<NotificationManager>();

        await Builder.Build().RunAsync();
    }

    // The signed-in user's access level: "UserAccessLevel" in wwwroot/appsettings.json (Admin, ViewAll, Teacher or Student; Admin when absent).
    public static void AddUserAccessManager( IServiceCollection Services ) =>
        _ = Services.AddScoped( Provider => new UserAccessManager
        {
            UserAccessLevel = Enum.Parse<AccessLevel>( Provider.GetRequiredService<IConfiguration>()[ "UserAccessLevel" ] ?? nameof( AccessLevel.Admin ) )
        } );
}
