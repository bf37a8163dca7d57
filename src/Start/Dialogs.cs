/*
 * Builds the main window's modal dialogs in code as a StackPanel of controls, and answers the GUI
 * and capture callback hooks that MainWindow's constructor assigns. newDialog leaves out null
 * controls, so a missing note from newNote takes no space. askLine and the login and registration
 * dialogs close by setting DialogResult from their default button's Click handler. The helpers
 * that the hooks call wrap the dialog in Dispatcher.Invoke, which creates it on the window's
 * thread and makes the caller wait for the answer. The login, registration and equalizer dialogs
 * act from inside their handlers instead of returning what was typed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using IxroVex.TormeraServerAPI;
using ManagedInterfaces;

namespace IxroVex.Start
{
    /// <summary>
    /// The main window's dialogs for the GUI hooks (TormeraGUICallbacks, CaptureUICallbacks) and for the
    /// Account and Program menus: small Windows built in code, and message boxes.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// A dialog window of the content, sized to it and centred on its owner.
        /// </summary>
        internal static Window dialogWindow(Window owner, string title, UIElement content)
        {
            // NoResize together with SizeToContent keeps the window at the size its content
            // measures to.
            return new Window
            {
                Title = title, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = content
            };
        }

        /// <summary>
        /// A dialog window with its controls one below the other; null controls are left out.
        /// </summary>
        private static Window newDialog(Window owner, string title, params UIElement[] controls)
        {
            // MinWidth keeps small dialogs, such as a single label and a button, from shrinking
            // below 260 pixels.
            StackPanel panel = new StackPanel { Margin = new Thickness(12), MinWidth = 260 };
            foreach (UIElement control in controls)
            {
                if (control != null)
                {
                    panel.Children.Add(control);
                }
            }
            return dialogWindow(owner, title, panel);
        }

        private static Button newDialogButton(string text)
        {
            // IsDefault lets Enter press the button from any field; the equalizer clears it on its
            // Reset button so that Enter does not reset the bands.
            return new Button { Content = text, IsDefault = true, Margin = new Thickness(0, 8, 0, 0) };
        }

        private static TextBlock newNote(string text)
        {
            // A null or empty note gives null, which newDialog skips, so a dialog without a note
            // shows no empty gap.
            return string.IsNullOrEmpty(text) ? null : new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 320, Margin = new Thickness(0, 0, 0, 8) };
        }

        /// <summary>
        /// Asks for one line of text, starting from the given one (hidden when secret); null when the
        /// dialog is closed without OK.
        /// </summary>
        internal static string askLine(Window owner, string title, string note, string label, string initialText, bool secret)
        {
            // Both boxes are created, but only one is placed in the dialog; in the secret case the
            // PasswordBox is used, and it starts empty because initialText is applied only to the
            // TextBox.
            TextBox text = new TextBox { Text = initialText ?? string.Empty };
            PasswordBox password = new PasswordBox();
            Button ok = newDialogButton("OK");
            Window dialog = newDialog(owner, title, newNote(note), new Label { Content = label }, secret ? (UIElement)password : text, ok);
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true;
            // closing it any other way leads to a null result.
            ok.Click += (s, e) => dialog.DialogResult = true;
            return dialog.ShowDialog() == true ? (secret ? password.Password : text.Text) : null;
        }

        private string askText(Window owner, string title, string note, string label, bool secret)
        {
            // Dispatcher.Invoke shows the dialog on the window's thread and blocks the caller
            // until it closes; a null owner falls back to the main window.
            return Dispatcher.Invoke(() => askLine(owner ?? this, title, note, label, null, secret));
        }

        private bool askYesNo(string message)
        {
            // Any answer other than Yes, including closing the box, counts as no.
            return Dispatcher.Invoke(() => MessageBox.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning)) == MessageBoxResult.Yes;
        }

        private void showLoginDialog(ITormeraLogin login)
        {
            showLoginDialog(login, null);
        }

        /// <summary>
        /// The login dialog: logs in with the name and password given, and stays open when that fails.
        /// A name that the login does not take as a user name is refused before logging in.
        /// </summary>
        private void showLoginDialog(ITormeraLogin login, string note)
        {
            // The cast needs the object to be a TormeraLogin, because isValidUsername and logIn
            // are called on that type.
            TormeraLogin tormeraLogin = (TormeraLogin)login;
            TextBox user = new TextBox();
            PasswordBox password = new PasswordBox();
            Button ok = newDialogButton("Log in");
            Window dialog = newDialog(this, "Log in", newNote(note), new Label { Content = "User name" }, user, new Label { Content = "Password" }, password, ok);
            ok.Click += (s, e) =>
            {
                // The name is checked before the server is asked; the warning is owned by the
                // dialog so it stays on top, and the dialog stays open for another try.
                if (!tormeraLogin.isValidUsername(user.Text))
                {
                    MessageBox.Show(dialog, "Enter a user name without \":\", \"/\" or \"\\\".", dialog.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (tormeraLogin.logIn(user.Text, password.Password, LoginErrorMessageType.Password))
                {
                    dialog.DialogResult = true;
                }
            };
            // The ShowDialog result is ignored because a successful login has already happened
            // inside the Click handler.
            dialog.ShowDialog();
        }

        /// <summary>
        /// The login dialog offered at the start, naming the product and the subscription key it was
        /// started with.
        /// </summary>
        private void showLoginDialogWithAboKey(ITormeraLogin login, string productName, string licenseKey)
        {
            // The dialog is offered only while the session is anonymous; if an account is already
            // logged in, nothing is shown.
            if (TormeraLoginDataModel.Instance.IsAnonymousLogin)
            {
                // With a null or empty key, the ", key" part is left out and the note ends with
                // the product name.
                showLoginDialog(login, "Log in to the account of your subscription: " + productName
                                       + (string.IsNullOrEmpty(licenseKey) ? string.Empty : ", key " + licenseKey));
            }
        }

        private string askPassword(string username, Window parentWindow)
        {
            return askText(parentWindow, "Log in", "Enter the password of the account " + username + ".", "Password", true);
        }

        private string askFacebookAccessToken(string title, bool showTokenExpiredMessage)
        {
            // The expired-token note appears only when it is asked for; otherwise newNote returns
            // null and the dialog has no note.
            return askText(null, title, showTokenExpiredMessage ? "The earlier Facebook access token has expired." : null, "Facebook access token", false);
        }

        private string askWishlistName(string dialogTitle)
        {
            // Unlike askText, this uses the shared NamePrompt with no initial text, still on the
            // window's thread.
            return Dispatcher.Invoke(() => NamePrompt.Ask(this, dialogTitle, null));
        }

        /// <summary>
        /// Registers a new account with the server (user name, e-mail, password and the solved captcha),
        /// shows the server's answer and logs in with the new account when it was registered.
        /// </summary>
        private bool showRegistrationDialog(ITormeraLogin login, Window owner)
        {
            // The first challenge is fetched before any control is built, so when the server gives
            // no captcha the user sees a message and no dialog.
            UserAPI.GetCaptchaResponse captcha = UserAPI.getNewCaptchaChallenge();
            if (captcha == null)
            {
                MessageBox.Show(this, "The server gave no captcha; try again later.", "Register", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            TextBox user = new TextBox();
            TextBox email = new TextBox();
            PasswordBox password = new PasswordBox();
            Image image = new Image { Stretch = System.Windows.Media.Stretch.None, Margin = new Thickness(0, 8, 0, 0) };
            TextBox solution = new TextBox();
            // Kept as an action because the captcha is replaced after each failed attempt and has
            // to be shown again; a URL that is not absolute leaves the image empty, and the
            // tooltip still shows the text.
            Action showCaptcha = () =>
            {
                Uri url;
                image.Source = Uri.TryCreate(captcha.captcha_url, UriKind.Absolute, out url) ? new BitmapImage(url) : null;
                image.ToolTip = captcha.captcha_url;
            };
            showCaptcha();
            Button ok = newDialogButton("Register");
            Window dialog = newDialog(owner ?? this, "Register", new Label { Content = "User name" }, user, new Label { Content = "E-mail" }, email,
                                      new Label { Content = "Password" }, password, image, new Label { Content = "Text in the image" }, solution, ok);
            // Set by the Click handler and read after the modal loop ends; it stays false if the
            // user closes the dialog without registering.
            bool loggedIn = false;
            ok.Click += (s, e) =>
            {
                UserAPI.RegisterResponseType answer = UserAPI.registerNewUser(user.Text, email.Text, password.Password, captcha.captcha_challenge, solution.Text);
                MessageBox.Show(dialog, "Registration: " + answer, dialog.Title, MessageBoxButton.OK,
                                answer == UserAPI.RegisterResponseType.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
                if (answer == UserAPI.RegisterResponseType.Success)
                {
                    loggedIn = ((TormeraLogin)login).logIn(user.Text, password.Password, LoginErrorMessageType.Session);
                    // Setting DialogResult to either value closes the dialog; the method then
                    // returns whether the login with the new account worked.
                    dialog.DialogResult = loggedIn;
                }
                else
                {
                    // A fresh challenge replaces the old one for the next attempt; if the server
                    // gives none, the previous one is kept, so captcha is never null here.
                    captcha = UserAPI.getNewCaptchaChallenge() ?? captcha;
                    showCaptcha();
                    solution.Text = string.Empty;
                }
            };
            dialog.ShowDialog();
            return loggedIn;
        }

        private void Register_Click(object sender, RoutedEventArgs e) { showRegistrationDialog(kernel.Login, this); }
        private void LogInFacebook_Click(object sender, RoutedEventArgs e) { kernel.Login.openSignUpFacebookDialog(); }

        /// <summary>
        /// The equalizer: one slider per band, the on/off switch and Reset.
        /// </summary>
        private void Equalizer_Click(object sender, RoutedEventArgs e)
        {
            EqualizerDataModel model = EqualizerDataModel.Instance;
            CheckBox active = new CheckBox { Content = "Equalizer on", IsChecked = model.IsEqualizerActive };
            // Changes go straight into the shared model, and the dialog has no OK or Cancel, so
            // closing it keeps every change.
            active.Click += (s, a) => model.IsEqualizerActive = active.IsChecked == true;
            StackPanel bands = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 0) };
            Slider[] sliders = new Slider[EqualizerDataModel.FrequencyBandsCount];
            for (int i = 0; i < sliders.Length; i++)
            {
                // Copied on each pass so that each ValueChanged handler writes its own band
                // instead of the loop's final index.
                int band = i;
                sliders[i] = new Slider { Orientation = Orientation.Vertical, Height = 140, Margin = new Thickness(4, 0, 4, 0), ToolTip = "Band " + (i + 1),
                                          Minimum = -EqualizerDataModel.MaxValue, Maximum = EqualizerDataModel.MaxValue, Value = model.VolumeValues[i] };
                sliders[i].ValueChanged += (s, a) =>
                {
                    // The array is cloned and assigned back instead of changed in place, so the
                    // VolumeValues setter runs for each change.
                    double[] values = (double[])model.VolumeValues.Clone();
                    values[band] = a.NewValue;
                    model.VolumeValues = values;
                };
                bands.Children.Add(sliders[i]);
            }
            Button reset = newDialogButton("Reset");
            reset.IsDefault = false;
            reset.Click += (s, a) =>
            {
                model.resetAllValues();
                for (int i = 0; i < sliders.Length; i++)
                {
                    // Setting each slider raises its ValueChanged handler, which writes the reset
                    // value back into the model one band at a time.
                    sliders[i].Value = model.VolumeValues[i];
                }
            };
            newDialog(this, "Equalizer", active, bands, reset).ShowDialog();
        }

        private bool confirmRecordingWithTooLittleRam()
        {
            return askYesNo("This computer has less memory than video recording needs. Record anyway?");
        }

        private bool confirmRecordingWithAverageRam(ICaptureVideoConfig config)
        {
            return askYesNo("This computer's memory may not be enough for smooth video recording. Record anyway?");
        }

        private bool confirmRecordingOnBattery()
        {
            return askYesNo("The computer runs on battery. Record anyway?");
        }

        private void showQueuedRecordingResults(int succeededTrackCount, int failedTrackCount)
        {
            // Marshalled to the UI thread; the calling thread waits until the message box is
            // closed.
            Dispatcher.Invoke(() => MessageBox.Show(this, "Queued recording finished: " + succeededTrackCount + " recorded, " + failedTrackCount + " failed.",
                                                    Title, MessageBoxButton.OK, MessageBoxImage.Information));
        }
    }
}
