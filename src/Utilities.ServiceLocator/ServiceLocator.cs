/*
 * Lazily builds one process-wide MEF composition container and hands out exported parts from it.
 * Both Initialize overloads create the catalog and container under a lock, with a null check
 * before and after taking it, so whichever runs first wins and later calls do nothing. GetInstance
 * and ComposeParts call the parameterless Initialize first, so a container built earlier from a
 * specific assembly is kept. Catalog and Container are public and static, and can be replaced
 * directly without the lock.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Dorbevio.API.Utilities.ServiceLocator
{
    public class ServiceLocator
    {
        private static readonly object LockObj = new object();
        /// <summary>
        /// Volatile so that the unlocked null check in Initialize sees a container that another
        /// thread has published.
        /// </summary>
        private static volatile CompositionContainer container;
        public static AggregateCatalog Catalog;

        public static CompositionContainer Container
        {
            get { return ServiceLocator.container; }
            set { ServiceLocator.container = value; }
        }

        [DebuggerStepThrough]
        public static void Initialize()
        {
            if(Container == null)
            {
                lock(LockObj)
                {
                    if (Container == null)
                    {
                        Catalog = new AggregateCatalog();
                        // When no directory is found, no directory catalogs are added, and the
                        // container exports nothing from disk.
                        string parentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        if (!string.IsNullOrEmpty(parentDir))
                        {
                            // Only executables and Dorbevio-prefixed DLLs beside this assembly are
                            // scanned, not other DLLs in the folder.
                            Catalog.Catalogs.Add(new DirectoryCatalog(parentDir, "*.exe"));
                            Catalog.Catalogs.Add(new DirectoryCatalog(parentDir, "Dorbevio.*.dll"));
                        }
                        Container = new CompositionContainer(Catalog);
                    }
                }
            }
        }

        [DebuggerStepThrough]
        public static void Initialize(Assembly assembly)
        {
            if (Container == null)
            {
                lock (LockObj)
                {
                    if (Container == null)
                    {
                        Catalog = new AggregateCatalog();
                        // The given assembly is added first, but unlike the parameterless
                        // overload, no *.exe files are scanned.
                        Catalog.Catalogs.Add(new AssemblyCatalog(assembly));
                        string parentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        if (!string.IsNullOrEmpty(parentDir))
                        {
                            Catalog.Catalogs.Add(new DirectoryCatalog(parentDir, "Dorbevio.*.dll"));
                        }
                        Container = new CompositionContainer(Catalog);
                    }
                }
            }
        }

        [DebuggerStepThrough]
        public static T GetInstance<T>(object host)
        {
            Initialize();                                   //Compose if not already composed.
            // Fills the host's imports without tracking them for recomposition; the value returned
            // next does not depend on the host.
            AttributedModelServices.SatisfyImportsOnce(Container, host);
            // GetExportedValue throws if zero exports, or more than one, match T.
            return Container.GetExportedValue<T>();         // Return the instance
        }

        [DebuggerStepThrough]
        public static T GetInstance<T>()
        {
            try
            {

                Initialize();                                   //Compose if not already composed.
                return Container.GetExportedValue<T>();         // Return the instance

            }
            catch(Exception ex)
            {
                // For a type-load failure, each loader exception is printed, because the outer
                // message alone does not name the type that failed.
                ReflectionTypeLoadException rtle = ex as ReflectionTypeLoadException;
                if(rtle != null)
                {
                    foreach (var item in rtle.LoaderExceptions)
                    {
                        Console.WriteLine("LoaderException Message: " + item.Message);
                        Console.WriteLine("LoaderException: " + item);
                    }
                }
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner Exception Message: " + ex.InnerException.Message);
                    Console.WriteLine("Inner Exception: " + ex.InnerException);
                }
                Console.WriteLine("Exception Message: " + ex.Message);
                Console.WriteLine("Exception:" + ex);
                Console.WriteLine();
                Console.WriteLine("Application will crash now");
                // Waits for a line of console input, then rethrows the original exception with its
                // stack trace intact.
                Console.ReadLine();
                throw;
            }

        }

        /// <summary>
        /// Composes a Host part with the container.
        /// </summary>
        public static void ComposeParts(object host)
        {
            Initialize();
            // Satisfies the host's imports and adds the host's exports to the container.
            if(Container != null)
                AttributedModelServices.ComposeParts(Container, host);
        }
    }
}
