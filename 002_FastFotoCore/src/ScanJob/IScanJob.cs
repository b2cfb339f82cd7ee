/*
 * Scan job contract: TrySetup reports success, and scanning and enhancement each have a cancel
 * method and cancel event.
 */
using System;

namespace FastFotoCore.ScanJob
{
    public interface IScanJob
    {
        void StartScanning();
        bool TrySetup();
        void FinishScanning();

        event Action eventOnScanningCancel;
        event Action eventOnEnhancementCancel;
        bool isCancellingEnhancements { get; }
        void CancelEnhancement();
        void CancelScanning();
        void End();
    }
}
