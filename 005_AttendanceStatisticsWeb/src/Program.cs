/*
 * Boots the Blazor WebAssembly client by loading JSON configuration, mounting the root components
 * and choosing how the HttpClient is supplied from the "debug" flag. It then registers the app
 * services, builds the host, awaits the Settings load and only then runs the host.
 */
namespace AttendanceStatistics.Web;



using AttendanceStatistics.Web.Helpers;
using AttendanceStatistics.Web.Localization;
using Blazored.LocalStorage;
using Enums;
using Managers;
using Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System.Net.Http.Headers;

using Telerik.Blazor;

internal class Program
{
    private static async Task Main( string[] args )
    {
        var Builder = WebAssemblyHostBuilder.CreateDefault( args );

        // Load JSON configuration

        Builder.Configuration.AddJsonFile( "appsettings.json" );
        // Passing true makes this file optional, so startup continues without it; keys it defines
        // override those from appsettings.json.
        Builder.Configuration.AddJsonFile( "appsettings.Development.json", true );

        // Configuration for development
        var http = new HttpClient
        {
            BaseAddress = new Uri( Builder.HostEnvironment.BaseAddress ),
        };
        var configuration = Builder.Configuration;

        Builder.RootComponents.Add<App>( "#app" );
        Builder.RootComponents.Add<HeadOutlet>( "head::after" );

        // Convert.ToBoolean returns false for a missing key, so a missing "debug" takes the else
        // branch; a value that is not "true" or "false" throws FormatException.
        if ( Convert.ToBoolean( configuration[ "debug" ] ) )
        {
            var baseAddress = configuration[ "api_base_url" ];

            if ( !string.IsNullOrWhiteSpace( baseAddress ) )
            {
                http.BaseAddress = new Uri( baseAddress );
            }

            // Every scope receives the single client built above, and no token headers are added
            // to it.
            _ = Builder.Services.AddScoped( _ => http );
        }
        else
        {
            // Each scope builds its own client here, reading the token and base URL when the
            // client is resolved and falling back to the host base address if the URL is blank.
            _ = Builder.Services.AddScoped( _ =>
                    {
                        var Token = configuration[ "token" ];
                        var BaseAddress = configuration[ "api_base_url" ];

                        var http = new HttpClient
                        {
                            BaseAddress = !string.IsNullOrWhiteSpace( BaseAddress )
                                ? new Uri( BaseAddress )
                                : new Uri( Builder.HostEnvironment.BaseAddress )
                        };

                        http.DefaultRequestHeaders.Add( "Eldanor-Absence", "1" );

                        // The token goes into both headers only when it is non-blank, while the
                        // custom header above is always sent.
                        if ( !string.IsNullOrWhiteSpace( Token ) )
                        {
                            http.DefaultRequestHeaders.Add( "Authorization", Token );
                            http.DefaultRequestHeaders.Add( "Eldanor-Token", Token );
                        }

                        return http;
                    }
            );
        }

        // Add services
        _ = Builder.Services.AddBlazoredLocalStorage();

        _ = Builder.Services.AddTelerikBlazor();
        _ = Builder.Services.AddLocalization( options => { options.ResourcesPath = ""; } );

        _ = Builder.Services.AddScoped<Settings>();
        _ = Builder.Services.AddScoped<HtmlRenderer>();
        _ = Builder.Services.AddScoped<BlazorRenderer>();
        _ = Builder.Services.AddScoped<StateManager>();
        _ = Builder.Services.AddScoped<UserAccessManager>();
        _ = Builder.Services.AddSingleton<NotificationManager>();
        _ = Builder.Services.AddScoped<SessionManager>();
        _ = Builder.Services.AddScoped<AbsenceApiService>();

        _ = Builder.Services.AddScoped<CultureManager>();
        _ = Builder.Services.AddScoped<TranslationService>();

        var Host = Builder.Build();

        // This runs between Build and RunAsync, so components start with settings already loaded.
        await Host.Services.GetRequiredService<Settings>().SetSettings();

        await Host.RunAsync();

    }
}
