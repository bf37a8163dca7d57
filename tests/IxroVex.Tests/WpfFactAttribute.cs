using System;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// A test of code whose classes hold WPF types: it runs where WPF (PresentationFramework) can
    /// be loaded, that is on Windows, and is skipped under Mono.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            if (Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false) == null)
            {
                Skip = "needs WPF (PresentationFramework), which runs only on Windows";
            }
        }
    }
}
