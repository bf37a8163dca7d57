/*
 * Builds the radio's settings dialogs in code and connects them to the radio business logic and
 * its data models. The controls are either bound to a data model, through the check, text, choice
 * and formatRow helpers and a panel's DataContext, or read by hand when OK is pressed. Most
 * methods pass their panel and an OK callback to showDialog, which appends OK and Cancel and
 * closes the window only when the callback returns true. A callback first checks the input; on bad
 * input it shows a message or returns false, keeping the dialog open. Otherwise it writes the
 * model, then saves or applies it through the business logic.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AutoRip;
using IxroVex.AutoRipContext;
using ManagedConfig;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The radio's dialogs, small Windows built in code: quality filters, recording limits, the job,
    /// mass recording, scheduled recordings, track filters and a station added by hand. Each shows
    /// the radio's data models and calls its business logic.
    /// </summary>
    public static class RadioDialogs
    {
        /// <summary>
        /// The stations' quality filters, simple (a preset) or advanced (each format and use), on a
        /// copy of the radio's restrictions; OK counts the stations, saves them and refreshes the view.
        /// </summary>
        public static void ShowQualityFilters(Window owner, RTBusinessLogic radio, bool advanced)
        {
            RadioStationsRestrictionsDataModel current = radio.RadioStationsRestrictions;
            // The controls are bound to the clone, and current is kept so that OK can tell whether
            // the mass recording settings differ from it.
            RadioStationsRestrictionsDataModel edited = (RadioStationsRestrictionsDataModel)current.Clone();
            // The edited model carries the mode of the dialog that was opened, simple or advanced.
            edited.RestrictType = advanced ? RadioStationsRestrictionsDataModel.eRestrictType.advanced : RadioStationsRestrictionsDataModel.eRestrictType.simple;
            // Child controls inherit this DataContext, so the relative paths given to the helpers
            // resolve against edited. nameof(edited.X) yields just the property name "X".
            StackPanel panel = new StackPanel { DataContext = edited };
            if (advanced)
            {
                panel.Children.Add(new Label { Content = "Stations shown" });
                // Each row pairs a checkbox that enables the format with a combo for its minimum
                // bitrate.
                panel.Children.Add(formatRow(edited, "MP3", nameof(edited.EnableMP3Browsing), nameof(edited.MinMP3BrowsingBitrate)));
                panel.Children.Add(formatRow(edited, "WMA", nameof(edited.EnableWMABrowsing), nameof(edited.MinWMABrowsingBitrate)));
                panel.Children.Add(formatRow(edited, "AAC", nameof(edited.EnableAACBrowsing), nameof(edited.MinAACBrowsingBitrate)));
                panel.Children.Add(check("Complete songs only", nameof(edited.PerfectCut_Browsing)));
                // Enum.GetValues offers every value of the enum as an item, and the combo's
                // SelectedItem is bound to the model's property.
                panel.Children.Add(choice("Song detection", Enum.GetValues(typeof(eSongDetectionRate)), nameof(edited.SongDetectionRate_Browsing)));
                panel.Children.Add(choice("Streams of a station", Enum.GetValues(typeof(eMultiStreams)), nameof(edited.MultiStreamsFilterDisplay)));
                panel.Children.Add(new Label { Content = "Stations recorded all at once" });
                panel.Children.Add(formatRow(edited, "MP3", nameof(edited.EnableMP3MassRipping), nameof(edited.MinMP3MassRippingBitrate)));
                panel.Children.Add(formatRow(edited, "WMA", nameof(edited.EnableWMAMassRipping), nameof(edited.MinWMAMassRippingBitrate)));
                panel.Children.Add(formatRow(edited, "AAC", nameof(edited.EnableAACMassRipping), nameof(edited.MinAACMassRippingBitrate)));
                panel.Children.Add(check("Complete songs only", nameof(edited.PerfectCut_Ripping)));
                panel.Children.Add(choice("Song detection", Enum.GetValues(typeof(eSongDetectionRate)), nameof(edited.SongDetectionRate_Ripping)));
            }
            else
            {
                // The simple mode offers only these four presets. With no DisplayMemberPath set,
                // the combo shows each enum value's name.
                RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes[] modes =
                {
                    RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.ePerfect, RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.eVeryHigh,
                    RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.eBalanced, RadioStationsRestrictionsDataModel.eRadioSettingsSimpleModes.eAll
                };
                panel.Children.Add(choice("Quality", modes, nameof(edited.CurrentSimpleMode)));
            }
            // These two options are added in both the simple and the advanced mode.
            panel.Children.Add(check("Show hidden stations", nameof(edited.ShowBlackStations)));
            panel.Children.Add(check("Show proposals in the same style", nameof(edited.ShowProposalsInStyle)));
            TextBlock counts = new TextBlock { Margin = new Thickness(0, 8, 0, 0) };
            Button count = new Button { Content = "Count the stations", Margin = new Thickness(0, 4, 0, 0) };
            // Reads the three counts the edited model holds at the moment the button is clicked.
            Action showCounts = () => counts.Text = string.Format("{0} of {1} stations shown, {2} recorded all at once",
                                                                   edited.StationsAvailableForBrowsing, edited.TotalStations, edited.StationsAvailableForMassRecording);
            count.Click += (s, e) =>
            {
                // Asks the radio to update the available stations for the edited filters before
                // the counts are shown.
                radio.UpdateAvailableStations(edited, true, true);
                showCounts();
            };
            panel.Children.Add(counts);
            panel.Children.Add(count);
            showDialog(owner, advanced ? "Advanced quality filters" : "Quality filters", panel, () =>
            {
                // Returning false keeps the dialog open with the user's choices intact.
                if (!edited.IsSettingsValid())
                {
                    MessageBox.Show(owner, "Choose at least one format for the stations shown and one for those recorded all at once.");
                    return false;
                }
                // The third argument is true only when the mass recording settings differ from
                // those the dialog opened with. The update runs before
                // ApplyRadioStationsRestrictions, which receives the counts that this update
                // leaves on edited.
                radio.UpdateAvailableStations(edited, true, edited.IsMassRippingSettingsChanged(current));
                edited.SaveToConfig(radio.AutoRipCfg.getRadioStationsRestrictionsCfg());
                radio.ApplyRadioStationsRestrictions(edited.TotalStations, edited.StationsAvailableForBrowsing);
                return true;
            });
        }

        /// <summary>
        /// Builds one row of the advanced filters. The checkbox is bound to enablePath and the
        /// combo's SelectedItem to bitratePath, both against the DataContext the row inherits. The
        /// fixed widths keep the three rows aligned.
        /// </summary>
        private static UIElement formatRow(RadioStationsRestrictionsDataModel model, string format, string enablePath, string bitratePath)
        {
            CheckBox enable = check(format, enablePath);
            enable.Width = 60;
            ComboBox bitrate = new ComboBox { ItemsSource = model.MinBitrateValues, Width = 80 };
            bitrate.SetBinding(Selector.SelectedItemProperty, new Binding(bitratePath));
            return new StackPanel { Orientation = Orientation.Horizontal, Children = { enable, new Label { Content = "from kbit/s" }, bitrate } };
        }

        /// <summary>
        /// The radio's recording limits: none, a number of stations or a bandwidth at once.
        /// </summary>
        public static void ShowLimits(Window owner, RTBusinessLogic radio)
        {
            RippingLimitBusinessLogic limits = radio.LimitationBusinessLogic;
            RippingLimitationDataModel model = limits.LimitationDataModel_AutoRip;
            // Unlike the quality filters, these controls are not bound; their state is read by
            // hand when OK is pressed.
            RadioButton none = new RadioButton { Content = "No limit", IsChecked = model.NoLimitSelected };
            RadioButton stations = new RadioButton { Content = "Stations at once", IsChecked = !model.NoLimitSelected && model.SelectedLimitation == model.StationLimitation };
            RadioButton bandwidth = new RadioButton { Content = "Bandwidth (kbit/s)", IsChecked = !model.NoLimitSelected && model.SelectedLimitation == model.BandwidthLimitation,
                                                      IsEnabled = model.BandwidthLimitation.IsAllowed };
            ComboBox stationLimit = new ComboBox { ItemsSource = model.StationLimitation.LimitValues, SelectedItem = model.StationLimitation.CurrentLimit, Margin = new Thickness(20, 2, 0, 4) };
            ComboBox bandwidthLimit = new ComboBox { ItemsSource = model.BandwidthLimitation.LimitValues, SelectedItem = model.BandwidthLimitation.CurrentLimit, Margin = new Thickness(20, 2, 0, 4) };
            // The three radio buttons have no GroupName and share this parent panel, so WPF makes
            // them exclusive of one another.
            StackPanel panel = new StackPanel { Children = { none, stations, stationLimit, bandwidth, bandwidthLimit } };
            showDialog(owner, "Recording limits", panel, () =>
            {
                if (none.IsChecked == true)
                {
                    // If no limit is not allowed, the dialog stays open and the model is left
                    // unchanged.
                    if (!limits.CheckIfNOLimitTypeAllowed())
                    {
                        return false;
                    }
                    model.NoLimitSelected = true;
                }
                else
                {
                    // Anything other than bandwidth falls to the station limit. This includes the
                    // case where no button was checked at all, because NoLimitSelected was false
                    // and SelectedLimitation matched neither.
                    RippingLimitation chosen = bandwidth.IsChecked == true ? model.BandwidthLimitation : model.StationLimitation;
                    object value = bandwidth.IsChecked == true ? bandwidthLimit.SelectedItem : stationLimit.SelectedItem;
                    if (!limits.CheckIfChangeLimitTypeAllowed(chosen))
                    {
                        return false;
                    }
                    model.NoLimitSelected = false;
                    model.SelectedLimitation = chosen;
                    // With no combo item selected, the chosen limitation keeps its current limit.
                    // The unboxing cast expects the LimitValues items to be ints.
                    if (value != null)
                    {
                        chosen.CurrentLimit = (int)value;
                    }
                }
                // Runs only after the model is written, so the radio takes up the new choice.
                radio.UpdateRippingLimits();
                return true;
            });
        }

        /// <summary>
        /// The job that ends the recordings: an amount of data, a time, an end time or a number of tracks.
        /// </summary>
        public static void ShowJobLimit(Window owner, RTBusinessLogic radio)
        {
            JobLimitDataModel jobs = ((RTDataModel)radio.DataModel).JobLimitDataModel;
            ComboBox types = new ComboBox { ItemsSource = jobs.JobTypesDisplayList, DisplayMemberPath = nameof(JobItemType.JobText) };
            ComboBox values = new ComboBox { DisplayMemberPath = nameof(JobItemData.ItemText), Margin = new Thickness(0, 4, 0, 0) };
            ComboBox minutes = new ComboBox { ItemsSource = jobs.JobDataMinutesList, DisplayMemberPath = nameof(JobItemData.ItemText), Margin = new Thickness(0, 4, 0, 0) };
            // The handler is attached before the type is selected on the next lines, so that the
            // initial selection also fills values and minutes. It sets the type on the model
            // first, so JobDataDisplayList and the current items are the ones the model gives for
            // that type.
            types.SelectionChanged += (s, e) =>
            {
                jobs.CurrentJobTypeItem = (JobItemType)types.SelectedItem;
                values.ItemsSource = jobs.JobDataDisplayList;
                values.SelectedItem = jobs.CurrentJobDataItem;
                minutes.SelectedItem = jobs.CurrentJobDataMinuteItem;
                minutes.Visibility = jobs.IsSecondItemValueVisible ? Visibility.Visible : Visibility.Collapsed;
            };
            // When no type is current, the first type is used, and First requires the list to hold
            // at least one.
            types.SelectedItem = jobs.CurrentJobTypeItem ?? jobs.JobTypesDisplayList.First();
            // The stop button can be clicked only while a job is running.
            Button stop = new Button { Content = "Stop the job", IsEnabled = jobs.IsJobRunning, Margin = new Thickness(0, 8, 0, 0) };
            StackPanel panel = new StackPanel
            {
                Children = { new TextBlock { Text = jobs.JobCurrentState.JobText }, new Label { Content = "Stop recording after" }, types, values, minutes, stop }
            };
            // The dialog is built without being shown, so the stop button's handler below can
            // refer to it. It is shown only once that handler is wired.
            Window dialog = showDialog(owner, "Job", panel, () =>
            {
                // The combo selections are written to the model and saved before the job starts
                // with the model's current items.
                jobs.CurrentJobDataItem = (JobItemData)values.SelectedItem;
                jobs.CurrentJobDataMinuteItem = (JobItemData)minutes.SelectedItem;
                jobs.SaveToCfg();
                ((JobLimitBusinessLogicCSS)radio.JobLimitBusinessLogic).StartJobLimit(jobs.CurrentJobTypeItem, jobs.CurrentJobDataItem, jobs.CurrentJobDataMinuteItem);
                return true;
            }, false);
            // Stopping closes the dialog as accepted, but it does not go through the OK callback,
            // so the selections in the combos are not saved.
            stop.Click += (s, e) =>
            {
                radio.JobLimitBusinessLogic.StopJobLimit();
                dialog.DialogResult = true;
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Recording all the stations the view offers (the server's list for mass recording).
        /// </summary>
        public static void ShowMassRecording(Window owner, RTBusinessLogic radio)
        {
            MassRippingDataModel model = radio.MassRippingDlgDataModel;
            CheckBox genre = new CheckBox { Content = model.CheckBox_ServerSideText, ToolTip = model.CheckBox_Tooltip_ServerSideText, IsChecked = model.IsGenreFilterActive,
                                            IsEnabled = model.IsGenreFilterEnabled, Visibility = model.IsGenreFilterVisible ? Visibility.Visible : Visibility.Collapsed };
            CheckBox noLimit = new CheckBox { Content = "No limit of stations recorded at once", IsChecked = model.NoParallelLimit, Margin = new Thickness(0, 4, 0, 0) };
            StackPanel panel = new StackPanel { Children = { new TextBlock { Text = ((RTDataModel)radio.DataModel).MassRippingTitle }, genre, noLimit } };
            showDialog(owner, "Record all", panel, () =>
            {
                // The permission check runs only when no limit is being turned on. For example, if
                // NoParallelLimit was already true, the check is skipped.
                if (noLimit.IsChecked == true && !model.NoParallelLimit && !radio.LimitationBusinessLogic.CheckIfNOLimitTypeAllowed())
                {
                    return false;
                }
                model.IsGenreFilterActive = genre.IsChecked == true;
                model.NoParallelLimit = noLimit.IsChecked == true;
                // The limits are updated from the model before StartAutomatic, so that order must
                // be kept.
                radio.UpdateRippingLimits();
                radio.StartAutomatic();
                return true;
            });
        }

        /// <summary>
        /// The scheduled recordings: new ones for the given station, editing and deleting.
        /// </summary>
        public static void ShowScheduledRecordings(Window owner, RTBusinessLogic radio, RTStreamItem station)
        {
            RTRecordingTimerBusinessLogic timers = radio.RecordingTimerBusinessLogic;
            GridView columns = new GridView();
            columns.Columns.Add(new GridViewColumn { Header = "Station", DisplayMemberBinding = new Binding(nameof(RecordingTimerJob.ServerName)) });
            columns.Columns.Add(new GridViewColumn { Header = "Start", DisplayMemberBinding = new Binding(nameof(RecordingTimerJob.StartDateTime)) });
            columns.Columns.Add(new GridViewColumn { Header = "Minutes", DisplayMemberBinding = new Binding(nameof(RecordingTimerJob.DurationMinutes)) });
            columns.Columns.Add(new GridViewColumn { Header = "State", DisplayMemberBinding = new Binding(nameof(RecordingTimerJob.RecordingStatus)) });
            columns.Columns.Add(new GridViewColumn { Header = "Comment", DisplayMemberBinding = new Binding(nameof(RecordingTimerJob.Comment)) });
            ListView list = new ListView { View = columns, Height = 240, MinWidth = 480 };
            // The list is bound rather than assigned, so a change of the model's
            // RecordingTimerList property reaches the list.
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(RTRecordingTimerDataModel.RecordingTimerList)) { Source = timers.RecordingTimerDataModel });
            // Without a station there is nothing to schedule, so New stays disabled.
            Button add = new Button { Content = station == null ? "New (choose a station first)" : "New for " + station.StreamName, IsEnabled = station != null, Margin = new Thickness(0, 0, 4, 0) };
            Button edit = new Button { Content = "Edit...", Margin = new Thickness(0, 0, 4, 0) };
            Button delete = new Button { Content = "Delete" };
            add.Click += (s, e) =>
            {
                // The new job goes to the timers only if the editor was accepted.
                RecordingTimerJob job = RTRecordingTimerDataModel.CreateTempRecordingJob(station);
                if (editRecordingJob(owner, job))
                {
                    timers.AddRecordingJob(job);
                }
            };
            edit.Click += (s, e) =>
            {
                RecordingTimerJob job = list.SelectedItem as RecordingTimerJob;
                // A job that is not editable, or no selection at all, is ignored without a
                // message.
                if (job == null || !job.IsEditable)
                {
                    return;
                }
                // The copy is the one edited and is passed with the original's TaskUID. The &&
                // means UpdateRecordingJob is called only after an accepted edit, and a cancelled
                // edit never reaches the timers.
                RecordingTimerJob copy = RTRecordingTimerDataModel.MakeCopy(job);
                if (editRecordingJob(owner, copy) && !timers.UpdateRecordingJob(copy, job.TaskUID))
                {
                    MessageBox.Show(owner, "A running recording keeps its start and runs once.");
                }
            };
            delete.Click += (s, e) =>
            {
                if (list.SelectedItem is RecordingTimerJob job)
                {
                    timers.DeleteRecordingJob(job);
                }
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(12), Children = { list, new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0), Children = { add, edit, delete } } } };
            // This window gets no OK or Cancel buttons and is closed like any window.
            MainWindow.dialogWindow(owner, "Scheduled recordings", panel).ShowDialog();
        }

        /// <summary>
        /// A recording's date, times (h:mm), days of the week and comment; true when it was set.
        /// </summary>
        private static bool editRecordingJob(Window owner, RecordingTimerJob job)
        {
            DatePicker date = new DatePicker { SelectedDate = job.UserStartDate };
            // In a custom TimeSpan format the colon must be escaped, and h writes the hours
            // without a leading zero. For example, 8 hours 5 minutes shows as 8:05.
            TextBox start = new TextBox { Text = job.UserStartTime.ToString(@"h\:mm") };
            TextBox end = new TextBox { Text = job.UserEndTime.ToString(@"h\:mm") };
            CheckBox once = new CheckBox { Content = "Once (else on the days below)", IsChecked = job.IsRunOnce, Margin = new Thickness(0, 4, 0, 0) };
            CheckBox[] days =
            {
                new CheckBox { Content = "Mon", IsChecked = job.RunsMonday }, new CheckBox { Content = "Tue", IsChecked = job.RunsTuesday },
                new CheckBox { Content = "Wed", IsChecked = job.RunsWednesday }, new CheckBox { Content = "Thu", IsChecked = job.RunsThursday },
                new CheckBox { Content = "Fri", IsChecked = job.RunsFriday }, new CheckBox { Content = "Sat", IsChecked = job.RunsSaturday },
                new CheckBox { Content = "Sun", IsChecked = job.RunsSunday }
            };
            StackPanel week = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (CheckBox day in days)
            {
                week.Children.Add(day);
            }
            TextBox comment = new TextBox { Text = job.Comment };
            StackPanel panel = new StackPanel
            {
                Children = { new Label { Content = job.ServerName }, new Label { Content = "Date" }, date, new Label { Content = "From (h:mm)" }, start,
                             new Label { Content = "To (h:mm)" }, end, once, week, new Label { Content = "Comment" }, comment }
            };
            return showDialog(owner, "Scheduled recording", panel, () =>
            {
                TimeSpan from, to;
                // Both times must match h:mm exactly. For example, "20:15" parses to 20 hours 15
                // minutes, while "20.15", "20" or "25:00" fail and keep the dialog open.
                if (!TimeSpan.TryParseExact(start.Text, @"h\:mm", CultureInfo.InvariantCulture, out from)
                    || !TimeSpan.TryParseExact(end.Text, @"h\:mm", CultureInfo.InvariantCulture, out to))
                {
                    MessageBox.Show(owner, "Enter the times as hours and minutes, such as 20:15.");
                    return false;
                }
                // The fields are written to the job before the check below, because IsDataCorrect
                // judges the job's own values.
                job.IsRunOnce = once.IsChecked == true;
                job.RunsMonday = days[0].IsChecked == true;
                job.RunsTuesday = days[1].IsChecked == true;
                job.RunsWednesday = days[2].IsChecked == true;
                job.RunsThursday = days[3].IsChecked == true;
                job.RunsFriday = days[4].IsChecked == true;
                job.RunsSaturday = days[5].IsChecked == true;
                job.RunsSunday = days[6].IsChecked == true;
                // When no date is picked, the previous start date stays.
                job.UserStartDate = date.SelectedDate ?? job.UserStartDate;
                job.UserStartTime = from;
                job.UserEndTime = to;
                job.Comment = comment.Text;
                if (!job.IsDataCorrect)
                {
                    MessageBox.Show(owner, "The start must lie in the future and the recording last from a minute to a day; a repeated one needs a day of the week.");
                    return false;
                }
                return true;
            }).DialogResult == true;
        }

        /// <summary>
        /// Which recorded tracks are kept (the post-processing filters of the radio and the wishes).
        /// </summary>
        public static void ShowTrackFilters(Window owner, RTBusinessLogic radio)
        {
            // The filter model is rebuilt from the radio's config each time the dialog opens.
            RadioAndWishesFilterDataModel filters = new RadioAndWishesFilterDataModel(radio.AutoRipCfg, false);
            StackPanel panel = new StackPanel
            {
                DataContext = filters,
                Children =
                {
                    new Label { Content = "Seconds a track may miss at its start (0: none)" }, text(nameof(filters.MissingAmount)),
                    check("Drop tracks cut only roughly", nameof(filters.FilterTracksWithUnknownPrecision)),
                    check("Drop unknown tracks", nameof(filters.FilterUnknownTracks)),
                    check("Drop damaged tracks", nameof(filters.FilterDamagedTracks)),
                    check("Drop tracks shorter than (seconds)", nameof(filters.FilterShortTracks)), text(nameof(filters.MinSongLengthInSeconds)),
                    check("Drop tracks longer than (minutes)", nameof(filters.FilterLongTracks)), text(nameof(filters.MaxSongLengthInMinutes)),
                    check("Avoid the artists of the negative filter", nameof(filters.UseNegativeFilter)),
                    check("Replace tracks by better recordings", nameof(filters.OverwriteExistingTracksWithBetterOnes)),
                    check("Drop new copies of reviewed tracks", nameof(filters.FilterDuplicatesOfReviewedTracks))
                }
            };
            showDialog(owner, "Track filters", panel, () =>
            {
                RadioAndWishesFilterDataModel.ValidationResult result;
                // SaveToConfig both validates and saves. A FormatException thrown while saving,
                // such as from letters typed in a length box, is reported as a length error.
                try
                {
                    result = filters.SaveToConfig();
                }
                catch (FormatException)
                {
                    result = RadioAndWishesFilterDataModel.ValidationResult.TracksLengthLimitError;
                }
                if (result == RadioAndWishesFilterDataModel.ValidationResult.TracksLengthLimitError)
                {
                    MessageBox.Show(owner, "The track lengths are whole numbers from 1 to 999.");
                }
                else if (result == RadioAndWishesFilterDataModel.ValidationResult.TracksLengthMinGreaterThenMax)
                {
                    MessageBox.Show(owner, "The shortest track length is longer than the longest.");
                }
                // Only Ok closes the dialog. Any other result without one of the two messages also
                // keeps it open, with no message shown.
                return result == RadioAndWishesFilterDataModel.ValidationResult.Ok;
            });
        }

        /// <summary>
        /// A station added by hand to the favourites: its name, address, country, bitrate and stream type.
        /// </summary>
        public static void ShowManualStation(Window owner, RTBusinessLogic radio)
        {
            TextBox name = new TextBox();
            TextBox url = new TextBox();
            // The country code defaults to the one the server reported, and the bitrate to 128.
            TextBox country = new TextBox { Text = CommonConfig.Instance.CountryCodeFromServer };
            TextBox bitrate = new TextBox { Text = "128" };
            // Selecting index 0 (ST_ICY_MP3) makes sure the cast to eStreamType when OK is pressed
            // always has an item.
            ComboBox type = new ComboBox
            {
                ItemsSource = new[] { eStreamType.ST_ICY_MP3, eStreamType.ST_ICY_AAC, eStreamType.ST_ASF_WMA, eStreamType.ST_ASF_MP3, eStreamType.ST_MP3 },
                SelectedIndex = 0
            };
            StackPanel panel = new StackPanel
            {
                MinWidth = 320,
                Children = { new Label { Content = "Name" }, name, new Label { Content = "Address" }, url, new Label { Content = "Country code" }, country,
                             new Label { Content = "Bitrate (kbit/s)" }, bitrate, new Label { Content = "Stream type" }, type }
            };
            showDialog(owner, "Add a station", panel, () =>
            {
                int kbits;
                // Name, address and an integer bitrate are required. The country code is not
                // checked, and int.TryParse accepts any integer, so "128" passes while "128k"
                // fails.
                if (string.IsNullOrWhiteSpace(name.Text) || string.IsNullOrWhiteSpace(url.Text) || !int.TryParse(bitrate.Text, out kbits))
                {
                    MessageBox.Show(owner, "Enter the station's name, address and bitrate.");
                    return false;
                }
                radio.AddManualFavoriteStation(new ManualAddedStation { Name = name.Text, MirrorUrl = url.Text, CountryCode = country.Text, Bitrate = kbits,
                                                                        StreamType = (eStreamType)type.SelectedItem });
                return true;
            });
        }

        /// <summary>
        /// The binding is relative. It resolves against the DataContext the box inherits once it is
        /// placed in a panel, and IsChecked binds two-way by default.
        /// </summary>
        private static CheckBox check(string content, string path)
        {
            CheckBox box = new CheckBox { Content = content, Margin = new Thickness(0, 2, 0, 2) };
            box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(path));
            return box;
        }

        private static TextBox text(string path)
        {
            TextBox box = new TextBox();
            // TextBox.Text otherwise updates its source only when the box loses focus.
            // PropertyChanged writes each keystroke to the model.
            box.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return box;
        }

        /// <summary>
        /// Builds a labelled combo whose SelectedItem is bound two-way to path on the inherited
        /// DataContext. The label's MinWidth lines up the combos of consecutive rows.
        /// </summary>
        private static UIElement choice(string label, IEnumerable values, string path)
        {
            ComboBox box = new ComboBox { ItemsSource = values, MinWidth = 120 };
            box.SetBinding(Selector.SelectedItemProperty, new Binding(path));
            return new StackPanel { Orientation = Orientation.Horizontal, Children = { new Label { Content = label, MinWidth = 140 }, box } };
        }

        /// <summary>
        /// A dialog of the content with OK and Cancel; OK closes it when ok returns true. Shown at once
        /// unless show is false.
        /// </summary>
        private static Window showDialog(Window owner, string title, Panel content, Func<bool> ok, bool show = true)
        {
            // IsDefault lets Enter press OK, and IsCancel lets Escape or Cancel close the modal
            // window without a true result.
            Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 70, Margin = new Thickness(0, 0, 4, 0) };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 70 };
            content.Margin = new Thickness(12);
            // The button row is appended to the caller's panel, so it always comes last and
            // content must be a Panel.
            content.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
                                                  Margin = new Thickness(0, 12, 0, 0), Children = { okButton, cancel } });
            Window dialog = MainWindow.dialogWindow(owner, title, content);
            okButton.Click += (s, e) =>
            {
                // When ok returns false the dialog stays open, and the callback itself shows any
                // message.
                if (ok())
                {
                    dialog.DialogResult = true;
                }
            };
            // With show false the window is returned unshown, and the caller must call ShowDialog
            // itself after wiring extra handlers.
            if (show)
            {
                dialog.ShowDialog();
            }
            return dialog;
        }
    }
}
