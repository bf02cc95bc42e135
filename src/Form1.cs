/*
 * Runs the startup check before the main window opens. Load fetches the server's app info and
 * retries every five seconds until TryStartAsync finishes. A run ends in one of three places: the
 * update prompt, the main form (free mode or a valid key), or key entry. A saved key is tried
 * first, and the server's answer to it decides whether to retry, open the main form or ask for a
 * new key. The activate button then posts the typed key. One lifetime token, cancelled on close,
 * covers every request.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace WinFormsApp1
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        private static string ApiBaseUrl => ApiClient.BaseUrl;
        /// <summary>
        /// Must match the "5 seconds" in the retry status text.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Stays null unless ShowUpdate has run.
        /// </summary>
        private Uri _updatePage;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label keyLabel;
        private System.Windows.Forms.TextBox licenseKey;
        private System.Windows.Forms.Button activateButton;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.TextBox announcementBox;
        // Cancelled when the window closes, so no async continuation can touch freed controls.
        private readonly CancellationTokenSource _lifetime = new CancellationTokenSource();

        public Form1()
        {
            InitializeComponent();
        }

        private async void Form1_Load(object sender, EventArgs e)
        {
            var cancellationToken = _lifetime.Token;
            try
            {
                // Null from ApiClient means a failed request, and TryStartAsync returns false for
                // it, so this loops until a definite outcome. Cancellation during the delay leaves
                // through the filtered catch.
                while (!await TryStartAsync(cancellationToken))
                {
                    statusLabel.Text = "Can't reach the server. Retrying in 5 seconds.";
                    await Task.Delay(RetryDelay, cancellationToken);
                    statusLabel.Text = "Connecting to the server…";
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
        }

        // True once this form handed control to the main window, the update prompt or the key
        // entry; false tells the caller to retry.
        private async Task<bool> TryStartAsync(CancellationToken cancellationToken)
        {
            // A null response and a non-200 code both retry.
            ApiResponse info = await ApiClient.GetAsync($"{ApiBaseUrl}/api/app/info", cancellationToken);
            if (info?.IsOk != true)
            {
                return false;
            }

            SetAnnouncement(info.Announcement);

            // Any non-empty version other than the literal "0.0.1" forces the update prompt. An
            // empty or missing version skips it.
            if (!string.IsNullOrEmpty(info.Version) && info.Version != "0.0.1")
            {
                ShowUpdate(info);
                return true;
            }

            // Free mode enters the main interface directly.
            if (info.FreeMode)
            {
                OpenMainForm();
                return true;
            }

            var savedKey = KeyStorage.Load();
            var status = "Enter your license key to continue.";
            // No saved key skips the network call and shows the default prompt.
            if (!string.IsNullOrEmpty(savedKey))
            {
                ApiResponse login = await ActivateAsync(savedKey, cancellationToken);
                if (login?.IsOk == true)
                {
                    OpenMainForm();
                    return true;
                }
                // A null response also passes this test, so only a 403 reaches the lines below.
                // That is why login.ErrorKey is read without a null check.
                if (login?.Code != 403)
                {
                    return false;
                }

                // The server refused the stored key, so it is dropped. The next start then asks
                // for a key instead of sending it again.
                KeyStorage.Clear();
                status = ClientText.LicenseError(login.ErrorKey);
            }

            statusLabel.Text = status;
            licenseKey.Enabled = activateButton.Enabled = true;
            licenseKey.Focus();
            return true;
        }

        private void ShowUpdate(ApiResponse info)
        {
            // Only absolute http or https links are used. Anything else, such as a file path or a
            // relative link, falls back to the server's base address.
            _updatePage = Uri.TryCreate(info.DownloadUrl, UriKind.Absolute, out var url) &&
                (url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeHttp)
                    ? url
                    : new Uri(ApiBaseUrl);
            statusLabel.Text = $"Version {info.Version} is required. Download it to continue.";
            keyLabel.Visible = licenseKey.Visible = activateButton.Visible = false;
            updateButton.Visible = true;
            // Enter now opens the download page instead of activating.
            AcceptButton = updateButton;
            updateButton.Focus();
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            if (_updatePage == null)
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(_updatePage.AbsoluteUri) { UseShellExecute = true });
            }
            catch (System.ComponentModel.Win32Exception)
            {
                statusLabel.Text = "Can't open the download page. Try again.";
            }
        }

        private async void ActivateButton_Click(object sender, EventArgs e)
        {
            // Trimmed and upper-cased, for example " ab12cd34 " becomes "AB12CD34". Eight
            // characters match the text box's MaxLength.
            var key = licenseKey.Text.Trim().ToUpperInvariant();
            if (key.Length != 8)
            {
                statusLabel.Text = "Enter an 8-character license key.";
                licenseKey.Focus();
                return;
            }

            var cancellationToken = _lifetime.Token;
            // Disabled while the request is pending, so Enter or a second click cannot start
            // another one.
            licenseKey.Enabled = activateButton.Enabled = false;
            statusLabel.Text = "Checking your license…";
            try
            {
                ApiResponse response = await ActivateAsync(key, cancellationToken);
                if (response?.IsOk == true)
                {
                    // The key is not stored in free mode, so the next start does not send it.
                    if (!response.FreeMode)
                    {
                        KeyStorage.Save(key);
                    }
                    OpenMainForm();
                    return;
                }

                // A 403 shows the server's reason. A null response or any other code shows the
                // connection message.
                statusLabel.Text = response?.Code == 403
                    ? ClientText.LicenseError(response.ErrorKey)
                    : "Can't reach the server. Try again.";
                licenseKey.Enabled = activateButton.Enabled = true;
                licenseKey.Focus();
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
        }

        /// <summary>
        /// Serialized as {"key": "..."}.
        /// </summary>
        private static Task<ApiResponse> ActivateAsync(string key, CancellationToken cancellationToken)
            => ApiClient.PostAsync($"{ApiBaseUrl}/api/activate", new { key }, cancellationToken);

        private void SetAnnouncement(string announcement)
        {
            announcementBox.Text = announcement ?? "";
            // Whitespace-only text hides the box.
            announcementBox.Visible = !string.IsNullOrWhiteSpace(announcement);
        }

        private void OpenMainForm()
        {
            // The licensed interface owns startup from here.
            var form = new Form2();
            // Form1 is hidden rather than closed here. Closing Form2 closes Form1, which runs
            // OnFormClosed.
            form.FormClosed += (_, _) => Close();
            Hide();
            form.Show();
        }

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            // Cancelled before disposal, so pending awaits in Load and the activate handler end
            // through their cancellation catches.
            _lifetime.Cancel();
            _lifetime.Dispose();
            base.OnFormClosed(e);
        }
    }
}
