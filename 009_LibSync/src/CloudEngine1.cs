/*
 * Registers a directory as a Windows Cloud Files sync root and returns a CloudEngine2 bound to it.
 * When asked, it first reads any existing registration at that path, adopts its population policy,
 * and decides to unregister when the provider name differs. Unregistration, if requested or
 * decided, runs before registration. Failures of either call are logged with their HRESULT and
 * then thrown. The population choice resolved here is passed on to the returned engine.
 */
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace LibSync
{
    public class CloudEngine1
    {
        private ILogger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The flag arguments are defaults that verifyProviderName can overwrite, so the returned
        /// engine may get an alwaysFull value different from the one passed in.
        /// </summary>
        public async Task<CloudEngine2> RegisterAsync(
            Guid providerId,
            string rootDir,
            string providerName,
            string providerVersion,
            bool tryUnregisterFirst = false,
            bool verifyProviderName = false,
            bool alwaysFull = false
        )
        {
            // Forces an await so the caller gets the task back before the blocking Cloud Files
            // calls below run.
            await Task.Delay(1);

            if (verifyProviderName)
            {
                try
                {
                    var info = Vanara.PInvoke.CldApi.CfGetSyncRootInfoByPath<Vanara.PInvoke.CldApi.CF_SYNC_ROOT_STANDARD_INFO>(rootDir);

                    // An existing ALWAYS_FULL root keeps that policy, and any other existing
                    // policy turns alwaysFull off, overriding the argument.
                    alwaysFull = info.PopulationPolicy.Primary == Vanara.PInvoke.CldApi.CF_POPULATION_POLICY_PRIMARY.CF_POPULATION_POLICY_ALWAYS_FULL;

                    // This overrides the argument both ways: a matching name cancels a requested
                    // unregister, and a different name forces one.
                    tryUnregisterFirst = info.ProviderName != providerName;
                }
                catch (System.ComponentModel.Win32Exception e) when (e.HResult == unchecked((int)0x80004005))
                {
                }
            }

            if (tryUnregisterFirst)
            {
                var hr = Vanara.PInvoke.CldApi.CfUnregisterSyncRoot(rootDir);

                // A failed unregister is tolerated only for the one Win32 error code checked here;
                // any other failure is logged and rethrown.
                if (hr.Failed && hr != Vanara.PInvoke.HRESULT.HRESULT_FROM_WIN32(new Vanara.PInvoke.Win32Error(390u)))
                {
                    _log.Warn(
                        hr.GetException(),
                        "CldApi.CfUnregisterSyncRoot エラー 0x{0:X8}", (int)hr
                    );

                    hr.ThrowIfFailed();
                }
            }

            {
                // The UPDATE flag lets this call refresh an existing registration at rootDir.
                // Hydration is always full, and in-sync state set by the engine is preserved.
                var hr = Vanara.PInvoke.CldApi.CfRegisterSyncRoot(
                    rootDir,
                    new Vanara.PInvoke.CldApi.CF_SYNC_REGISTRATION
                    {
                        StructSize = (uint)Marshal.SizeOf<Vanara.PInvoke.CldApi.CF_SYNC_REGISTRATION>(),
                        ProviderName = providerName,
                        ProviderVersion = providerVersion,
                        SyncRootIdentity = IntPtr.Zero,
                        SyncRootIdentityLength = 0,
                        FileIdentity = IntPtr.Zero,
                        FileIdentityLength = 0,
                        ProviderId = providerId,
                    },
                    new Vanara.PInvoke.CldApi.CF_SYNC_POLICIES
                    {
                        StructSize = (uint)Marshal.SizeOf<Vanara.PInvoke.CldApi.CF_SYNC_POLICIES>(),
                        Hydration = new Vanara.PInvoke.CldApi.CF_HYDRATION_POLICY
                        {
                            Primary = Vanara.PInvoke.CldApi.CF_HYDRATION_POLICY_PRIMARY.CF_HYDRATION_POLICY_FULL,
                            Modifier = Vanara.PInvoke.CldApi.CF_HYDRATION_POLICY_MODIFIER.CF_HYDRATION_POLICY_MODIFIER_NONE,
                        },
                        Population = new Vanara.PInvoke.CldApi.CF_POPULATION_POLICY
                        {
                            Primary = alwaysFull
                                ? Vanara.PInvoke.CldApi.CF_POPULATION_POLICY_PRIMARY.CF_POPULATION_POLICY_ALWAYS_FULL
                                : Vanara.PInvoke.CldApi.CF_POPULATION_POLICY_PRIMARY.CF_POPULATION_POLICY_FULL,
                            Modifier = Vanara.PInvoke.CldApi.CF_POPULATION_POLICY_MODIFIER.CF_POPULATION_POLICY_MODIFIER_NONE,
                        },
                        InSync = Vanara.PInvoke.CldApi.CF_INSYNC_POLICY.CF_INSYNC_POLICY_PRESERVE_INSYNC_FOR_SYNC_ENGINE,
                        HardLink = Vanara.PInvoke.CldApi.CF_HARDLINK_POLICY.CF_HARDLINK_POLICY_NONE,
                    },
                    Vanara.PInvoke.CldApi.CF_REGISTER_FLAGS.CF_REGISTER_FLAG_UPDATE
                );

                // Unlike the unregister step, every failure here ends the call with the HRESULT's
                // exception after logging.
                if (hr.Failed)
                {
                    _log.Warn(
                        hr.GetException(),
                        "CldApi.CfRegisterSyncRoot エラー 0x{0:X8}", (int)hr
                    );

                    throw hr.GetException();
                }
            }

            // The engine is built only after registration succeeds, and it carries the resolved
            // alwaysFull value.
            return new CloudEngine2(
                rootDir: rootDir,
                providerId: providerId,
                alwaysFull: alwaysFull
            );
        }
    }
}
