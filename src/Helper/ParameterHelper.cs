using Microsoft.Extensions.Configuration;
using System.IO;

namespace App.Helper
{
    public class ParameterHelper
    {
        public ParameterHelper()
        {


        }
        /// <summary>
        /// Holt den Wert eines Parameters.
        /// Alle Parameter sind in der Appsettings zu finden
        /// Im Namen Appsettings unterhalb von Appsettings eingreit
        /// </summary>
        /// <param name="Keyvalue">
        /// Name des zu suchende Wertes
        /// </param>
        public string GetParameter(string Keyvalue)
        {
            // Rebuilds the configuration from disk on every call. A missing file or key returns
            // null.
            var CF = GetConfiguration();
            return CF.GetSection("Appsettings").GetSection(Keyvalue).Value;
        }

        /// <summary>
        /// liest die Parameterseite
        /// </summary>
        public IConfigurationRoot GetConfiguration()
        {
            // The path resolves against the process working directory, not the content root.
            // Starting the process from another folder finds no file.
            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: false);


            return builder.Build();
        }

    }
}
