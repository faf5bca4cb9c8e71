/*
 * Checks two behaviours of the legacy helper's configuration on Mono's registry. Scheduler paths
 * are read from registry values until SetSchedulerPaths supplies them. Registering an instance id
 * under a path-shaped key fails with a negative code instead of throwing.
 */
using System;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    public class LegacyApplicationHelperTests
    {
        const string SchedulerKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server";

        [Fact]
        public void SchedulerPathsComeFromTheRegistryUntilSetExplicitly()
        {
            // Clearing both paths makes the getters fall back to the registry. The expected values
            // show that DATAPATHUNC feeds both SchedulerDataPath and DataPath, while ZMISUNC feeds
            // SchedulerPath.
            ConfigValues.SetSchedulerPaths(null, null);
            Registry.SetValue(SchedulerKey, "DATAPATHUNC", "/srv/scheduler-data");
            Registry.SetValue(SchedulerKey, "ZMISUNC", "/srv/scheduler");

            Assert.Equal("/srv/scheduler-data", ConfigValues.SchedulerDataPath);
            Assert.Equal("/srv/scheduler-data", ConfigValues.DataPath);
            Assert.Equal("/srv/scheduler", ConfigValues.SchedulerPath);

            ConfigValues.SetSchedulerPaths("/given/path", "/given/data");
            Assert.Equal("/given/path", ConfigValues.SchedulerPath);
            Assert.Equal("/given/data", ConfigValues.SchedulerDataPath);
        }

        [Fact]
        public void InstanceIdCannotBeRegisteredUnderAPathKeyOnMonosRegistry()
        {
            // The failure is reported through the return value and the out parameters, not as an
            // exception. Calculate, however, is still expected to throw afterwards.
            bool created = InstanceID.RegisterInstanceID(2.0, out int returnCode, out string returnMessage);

            Assert.False(created);
            Assert.True(returnCode < 0);
            Assert.Contains("RegistryKey", returnMessage);
            Assert.Throws<FormatException>(() => InstanceID.Calculate());
        }
    }
}
