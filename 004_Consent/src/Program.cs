namespace ConsentModule;

using System;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using ConsentModule.Managers;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Telerik.Blazor;

internal class Program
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
        _ = Builder.Services.AddLocalization( options => { options.ResourcesPath = ""; } );

        _ = Builder.Services.AddScoped<UserAccessManager>();
        _ = Builder.Services.AddScoped<LanguageManager>();
        _ = Builder.Services.AddSingleton<NotificationManager>();

        await Builder.Build().RunAsync();
    }
}
