// Tests of the ServiceLocator's public calls; one class, since its container is static.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Dorbevio.API.Utilities.ServiceLocator;
using Dorbevio.Example;
using Xunit;

namespace Tests
{
    [Export]
    public class LocalPart
    {
    }

    public class Host
    {
        [Import]
        public IReverser Reverser { get; set; }
    }

    public class ServiceLocatorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this resets the static Container before
        /// every test and keeps results independent of test order.
        /// </summary>
        public ServiceLocatorTests()
        {
            ServiceLocator.Container = null;
            // An empty reader makes any console read during a test return at once instead of
            // waiting.
            Console.SetIn(new StringReader(""));
        }

        [Fact]
        public void InitializeFindsPartsBesideLibraryOnce()
        {
            ServiceLocator.Initialize();
            CompositionContainer container = ServiceLocator.Container;
            // Calling Initialize a second time must keep the same container, which the Assert.Same
            // check proves.
            ServiceLocator.Initialize();
            Assert.Same(container, ServiceLocator.Container);
            Assert.Equal("cba", ServiceLocator.GetInstance<IReverser>().Reverse("abc"));
        }

        [Fact]
        public void InitializeWithAssemblyFindsItsParts()
        {
            // LocalPart is exported only from the test assembly, so finding it shows that the
            // passed assembly was searched.
            ServiceLocator.Initialize(typeof(LocalPart).Assembly);
            Assert.NotNull(ServiceLocator.GetInstance<LocalPart>());
        }

        [Fact]
        public void GetInstanceWithHostFillsImports()
        {
            Host host = new Host();
            // Passing the host both returns an instance and fills the host's Import property.
            Assert.NotNull(ServiceLocator.GetInstance<IReverser>(host));
            Assert.NotNull(host.Reverser);
        }

        [Fact]
        public void ComposePartsFillsImports()
        {
            Host host = new Host();
            ServiceLocator.ComposeParts(host);
            Assert.NotNull(host.Reverser);
        }

        [Fact]
        public void GetInstanceOfMissingExportReportsAndRethrows()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // Nothing here exports IDisposable, so the exception must still reach the caller after
            // its message is written to the captured output.
            var ex = Assert.Throws<ImportCardinalityMismatchException>(() => ServiceLocator.GetInstance<IDisposable>());
            Assert.Contains("Exception Message: " + ex.Message, output.ToString());
            Assert.Contains("Application will crash now", output.ToString());
        }
    }
}
