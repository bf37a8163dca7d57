/*
 * Keeps the system and display awake while at least one caller, identified by an id, asks for it.
 */
using System;
using System.Collections.Generic;
using BelsaTra.Utils;

namespace IxroVex
{
  public class PowerManagement
  {
    public static PowerManagement Instance { get; private set; }
    static PowerManagement()
    {
      Instance = new PowerManagement();
    }

    /// <summary>
    /// ES_CONTINUOUS keeps the state until the next call. The call is posted to the UI thread
    /// because execution state belongs to the calling thread.
    /// </summary>
    private void setExecutionState(bool preventSleep)
    {
      uint flags = Kernel32.ES_CONTINUOUS;
      if (preventSleep)
      {
        flags |= Kernel32.ES_SYSTEM_REQUIRED | Kernel32.ES_DISPLAY_REQUIRED;
      }
      UIDispatcher.BeginInvoke(new Action(() =>
      {
        Kernel32.SetThreadExecutionState(flags);
      }));
    }

    private HashSet<string> sleepPreventersSet = new HashSet<string>();
    /// <summary>
    /// Only transitions change the state: the first id added turns prevention on, and removing the
    /// last id turns it off. Duplicate ids count once.
    /// </summary>
    public void preventSleep(bool prevent, string id)
    {
      bool? flag = null;
      lock (sleepPreventersSet)
      {
        if (prevent)
        {
          if (sleepPreventersSet.Count == 0)
          {
            flag = true;
          }
          sleepPreventersSet.Add(id);
        }
        else
        {
          if (sleepPreventersSet.Contains(id))
          {
            sleepPreventersSet.Remove(id);
            if (sleepPreventersSet.Count == 0)
            {
              flag = false;
            }
          }
        }

        if (flag.HasValue)
        {
          setExecutionState(flag.Value);
        }
      }
    }
  }
}
