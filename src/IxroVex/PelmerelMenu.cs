using System;
using System.Collections.Generic;

namespace IxroVex
{
    public class PelmerelMenuItem
    {
        public int menuId;
        public string pngFile;
        public string header;
        public bool isSeparator = false;
    }

    public class PelmerelMenuItems
    {
        public List<PelmerelMenuItem> SettingsItems = new List<PelmerelMenuItem>();
        public List<PelmerelMenuItem> MyPelmerelItems = new List<PelmerelMenuItem>();
        public List<PelmerelMenuItem> HelpItems = new List<PelmerelMenuItem>();
    }

    /// <summary>
    /// Static shared state. PelmerelMenuItemAction stays null until assigned, so it must be checked
    /// before it is invoked with a menuId.
    /// </summary>
    public class Pelmerel
    {
        public static PelmerelMenuItems PelmerelMenuItems { get; private set; } = new PelmerelMenuItems();
        public static Action<int> PelmerelMenuItemAction = null;
        public static bool IsFullVersion = false;

    }
}
