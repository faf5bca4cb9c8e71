/*
 * Tests the portal processing component, which is loaded by type name at runtime and driven
 * through its interface, plus its public static helpers, which are called by reflection. Each test
 * instance gets its own temp root with a "db" subfolder, and the whole root is removed on dispose.
 * Application data strings are formatted with that root. "{root}|db" resolves to a logical path
 * and a database name. "…DataPath={root}" resolves to a path with an empty name. Processing copies
 * the input file and writes metadata.xml under root/store/operation/message id.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using RConnect.Definitions.ResourceConnection;
using SELBENOR.ServiceContract.PortalProcessing;
using Xunit;

namespace Backend.Tests
{
    public class PortalProcessingTests : IDisposable
    {
        /// <summary>
        /// Serves as both the namespace prefix and the assembly part of the assembly-qualified type
        /// names below.
        /// </summary>
        const string AssemblyName = "SELBENOR.ApplicationServer.PortalProcessing";
        /// <summary>
        /// xUnit builds a new class instance per test, so every test writes to a fresh folder.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid().ToString("N"));

        public PortalProcessingTests() => Directory.CreateDirectory(Path.Combine(_root, "db"));

        /// <summary>
        /// Recursive, so it also removes every folder and file that processing wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        // Loaded as 004's MessageHandlerTools loads it.
        static IPortalMessageProcessing Load() => (IPortalMessageProcessing)Activator.CreateInstance(
            Type.GetType($"{AssemblyName}.PortalMessageProcessing,{AssemblyName}", true));

        /// <summary>
        /// Reflection writes out-parameter results back into the args array, which is how
        /// ResolveConnectionStringRules reads them. A single string argument, even null, is wrapped
        /// into a one-element array.
        /// </summary>
        static object Helper(string method, params object[] args) =>
            Type.GetType($"{AssemblyName}.HelperFunctions,{AssemblyName}", true)
                .GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);

        /// <summary>
        /// In the DataPath case the database name is empty, so Path.Combine skips it and the files
        /// land directly under the root.
        /// </summary>
        [Theory]
        [InlineData("{0}|db", "db")]
        [InlineData("Server=x;DataPath={0}", "")]
        public void ProcessStoresMetadataAndFileInTheClientsDataFolder(string applicationData, string store)
        {
            var file = Path.Combine(_root, "in.tmp");
            File.WriteAllText(file, "content");
            var info = new OneClickAppsFakturaInfo { OrganizationId = Guid.NewGuid() };
            var processing = Load();
            // Must run before processing: "m1" becomes the per-message folder name checked below.
            processing.SetCurrentProcessingInfos("queue", "m1", "BuyerInvoicing");

            // A return of 0 is what counts as success here.
            Assert.Equal(0, processing.ProcessBuyerInvoicing(info, string.Format(applicationData, _root), "DORRINEX", "m1", file));

            var folder = Path.Combine(_root, store, "ProcessBuyerInvoicing", "m1");
            Assert.Equal("content", File.ReadAllText(Path.Combine(folder, "in.tmp")));
            // Reads the metadata back with the DataContractSerializer and compares only the
            // organization id, which is a fresh Guid per run.
            using (var stream = File.OpenRead(Path.Combine(folder, "metadata.xml")))
                Assert.Equal(info.OrganizationId, ((OneClickAppsFakturaInfo)new DataContractSerializer(typeof(OneClickAppsFakturaInfo)).ReadObject(stream)).OrganizationId);
        }

        /// <summary>
        /// Only a pipe-separated value naming an existing subfolder passes. A missing subfolder
        /// fails, and so does a value without a pipe, which cannot be resolved.
        /// </summary>
        [Theory]
        [InlineData("{0}|db", true)]
        [InlineData("{0}|missing", false)]
        [InlineData("{0}", false)]
        public void CheckDBConnectionNeedsAResolvableExistingFolder(string applicationData, bool expected)
        {
            Assert.Equal(expected, Load().CheckDBConnection(string.Format(applicationData, _root), "DORRINEX"));
        }

        /// <summary>
        /// Exactly two pipe parts give path and name. A DataPath key gives its value and an empty
        /// name. Three parts or plain text fail, and both outputs are empty strings rather than
        /// null.
        /// </summary>
        [Theory]
        [InlineData("a|b", true, "a", "b")]
        [InlineData("x;DataPath=c", true, "c", "")]
        [InlineData("a|b|c", false, "", "")]
        [InlineData("plain", false, "", "")]
        public void ResolveConnectionStringRules(string applicationData, bool resolved, string logicalPath, string dbName)
        {
            // Slots 1 and 2 start as null and receive the out values after Invoke.
            var args = new object[] { applicationData, null, null };
            Assert.Equal(resolved, Helper("ResolveConnectionString", args));
            Assert.Equal(logicalPath, args[1]);
            Assert.Equal(dbName, args[2]);
        }

        /// <summary>
        /// The match is case-sensitive: "tsenit" and null both fall back to Dorrinex.
        /// </summary>
        [Theory]
        [InlineData("DORRINEX", ConnectionType.Dorrinex)]
        [InlineData("Tsenit", ConnectionType.Tsenit)]
        [InlineData("tsenit", ConnectionType.Dorrinex)]
        [InlineData(null, ConnectionType.Dorrinex)]
        public void ResolveConnectionTypeMatchesExactly(string clientType, ConnectionType expected)
        {
            Assert.Equal(expected, Helper("ResolveConnectionType", clientType));
        }
    }
}
