/*
 * Holds the plugged components in the order they were added and calls each one in that order
 * through every lifecycle step. During initialization it hands its own command-line executor
 * dictionary to TormeraSettings, so executors that components register there are what
 * processCommandLine later finds by id. Business-logic initialization stops at the first component
 * that reports failure. Initialization, notifications and uninitialization visit every component
 * and log each one's time in seconds. startUp does not wait for the components' tasks; it hands
 * each one to StartupTaskManager under the component's type name.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Threading.Tasks;
using BelsaTra.BaseServices.DebugUtils;

namespace IxroVex
{
    
    /// <summary>
    /// aggregate component holding lots of components, stored in a dictionary indexed per component id
    /// </summary>
    public class IxroVexList
    {
        /// <summary>
        /// Insertion order here is the order of every loop below.
        /// </summary>
        protected List<ITormeraComponent> componentsList = new List<ITormeraComponent>();
        /// <summary>
        /// Starts empty; it is filled only by components that register executors through
        /// TormeraSettings during initializeComponents.
        /// </summary>
        protected Dictionary<int, ICommandLineExecutor> commandLineExecutors = new Dictionary<int, ICommandLineExecutor>();

        /// <summary>
        /// Returns false and adds nothing for null or for a component already in the list, as
        /// judged by Contains.
        /// </summary>
        public bool AddComponent(ITormeraComponent component)
        {
            if (component == null || componentsList.Contains(component))
                return false;

            componentsList.Add(component);
            return true;
        }

        #region Kernel components Callers (from components' implementation projects)
        public void setAudioCore(IntPtr audioCore)
        {
            foreach (var item in componentsList)
            {
                item.setAudioCore(audioCore);
            }
        }

        public void initializeComponents(TormeraSettings tormeraSettings)
        {
            // Assigned before the loop so that registrations made inside initializeComponent land
            // in this dictionary; anything placed in the settings' own dictionary before this call
            // is no longer reachable from it.
            tormeraSettings.commandLineExecutors = this.commandLineExecutors;

            foreach (var item in componentsList)
            {
                string loggableCompName = item.ToString();
                Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, "initializeComponents : initializing " + loggableCompName + " component .. ");
                // TickCount is in milliseconds; the log divides by 1000f, so 1530 ticks show as
                // 1.53 seconds.
                int initStartTick = Environment.TickCount;

                // The trace scope covers only the component call, not the logging around it.
                using (ScopedTraceNET trace = new ScopedTraceNET(loggableCompName + " InitializeComponent"))
                {
                    item.initializeComponent(tormeraSettings);
                }
                Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format(".. {0} component was initialized in {1} seconds", loggableCompName, (Environment.TickCount - initStartTick)/1000f));
            }
        }

        /// <summary>
        /// Each component adds its own interfaces to the one shared collector.
        /// </summary>
        public void CollectInterfaces(ManagedInterfaces.InterfacesCollector collector)
        {
            foreach (var item in componentsList)
            {
                item.getInterfaces(collector);
            }
        }

        #endregion

        #region Kernel utilities (from kernel only)
        ///// <summary>        
        ///// </summary>
        ///// <returns>exit code from unmanaged kernel</returns>
        public int processCommandLine(int dllType, List<String> paramsList, bool wasInitiatedByOtherInstance, string dllName)
        {
            // The lookup uses only dllType; dllName serves just the error message, and -1 is
            // returned when no executor has that id.
            if (commandLineExecutors.ContainsKey(dllType))
            {
                return commandLineExecutors[dllType].ExecuteCommandLine(paramsList, wasInitiatedByOtherInstance);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_ERROR, "IxroVexList::ProcessCommandLine : cannot locate component " + dllName);
                return -1;
            }
        }

        /// <summary>
        /// EXCLUSIVELY used in TormeraMainWindow.StartupMethod.daemonsInit
        /// </summary>
        public bool initializeBusinessLogic(ITormeraInterfaces tormeraInterfaces, bool isStartedHiddenByICE)
        {
            using (new ScopedTraceNET("IxroVexList.initializeBusinessLogic"))
            {
                // Components run in insertion order; a failure returns false at once, so later
                // components are skipped and earlier ones stay initialized.
                foreach (var item in componentsList)
                {
                    string loggableCompName = item.ToString();
                    Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, "InitBussinessLogicInDlls : initializing " + loggableCompName + " component .. ");
                    int initStartTick = Environment.TickCount;
                    using (new ScopedTraceNET(loggableCompName + " InitBussinessLogic"))
                    {
                        // The notice says the application will exit, but this method only logs and
                        // returns false.
                        if (!item.initializeBussinessLogic(tormeraInterfaces, isStartedHiddenByICE))
                        {
                            Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format("\r\nInitBussinessLogicInDlls: error initializing {0} => APPLICATION WILL EXIT !!!\r\n", loggableCompName));
                            return false;
                        }
                    }
                    Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format(".. {0} component was initialized in {1} seconds", loggableCompName, (Environment.TickCount - initStartTick) / 1000f));
                }
            }

            return true;
        }

        /// <summary>
        ///  empty notifications list currently
        /// </summary>
        /// <param name="notification"></param>
        public void NotifyComponents(ETormeraNotifications notification)
        {
            using (new ScopedTraceNET("IxroVexList.NotifyComponents"))
            {
                // Computed once because it is the same for every component.
                string notificationName = notification.ToString();
                foreach (var item in componentsList)
                {
                    string loggableCompName = item.ToString();
                    Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format("Send {0} notification to {1} component ...", notificationName, loggableCompName));
                    int initStartTick = Environment.TickCount;
                    using (new ScopedTraceNET(loggableCompName + " NotifyComponents"))
                    {
                        item.onNotificationFromKernel(notification);
                    }
                    Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format(".. {0} component handled notification {1} in {2} seconds", loggableCompName, notificationName, (Environment.TickCount - initStartTick)/1000f));
                }
            }
        }

        public void UninitializeComponents()
        {
            Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_ENTER, "IxroVexList : uninitializing components started :");
            // Components are uninitialized in the same order as they were initialized, not in
            // reverse.
            foreach (var item in componentsList)
            {
                string loggableCompName = item.ToString();
                Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format("Uninitializing component {0} ...", loggableCompName));
                int initStartTick = Environment.TickCount;
                using (new ScopedTraceNET(loggableCompName + " UninitializeComponent"))
                {
                    item.uninitializeComponent();
                }
                Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, String.Format("... component {0} was uninitialized in {1} seconds", loggableCompName, (Environment.TickCount - initStartTick) / 1000f));
            }
            Logger.Instance().WriteLog(LogLevels.TORMERA_LOG_LEVEL_DEFAULT, "IxroVexList : uninitializing components ended.");
        }

        /// <summary>
        /// Components that return null are skipped, so the list may hold fewer entries than there
        /// are components.
        /// </summary>
        public List<IComponentThreadSafeOperations> getComponentThreadSafeOperations()
        {
            List<IComponentThreadSafeOperations> operations = new List<IComponentThreadSafeOperations>();

            foreach (var component in componentsList)
            {
                IComponentThreadSafeOperations op = component.getComponentThreadSafeOperations();
                if (op!=null)
                    operations.Add(op);
            }

            return operations;
        }

        public void startUp()
        {
            using (new ScopedTraceNET("IxroVexList.startUp"))
            {
                var stm = StartupTaskManager.Instance;

                foreach (var component in componentsList)
                {
                    // The returned task is not awaited here; two components of the same type
                    // register under the same name.
                    Task task = component.startUp();
                    stm.Register(component.GetType().Name, task);
                }
            }
        }
        #endregion
    }
}
