/*
 * Detects a connected supported scanner by reading the registry entries listed under the usbscan
 * service and matching each against ConfigManager.supportedDevicesInfo. The constructor passes its
 * interval on to the base detector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using FastFotoCore;
using FastFotoCore.Config;
using Microsoft.Win32;

namespace FastFotoWin.Model
{
    public class ScannerDetectorWin : ScannerDetector
    {
        public ScannerDetectorWin(double detectingInterval = 1000) : base(detectingInterval)
        {
        }

        protected override bool GetIsDeviceConnected()
        {
            // Any() stops the lazy enumeration at the first match, which also disposes the
            // registry key.
            return GetConnectedModelIds().Any();
        }

        // Returns modelIds
        public static IEnumerable<string> GetConnectedModelIds()
        {
            // Looking into registry; the key is closed once its values have been read
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\usbscan\Enum"))
            {
                // A missing key leaves key null, and a Count that is not a 32-bit integer gives
                // null. In both cases the loop body never runs and nothing is yielded.
                int? count = key?.GetValue("Count") as int?;

                for (int iIt = 0; count.HasValue && iIt < count; iIt++)
                {
                    string itDevice = key.GetValue(iIt.ToString()) as string;
                    foreach (var configDevice in ConfigManager.supportedDevicesInfo)
                    {
                        // An entry that matches several configured devices yields each of their
                        // model ids, so the sequence can contain duplicates.
                        if (configDevice.IsRegistryEntryMatching(itDevice))
                            yield return configDevice.modelId;
                    }
                }
            }
        }
    }
}
