/*
 * Builds configuration from appsettings.json and environment variables, registers MVC, three bound
 * settings sections and five scoped services, and sets up the request pipeline. The host calls the
 * constructor, then ConfigureServices, then Configure. The Configuration built in the constructor
 * supplies the settings bindings. Requests pass through the exception handler, then static files,
 * then MVC routes that send mapping URLs to Home's Router or Index action.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SpaServices.Webpack;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using BH.API.Identity.Client.NetCore;
using BH.API.Subscriptions.Client.NetCore;
using BH.Signup.Core.Domain;
using BH.Signup.Core.Services;
using BH.Signup.Core.Repositories;
using Microsoft.Extensions.Logging;

namespace signup.pelneno.com
{
    public class Startup
    {
        public Startup(IHostingEnvironment env)
        {
            // Environment variables are added after the JSON file, so a variable with the same key
            // overrides the file's value. Because the file is optional, a missing appsettings.json
            // raises no error.
            var builder = new ConfigurationBuilder().SetBasePath(env.ContentRootPath)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables();

            Configuration = builder.Build();

            System.Console.WriteLine("EnvironmentName " + env.EnvironmentName);

        }

        public IConfigurationRoot Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Endpoint routing is turned off so that the UseMvc route table in Configure is used.
            services.AddMvc(options => options.EnableEndpointRouting = false);
            services.AddOptions();
            // A missing section still binds, leaving the settings object at its default values.
            services.Configure<IdentityProxySettings>(Configuration.GetSection("IdentityProxySettings"));
            services.Configure<SubscriptionProxySettings>(Configuration.GetSection("SubscriptionProxySettings"));
            services.Configure<DataConnectionSettings>(Configuration.GetSection("DataConnectionSettings"));
            // Scoped registrations create one instance per request, shared by everything resolved
            // within that request.
            services.AddScoped<IFormTemplateClientMapService, DefaultFormTemplateClientMapService>();
            services.AddScoped<IClientMappingsService, DefaultClientMapService>();
            services.AddScoped<ITokenService, DefaultTokenService>();
            services.AddScoped<ILogRepository, RuntimeErrorRepository>();
            services.AddScoped<ILogService, DefaultLogService>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            if (env.IsDevelopment())
            {
                // Webpack middleware runs only in Development, and hot module replacement is
                // turned off.
                app.UseWebpackDevMiddleware(new WebpackDevMiddlewareOptions
                {
                    HotModuleReplacement = false
                });
            }
            // Registered before static files and MVC so that it catches exceptions thrown by both
            // and re-executes the request at /Errors/Error, which the "error" route handles.
            app.UseExceptionHandler("/Errors/Error");
            app.UseStaticFiles();


            // Routes are tried in the order listed, and the first whose template matches wins.
            app.UseMvc(routes =>
            {
                // this should handle the nat and group, the nat and Group and the Group and user maps
                routes.MapRoute(
                    name: "router-nat-and-group",
                    template: "{NatMap}/group/{GroupMap}",
                    defaults: new { Controller = "Home", Action = "Router" }
                );

                // For example, "/a/group/b/admin/user/5" reaches Home/Router with NatMap=a,
                // GroupMap=b, UserType=admin and UserID=5.
                routes.MapRoute(
                    name: "router-nat-and-group-and-user",
                    template: "{NatMap}/group/{GroupMap}/{UserType}/user/{UserID}",
                    defaults: new { Controller = "Home", Action = "Router" }
                );

                // The trailing "form/{FormTemplateID}" segments send a URL to Home/Index instead
                // of the Router action; without them the same prefix would match a router
                // route.
                routes.MapRoute(
                  name: "index-nat-and-group",
                  template: "{NatMap}/group/{GroupMap}/form/{FormTemplateID}",
                  defaults: new { Controller = "Home", Action = "Index" }
                );

                // For example, "/a/group/b/admin/user/5/form/9" reaches Home/Index with the same
                // values plus FormTemplateID=9.
                routes.MapRoute(
                    name: "index-nat-and-group-and-user",
                    template: "{NatMap}/group/{GroupMap}/{UserType}/user/{UserID}/form/{FormTemplateID}",
                    defaults: new { Controller = "Home", Action = "Index" }
                );

                routes.MapRoute(
                    name: "error",
                    template: "Errors/Error",
                    defaults: new { Controller = "Errors", Action = "Error" }
                );

            });
        }
    }
}
