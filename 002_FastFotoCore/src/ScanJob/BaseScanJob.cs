/*
 * Shared base for scan jobs. It holds the static current job, through which code such as
 * PhotoProcessor cancels work. It also exposes cancel events whose explicit accessors add to
 * protected delegates that subclasses invoke.
 */
using System;
using System.Timers;
using FastFotoCore.Config;

namespace FastFotoCore.ScanJob
{
    public abstract class BaseScanJob
    {
        #region Public members 
        
        /// <summary>
        /// Static, so one job is current for the whole process; only subclasses set it, and
        /// ScanJobTest clears it in End.
        /// </summary>
        public static IScanJob currentScanJob { get; protected set; }

        public event Action eventOnScanningCancel
        {
            add
            {
                _eventOnScanningCancel += value;
            }

            remove
            {
                _eventOnScanningCancel -= value;
            }
        }

        public event Action eventOnEnhancementCancel
        {
            add
            {
                _eventOnEnhancementCancel += value;
            }

            remove
            {
                _eventOnEnhancementCancel -= value;
            }
        }

        /// <summary>
        /// Subclasses set this; ScanJobTest sets it in CancelScanning.
        /// </summary>
        public bool isCancellingEnhancements { get { return _isCancellingEnhancements; } }

        #endregion


        #region Protected members
        
        /// <summary>
        /// Both start as empty lambdas, so Invoke works with no subscribers and needs no null
        /// check.
        /// </summary>
        protected Action _eventOnScanningCancel = () => { };
        protected Action _eventOnEnhancementCancel = () => { };
        protected bool _isCancellingEnhancements;

        #endregion
    }
}
