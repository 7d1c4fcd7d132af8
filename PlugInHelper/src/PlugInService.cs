/*
 * Loads every exported plug-in of type T when the service is constructed, using MefHelper to scan
 * the plug-in location's subfolders and compose exports of T. It then walks the loaded instances
 * and logs the title and assembly folder of those that implement IPlugIn. Any failure while
 * loading is logged and rethrown, wrapped with the plug-in type name.
 */
using System.Composition.Hosting;
using System.Composition.Convention;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace PlugInHelper
{
    /// <summary>
    /// Base class for Plug-In services. Constructor loads the plug-in DLLs from the specified location.
    /// </summary>
    public class PlugInService<T>
    {
        protected readonly string _plugsinLocation;
        protected readonly ILogger _logger;

        protected List<T> PlugIns { get; }

        public PlugInService(ILogger logger, string  plugsinLocation)
        {
            try 
            {
                _logger = logger;
                _logger.LogInformation("Loading " + typeof(T).ToString() + " plugins.");
                _plugsinLocation = plugsinLocation;

                // GetPlugIns disposes its composition container before returning, so PlugIns holds
                // the exported instances as they stood at that moment.
                PlugIns = MefHelper.GetPlugIns<T>(plugsinLocation, typeof(T)).ToList() ?? new List<T>();


                foreach (T ob in PlugIns)
                {
                    if (ob != null)
                    {
                        // The owning assembly's file location is what gives the plug-in's folder
                        // for the log lines below.
                        Assembly? plugInAssembly = Assembly.GetAssembly(ob.GetType());
                        if (plugInAssembly == null)
                        {
                            throw new Exception("Unexpedtedly the plugInAssembly is null");
                        }
                        // Exports that do not implement IPlugIn stay in PlugIns but are not logged
                        // individually.
                        if (ob is Obroren.PlugIns.IPlugIn)
                        {
                            string plugInLoadInfo = (ob.ToString() ?? string.Empty);

                            string? assemblyDirectory = Path.GetDirectoryName(plugInAssembly.Location);
                            if (string.IsNullOrEmpty(assemblyDirectory))
                            {
                                throw new Exception("Unexpedtedly. PlugIn assemblyDirectory is null or empty.[" + plugInLoadInfo);
                            }

                            var ipluIn = (Obroren.PlugIns.IPlugIn)ob;
                            _logger.LogInformation("Loading Plug-In: \"" + ipluIn.Title + "\" " + plugInLoadInfo);
                            _logger.LogInformation("Assembly Location :" + assemblyDirectory);




                        }
                    }
                }
                _logger.LogInformation(typeof(T).ToString() + " Plugins successfully loaded.");
            }
            catch (Exception ex)            
            {
                string msg = "Error occurred while loading " + typeof(T).ToString() + " plugins. " + ex.Message;
                _logger.LogInformation(msg);
                // The original exception is kept as the inner exception, so its stack trace
                // survives while the message names T.
                throw new Exception(msg, ex);
            }
        }

    }
}
