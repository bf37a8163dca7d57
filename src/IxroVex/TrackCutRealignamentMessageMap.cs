/*
 * Thread-safe map from a song id to its pending realignment event, with every access serialized on
 * one lock.
 */
using System.Collections.Generic;
using jData.events;

namespace IxroVex
{
  public class TrackCutRealignamentMessageMap
  {
    public static TrackCutRealignamentMessageMap Instance { get; private set; }
    static TrackCutRealignamentMessageMap()
    {
      Instance = new TrackCutRealignamentMessageMap();
    }

    // data
    private Dictionary<string, TrackBaseRealignment> _messageMap;
    private object _locker = null;

    // methods
    private TrackCutRealignamentMessageMap()
    {
      _messageMap = new Dictionary<string, TrackBaseRealignment>();
      _locker = new object();
    }

    public void AddMessage(string songId, TrackBaseRealignment trackCutRealignament)
    {
      lock (_locker)
      {
        // Dictionary.Add throws ArgumentException when the song id already has an event.
        _messageMap.Add(songId, trackCutRealignament);
      }
    }

    public void RemoveMessage(string songId)
    {
      lock (_locker)
      {
        // Removing an absent id does nothing.
        _messageMap.Remove(songId);
      }
    }

    /// <summary>
    /// Lookup and optional removal happen under one lock, so two callers removing the same event
    /// cannot both receive it.
    /// </summary>
    public bool GetRealignmentEvent(string songId, out TrackBaseRealignment ret, bool removeEvent)
    {
      lock (_locker)
      {
        bool retVal = _messageMap.TryGetValue(songId, out ret);
        if (retVal && removeEvent)
        {
          _messageMap.Remove(songId);
        }
        return retVal;
      }
    }

    public void CleanUp()
    {
      lock (_locker)
      {
        _messageMap.Clear();
      }
    }
  }
}
