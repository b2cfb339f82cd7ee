/*
 * Forwards installation checks and program launches to one implementation set by
 * AssignImplementation, through static methods that call its protected abstract members. The
 * static onInstallationsUpdated event stores its handlers on that implementation's
 * _onInstallationsUpdated delegate. Subscribing, or calling any method, before
 * AssignImplementation throws NullReferenceException because _current is still null.
 */
using System;
using FastFotoCore.Config;

namespace FastFotoCore.PushButtonCore
{
    public abstract class InstallationUtility
    {
        private static InstallationUtility _current;
        
        /// <summary>
        /// Adding or removing a handler goes to the implementation current at that moment, so
        /// handlers added before a later AssignImplementation stay on the earlier instance.
        /// </summary>
        public static event Action onInstallationsUpdated
        {
            add => _current._onInstallationsUpdated += value;
            remove => _current._onInstallationsUpdated -= value;
        }

        /// <summary>
        /// Starts as an empty lambda, so an implementation can invoke it without a null check even
        /// when nobody has subscribed.
        /// </summary>
        protected Action _onInstallationsUpdated = () => { };

        protected bool isProgramsChanged;

        protected InstallationUtility() { }
        
        public static void AssignImplementation(InstallationUtility implementation)
        {
            _current = implementation;
        }

        public static void CheckProgramsInstallation()
        {
            _current.DoCheckProgramsInstallation();
        }
        
        protected abstract void DoCheckProgramsInstallation();

        public static bool IsProgramInstalled(PushButtonProgram program, out string path)
        {
            return _current.DoIsProgramInstalled(program, out path);
        }
        
        protected abstract bool DoIsProgramInstalled(PushButtonProgram program, out string path);
        
        public static bool IsProgramInstalled(PushButtonProgram program)
        {
            return _current.DoIsProgramInstalled(program);
        }

        protected abstract bool DoIsProgramInstalled(PushButtonProgram program);

        public static void LaunchProgram(PushButtonProgram program)
        {
            _current.DoLaunchProgram(program);
        }

        protected abstract void DoLaunchProgram(PushButtonProgram program);
    }
}
