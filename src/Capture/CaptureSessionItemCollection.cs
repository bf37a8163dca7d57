/*
 * Keeps a list of captured items, newest first, capped at five entries. The public query and
 * update methods lock on the collection itself, which serializes them against each other. New
 * items go to the front, and when the list is full the oldest item at the end is dropped.
 * RemoveAllStalledForLongerThan drops items that have been stalled past a limit given in seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

#nullable disable
namespace Capture
{
  public class CaptureSessionItemCollection : ObservableCollection<CapturedItem>
  {
    private const int keepLastItemCount = 5;
    public int Count_IsVideoWindowValid
    {
      get
      {
        lock (this)
        {
          int num = 0;
          foreach (CapturedItem capturedItem in this)
          {
            if (capturedItem.CoreItem.IsVideoWindowValid)
              ++num;
          }
          return num;
        }
      }
    }

    public CaptureSessionItemCollection()
    {
    }

    /// <summary>
    /// Duplicates are ignored. Example: with five items A to E, A newest, adding F removes E and
    /// gives F, A, B, C, D. IsFull takes the same lock again, which Monitor allows on the owning
    /// thread.
    /// </summary>
    public void AddItem(CapturedItem item)
    {
      lock (this)
      {
        if (this.Contains(item))
          return;
        if (this.IsFull() && this.Count > 0)
          this.RemoveAt(this.Count - 1);
        this.Insert(0, item);
      }
    }

    public void RemoveItem(CapturedItem item)
    {
      lock (this)
        this.Remove(item);
      Trace.WriteLine(" !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!                REMOVE BASEEEEEEE");
    }

    public void Clear()
    {
      lock (this)
        base.Clear();
    }

    protected override void ClearItems() => base.ClearItems();

    public bool Has(CapturedItem item)
    {
      lock (this)
        return this.Contains(item);
    }

    public CapturedItem GetFront()
    {
      lock (this)
        return this.Count <= 0 ? null : this[0];
    }

    public bool IsEmpty()
    {
      lock (this)
        return this.Count == 0;
    }

    public bool IsFull()
    {
      lock (this)
        return this.Count >= keepLastItemCount;
    }

    public bool HasItems()
    {
      lock (this)
        return this.Count > 0;
    }

    public bool HasOneItem()
    {
      lock (this)
        return this.Count == 1;
    }

    public bool HasManyItems()
    {
      lock (this)
        return this.Count > 1;
    }

    /// <summary>
    /// Candidates are gathered first and removed afterwards, because removing inside the foreach
    /// would invalidate the enumerator. Age is DateTime.Now ticks minus StalledTimeStamp, so the
    /// timestamp must be in the same local-time ticks. Only items stalled strictly longer than the
    /// limit go: with 30 seconds, an item stalled 31 seconds is removed and one stalled exactly 30
    /// is kept.
    /// </summary>
    public void RemoveAllStalledForLongerThan(int stalledTimeSec)
    {
      lock (this)
      {
        TimeSpan stalledLimit = new TimeSpan(0, 0, stalledTimeSec);
        List<CapturedItem> capturedItemList = new List<CapturedItem>();
        foreach (CapturedItem capturedItem in this)
        {
          if (capturedItem.IsStalled)
          {
            TimeSpan stalledFor = new TimeSpan(DateTime.Now.Ticks - capturedItem.StalledTimeStamp);
            if (stalledFor.CompareTo(stalledLimit) > 0)
              capturedItemList.Add(capturedItem);
          }
        }
        foreach (CapturedItem capturedItem in capturedItemList)
          this.Remove(capturedItem);
      }
    }
  }
}
