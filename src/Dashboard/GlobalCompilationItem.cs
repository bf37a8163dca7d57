/*
 * Dashboard tile for a compilation: it keeps the source Compilation, uses its name as title and
 * display title, and loads its cover through the shared image cache when the cover is first read.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using jData;
using jData.media;
using ManagedInterfaces;
using IxroVex;
using IxroVex.Utils;

namespace Dashboard
{
    #region GlobalItem
    public class GlobalCompilationItem : GlobalItem
    {
        public GlobalCompilationItem(Compilation compilation, TormeraTabViews defaultTab) : base(compilation)
        {
            DefaultTab = defaultTab;
            JDataCompilation = compilation;
            Title = compilation.compilation;

            DisplayTitle = compilation.compilation;
            IsSelectable = false;
            IsPlayable = false;
        }

        public Compilation JDataCompilation { get; private set; }
        public string Title { get; set; }

        protected override void requestCoverAsync()
        {
            // The callback assigns Cover, whose setter raises the change notification that updates
            // the binding.
            ImageCache.Instance.RequestImage(JDataCompilation.coverUrl, img => this.Cover = img);
        }

        /// <summary>
        /// The copy is rebuilt from the same Compilation and tab, so Title comes from the
        /// compilation again and the cover is requested anew rather than copied.
        /// </summary>
        public GlobalCompilationItem clone()
        {
            GlobalCompilationItem item = new GlobalCompilationItem(JDataCompilation, DefaultTab);
            copyTo(item);
            return item;
        }
    }
    #endregion
}
