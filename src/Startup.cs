/*
 * Registers SQLite-backed Identity and MVC with Newtonsoft JSON, then builds the request pipeline.
 * Configure takes AppDbContext as a parameter, so the context is resolved from the services before
 * any middleware is added. Routes with no controller or action go to the Schulhaus controller's
 * Index.
 */
using App.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace APP
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddDbContext<AppDbContext>(options => options.UseSqlite(Configuration.GetConnectionString("DefaultConnection")));
            services.AddDefaultIdentity<AppUser>().AddEntityFrameworkStores<AppDbContext>();
            // Eigenschaftsnamen wie in den Modellen (ID, name), das Grid bindet sie so;
            // beim Einfügen schickt es "ID":null, das bleibt ungesetzt
            services.AddControllersWithViews().AddNewtonsoftJson(options =>
            {
                options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            });
            services.AddRazorPages();
        }

        public void Configure(IApplicationBuilder app, AppDbContext db)
        {
            // EnsureCreated builds the schema from the model only when the database does not exist
            // yet. It neither applies migrations nor changes an existing database.
            db.Database.EnsureCreated();

            app.UseStaticFiles();
            app.UseRouting();
            // Authentication has to sit between UseRouting and UseAuthorization, so the signed-in
            // user is known when endpoint authorization runs.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllerRoute("default", "{controller=Schulhaus}/{action=Index}/{id?}");
                endpoints.MapRazorPages();
            });
        }
    }
}
