using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BelsaTra.ArtistBrowser;
using SearchMusic;

namespace IxroVex.Start
{
    /// <summary>
    /// The Music Universe map on a canvas: the genre areas and the artists (and tracks) the map's
    /// sections give for the current zoom and centre. It is the map data model's view port, so it
    /// is drawn again when the model's view, filter or data change. Clicking an item makes it the
    /// main item of the map section (the model centres it, an artist or track is searched); the
    /// buttons and the mouse wheel zoom. The map ships with the program (2d_data.txt).
    /// </summary>
    public partial class MusicMapView : UserControl, IMusicUniverseViewPort
    {
        private const double ZoomStep = 1.5;
        private const double PointSize = 6;

        private readonly SearchMusicBusinessLogic businessLogic;
        private readonly MusicUniverseDataModel map;

        public MusicMapView(SearchMusicBusinessLogic businessLogic)
        {
            InitializeComponent();
            this.businessLogic = businessLogic;
            map = businessLogic.DataModel.MusicUniverseDataModel;
            DataContext = map;
            map.ViewPort = this;
            map.LoadDataFile(null, true);
        }

        public void FilterChanged() { Dispatcher.BeginInvoke(new Action(draw)); }
        public void ViewChanged() { Dispatcher.BeginInvoke(new Action(draw)); }
        public void ViewLoaded() { Dispatcher.BeginInvoke(new Action(draw)); }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            map.VisibleWidth = e.NewSize.Width;
            map.VisibleHeight = e.NewSize.Height;
            map.GenresSectionDataModel.ViewportSizeChanged();
            draw();
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e) { zoomTo(map.Zoom * ZoomStep); }
        private void ZoomOut_Click(object sender, RoutedEventArgs e) { zoomTo(map.Zoom / ZoomStep); }
        private void Reset_Click(object sender, RoutedEventArgs e) { map.Reset(); }

        private void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            zoomTo(e.Delta > 0 ? map.Zoom * ZoomStep : map.Zoom / ZoomStep);
        }

        /// <summary>
        /// Zooms about the current centre; the whole map (zoom 1) is the widest view.
        /// </summary>
        private void zoomTo(double zoom)
        {
            map.Zoom = Math.Max(1.0, zoom);
            draw();
        }

        private void draw()
        {
            canvas.Children.Clear();
            if (canvas.ActualWidth <= 0 || canvas.ActualHeight <= 0)
            {
                return;
            }
            Rect viewport = map.ViewportRectangle;
            foreach (MusicUniverseGenreItemData genre in (map.GenresSectionDataModel.GenreList ?? new List<MusicUniverseBaseItem>()).Where(g => ((MusicUniverseGenreItemData)g).Opacity > 0))
            {
                genre.UpdateSize(viewport.Width, viewport.Height);
                Shape area = new Ellipse
                {
                    Width = genre.Width, Height = genre.Height, Fill = new SolidColorBrush(colorOf(genre.ColorCenter)), Opacity = genre.Opacity * 0.3,
                    RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform(genre.Angle)
                };
                TextBlock label = new TextBlock
                {
                    Text = genre.Text, Opacity = genre.OpacityLabel, FontWeight = FontWeights.Bold,
                    RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = new RotateTransform(genre.TextRotateAngle)
                };
                genre.VisualElementForGenreName = label;
                place(genre, area, () => new GenreProposal(genre.UId, genre.Text));
                place(label);
                genre.UpdateCanvasSizeAndPosition();
            }
            foreach (MusicUniverseBaseItem item in map.ArtistsSectionDataModel.GetItemsToDisplay().Concat(map.TracksSectionDataModel.GetItemsToDisplay()))
            {
                MusicUniverseTrackItemData track = item as MusicUniverseTrackItemData;
                Func<SearchProposalItem> proposal = () => track != null ? new ArtistTrackProposal(map.ArtistsSectionDataModel.SearchSource.FirstOrDefault(a => a.Text == track.ArtistName)?.UId,
                                                                                                track.ArtistName, track.TrackUId, track.Text)
                                                                        : (SearchProposalItem)new ArtistProposal(item.UId, item.Text, item.ImageUrl);
                UIElement element;
                if (item.ItemSize == MusicUniverseItemSize.points)
                {
                    Shape point = (Shape)item.CreateSmallesVisual();
                    point.Width = point.Height = PointSize;
                    point.Fill = new SolidColorBrush(colorOf(item.ColorCenter));
                    point.ToolTip = item.Text;
                    element = point;
                }
                else
                {
                    element = new TextBlock { Text = item.Text, Background = Brushes.White };
                }
                place(item, element, proposal);
                item.UpdateCanvasSizeAndPosition();
                if (!item.IsVisualItemVisible)
                {
                    canvas.Children.Remove(element);
                }
            }
        }

        /// <summary>
        /// Adds the item's element to the canvas, measured, so that the item can centre it on its
        /// position; a click makes the item, as the proposal built then, the map's main item.
        /// </summary>
        private void place(MusicUniverseBaseItem item, UIElement element, Func<SearchProposalItem> proposal)
        {
            item.VisualElement = element;
            element.MouseLeftButtonUp += (s, e) => businessLogic.selectMainItemInCurrentTab(proposal(), true);
            place(element);
        }

        private void place(UIElement element)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            canvas.Children.Add(element);
        }

        private static Color colorOf(int rgb)
        {
            return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        }
    }
}
