/*
 * Singleton exposing the cover-picture setting stored in CommonConfig, with change notification
 * for both bindings and plain event handlers.
 */
using System;
using ManagedInterfaces;
using ManagedConfig;

namespace IxroVex
{
  public class GlobalInformation : ManagedInterfaces.BindableObject
  {
    static GlobalInformation()
    {
      Instance = new GlobalInformation();
    }

    public static GlobalInformation Instance { get; private set; }


    public bool IsShowCoverPicture
    {
      get
      {
        return CommonConfig.Instance.ShowCoverPicture;
      }
      set
      {
        // Notifies only on a real change, and the event's sender is the new boolean value.
        if (CommonConfig.Instance.ShowCoverPicture != value)
        {
          CommonConfig.Instance.ShowCoverPicture = value;
          base.Notify("IsShowCoverPicture");
          if (IsShowCoverPicture_PropertyChanged != null)
            IsShowCoverPicture_PropertyChanged(this.IsShowCoverPicture, EventArgs.Empty);
        }
      }
    }

    public event EventHandler IsShowCoverPicture_PropertyChanged;
  }
}
