/*
 * Hosts the web API: ConfigureServices registers Swagger docs with a Bearer header scheme, SignalR
 * and MVC behind a CORS policy built from OrigensPermitidas. Configure then wires the pipeline and
 * blocks until the shared TefService reports Iniciado. Before the first Autenticar call it stores
 * the hub context in TefFactory, so NotificaStatusProcessando has something to broadcast through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using GalreTor.TEF.WebApi;
using Microsoft.OpenApi.Models;

namespace GalreTor.TEF
{
    public class Startup
    {
        /// <summary>
        /// Read once, when the class is first touched. A missing setting makes Split throw during
        /// type initialization. TefHub compares origins against this array exactly, so with "a, b"
        /// the second entry is " b", leading space included.
        /// </summary>
        public static readonly string[] OrigensPermitidas = System.Configuration.ConfigurationManager.AppSettings["OrigensPermitidas"].Split(',');

        public Startup(Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Version = "v1", Title = "GALRETOR - TEF API", Description = "Api de integração tef" });

                // Shown as an API-key header named Authorization, so the Swagger UI sends exactly
                // what is typed and the user supplies the "Bearer " prefix.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    In = ParameterLocation.Header,
                    Description = "Please enter into field the word 'Bearer' following by space and JWT",
                    Name = "Authorization",
                    Type = SecuritySchemeType.ApiKey
                });

                // Applies the Bearer scheme to every operation; API-key schemes take an empty
                // scope list.
                c.AddSecurityRequirement(new OpenApiSecurityRequirement {
                    { new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" } }, Enumerable.Empty<string>().ToList() },
                });

                c.DescribeAllEnumsAsStrings();

                // The XML doc file is looked up in the working directory rather than the assembly
                // folder, named after the entry assembly.
                var filePath = Path.Combine(Directory.GetCurrentDirectory(),
                                    Assembly.GetEntryAssembly().GetName().Name + ".xml");
                c.IncludeXmlComments(filePath);

            });

            services.AddSignalR();
            services.AddCors(options =>
            {
                options.AddPolicy("SomePolicy", builder =>
                {
                    builder.AllowAnyMethod()
                    .AllowAnyHeader()
                    .WithOrigins(OrigensPermitidas)
                    .AllowCredentials();
                });
            });

            services.AddMvc();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IServiceProvider serviceProvider)
        {
            // CORS comes first so that hub and MVC requests, including preflights, get the policy
            // headers.
            app.UseCors("SomePolicy");

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseDeveloperExceptionPage();

            app.UseSwagger();
            app.UseSwaggerUI(c =>
            {
                c.SwaggerEndpoint("/swagger/v1/swagger.json", "GALRETOR - TEF API");
                // An empty prefix serves the Swagger UI at the site root.
                c.RoutePrefix = string.Empty;
            });

            app.UseSignalR(routes =>
            {
                routes.MapHub<TefHub>("/tef");
            });

            app.UseMvc();
            TefFactory.context = serviceProvider.GetRequiredService<IHubContext<TefHub>>();
            // Retries every 15 seconds, printing a dot per attempt, until Iniciado is true;
            // Configure does not return until then, so startup waits on it.
            TefFactory.Service.Autenticar();
            Console.Write("INICIALIZANDO GPPLUS AGUARDE!");
            while (!TefFactory.Service.Iniciado)
            {
                Console.Write(".");                
                System.Threading.Thread.Sleep(15000);
                TefFactory.Service.Autenticar();
            }
            Program.Hide();
        }
    }
}
