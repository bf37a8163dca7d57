/*
 * Tracks whether the application has internet access and reacts when that state changes. Setting
 * NoInternetAvailable updates the flag at once. It then, on the UI dispatcher, refreshes the
 * Windows connectivity check and enables or disables registered tabs. Finally it either starts a
 * five-minute retry timer or stops it and runs the reconnect actions. Retries, from the timer or
 * from the OS network-available event, go through checkForInternetAvailability, which triggers a
 * server rediscovery.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex
{
  public class InternetStatus : BindableObject
  {
    static InternetStatus()
    {
      Instance = new InternetStatus();
    }

    public static InternetStatus Instance
    {
      get;
      private set;
    }

    /// <summary>
    /// While true, writes to NoInternetAvailable are ignored entirely.
    /// </summary>
    public bool DontSetNoInternetFlag_LoginInProgress
    {
      get;
      set;
    }

    private bool noInternetAvailable = false;

    private Timer internetCheckTimer = null;
    private bool checkForInternetAvailabilityInProgress = false;
    private List<InternetDependingTabData> tabList = new List<InternetDependingTabData>();
    private List<Action> internetReconnectedActions = new List<Action>();
    
    public bool NoInternetAvailable
    {
      get
      {
        return noInternetAvailable;
      }
      set
      {
        if (DontSetNoInternetFlag_LoginInProgress == false)
        {
          if (noInternetAvailable != value)
          {
            noInternetAvailable = value;
            // The closure captures value, so the timer and reconnect choice follow the assignment
            // that queued it even if the flag changes again first. The tabs, however, read the
            // field when the action runs.
            UIDispatcher.BeginInvokeIfNecessary(new Action(() =>
            {
              WindowsInternetIsOnline = InternetConnectionChecker.IsWindowsConnectedToInternet();
              Notify("NoInternetAvailable");
              foreach (InternetDependingTabData tabData in tabList)
              {
                tabData.IsEnabled = !noInternetAvailable;
              }

              if (value == true)
              {
                startTimer();
              }
              else
              {
                stopTimer();
                foreach (Action action in internetReconnectedActions)
                {
                  action.Invoke();
                }
              }
            }));
          }
        }
      }
    }

    private InternetStatus()
    {
      DontSetNoInternetFlag_LoginInProgress = false;
      // When the OS reports a network again, checks up to five times, two seconds apart, and stops
      // as soon as the flag reads false.
      NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(async (object s, NetworkAvailabilityEventArgs e) =>
      {
        if (e.IsAvailable == true)
        {
          for (int waitCounter = 0; waitCounter < 5; waitCounter++)
          {
            if (noInternetAvailable == false)
            {
              break;
            }
            checkForInternetAvailability();
            await Task.Delay(2000);
          }
        }
      });
    }

    /// <summary>
    /// The timer is created once and reused, and System.Timers.Timer raises Elapsed on a
    /// thread-pool thread, not the UI thread.
    /// </summary>
    private void startTimer()
    {
      if (internetCheckTimer == null)
      {
        internetCheckTimer = new Timer();
        internetCheckTimer.Interval = 5 * 60 * 1000; // 5 minutes
        internetCheckTimer.Elapsed += new ElapsedEventHandler(internetCheckTimer_Elapsed);
      }
      internetCheckTimer.Start();
    }

    private void stopTimer()
    {
      if (internetCheckTimer != null)
      {
        internetCheckTimer.Stop();
      }
    }
    private void internetCheckTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      checkForInternetAvailability();
    }

    public void checkForInternetAvailability()
    {
      // Does nothing while internet is considered available or while another check is running.
      if (NoInternetAvailable == true && CheckForInternetAvailabilityInProgress == false)
      {
        CheckForInternetAvailabilityInProgress = true;
        TormeraServerBaseAPI.doRediscovery("checkForInternetAvailability");
        CheckForInternetAvailabilityInProgress = false;
      }
    }

    public bool CheckForInternetAvailabilityInProgress
    {
      get
      {
        return checkForInternetAvailabilityInProgress;
      }
      set
      {
        base.SetAndNotify<bool>(ref checkForInternetAvailabilityInProgress, value, "CheckForInternetAvailabilityInProgress");
      }
    }

    public void addInternetDependingTab(InternetDependingTabData tabData)
    {
      tabList.Add(tabData);
      // A tab takes the current state as soon as it is registered.
      tabData.IsEnabled = !noInternetAvailable;
    }

    public void addInternetReconnectedAction(Action action)
    {
      // Null actions are ignored. The rest run in registration order each time the state changes
      // to available.
      if (action != null)
      {
        internetReconnectedActions.Add(action);
      }
    }

    private bool windowsInternetIsOnline = true;
    public bool WindowsInternetIsOnline
    {
      get
      {
        return windowsInternetIsOnline;
      }
      private set
      {
        base.SetAndNotify<bool>(ref windowsInternetIsOnline, value, "WindowsInternetIsOnline");
      }
    }
  }
}
