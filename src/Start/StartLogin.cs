using System;
using System.Windows;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The program's login: on sign-out it asks whether the synchronised lists stay on this computer.
    /// </summary>
    public class StartLogin : TormeraLogin
    {
        public StartLogin(ICommonConfig icc) : base(icc)
        {
            Title_TormeraAccount = "Account";
        }

        protected override bool askUserHowToLogout(IntPtr parentHwnd, ref bool keepData)
        {
            MessageBoxResult answer = MessageBox.Show("Keep the synchronised lists on this computer after signing out?", "Sign out",
                                                      MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            keepData = answer == MessageBoxResult.Yes;
            return answer != MessageBoxResult.Cancel;
        }
    }
}
