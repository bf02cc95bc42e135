using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WinFormsApp1.Tests
{
    public class FormTests : TestBase
    {
        private const string KeyEntryInfo = "{\"code\":200,\"version\":\"0.0.1\"}";

        private void Activate(Form1 form, string key)
        {
            Find<TextBox>(form, "License key").Text = key;
            Find<Button>(form, "Activate").PerformClick();
        }

        [Fact]
        public void StartRetriesUntilCode200ThenShowsTheAnnouncementAndKeyEntry()
        {
            var form = StartWithInfo("{\"code\":500}");
            PumpUntil(() => Shows(form, "Can't reach the server. Retrying in 5 seconds."));

            Answers["/api/app/info"] = (200, "{\"code\":200,\"version\":\"0.0.1\",\"announcement\":\"Maintenance tonight\"}");
            PumpUntil(() => Shows(form, "Enter your license key to continue."), 15);
            Assert.True(Shows(form, "Maintenance tonight"));
            Assert.True(Find<TextBox>(form, "License key").Enabled && Find<Button>(form, "Activate").Enabled);
        }

        [Fact]
        public void AnotherVersionDemandsTheUpdateAndABlankAnnouncementHidesItsBox()
        {
            var form = StartWithInfo("{\"code\":200,\"version\":\"0.0.2\",\"announcement\":\" \",\"downloadUrl\":\"https://example.org/get\"}");
            PumpUntil(() => Shows(form, "Version 0.0.2 is required. Download it to continue."));

            Assert.True(Find<Button>(form, "Get update").Visible);
            Assert.False(Find<TextBox>(form, "License key").Visible || Find<Button>(form, "Activate").Visible);
            Assert.False(Find<TextBox>(form, "Announcement").Visible);
            Assert.DoesNotContain(Requests, r => r.Path == "/api/activate");
        }

        [Fact]
        public void FreeModeOpensTheMainWindowWhoseClosingClosesTheFirst()
        {
            var form = StartWithInfo("{\"code\":200,\"freeMode\":true}");
            PumpUntil(() => MainForm() != null);
            Assert.False(form.Visible);

            MainForm().Close();
            PumpUntil(() => form.IsDisposed);
        }

        [Fact]
        public void ActivationSavesTheNormalizedKeyAndOpensTheMainWindow()
        {
            Answers["/api/activate"] = (200, "{\"code\":200}");
            var form = StartWithInfo(KeyEntryInfo);
            PumpUntil(() => Find<Button>(form, "Activate").Enabled);

            Activate(form, " abcd1234 ");
            PumpUntil(() => MainForm() != null);
            Assert.Equal("ABCD1234", KeyStorage.Load());
            Assert.Contains(Requests, r => r.Path == "/api/activate" && r.Body == "{\"key\":\"ABCD1234\"}");
        }

        [Fact]
        public void ActivationReportsEachRefusal()
        {
            var form = StartWithInfo(KeyEntryInfo);
            PumpUntil(() => Find<Button>(form, "Activate").Enabled);

            Activate(form, "ABCD123");
            Assert.True(Shows(form, "Enter an 8-character license key."));
            Assert.DoesNotContain(Requests, r => r.Path == "/api/activate");

            Answers["/api/activate"] = (403, "{\"code\":403,\"errorKey\":\"LicenseExpired\"}");
            Activate(form, "ABCD1234");
            PumpUntil(() => Shows(form, "This license key has expired."));

            Answers["/api/activate"] = (403, "{\"code\":403,\"errorKey\":\"SomethingNew\"}");
            Activate(form, "ABCD1234");
            PumpUntil(() => Shows(form, "License check failed."));

            Answers["/api/activate"] = (500, "{\"code\":500}");
            Activate(form, "ABCD1234");
            PumpUntil(() => Shows(form, "Can't reach the server. Try again."));

            Answers["/api/activate"] = (200, "{\"code\":200,\"freeMode\":true}");
            Activate(form, "ABCD1234");
            PumpUntil(() => MainForm() != null);
            Assert.Null(KeyStorage.Load());
        }

        [Fact]
        public void SavedKeyAcceptedAtStartOpensTheMainWindow()
        {
            KeyStorage.Save("ABCD1234");
            Answers["/api/activate"] = (200, "{\"code\":200}");
            StartWithInfo(KeyEntryInfo);
            PumpUntil(() => MainForm() != null);
            Assert.Contains(Requests, r => r.Path == "/api/activate" && r.Key == "ABCD1234");
        }

        [Fact]
        public void SavedKeyRefusedAtStartIsDeletedButKeptWhenTheServerFails()
        {
            KeyStorage.Save("ABCD1234");
            Answers["/api/activate"] = (500, "{\"code\":500}");
            var form = StartWithInfo(KeyEntryInfo);
            PumpUntil(() => Shows(form, "Can't reach the server. Retrying in 5 seconds."));
            Assert.Equal("ABCD1234", KeyStorage.Load());

            Answers["/api/activate"] = (403, "{\"code\":403,\"errorKey\":\"LicenseDisabled\"}");
            PumpUntil(() => Shows(form, "This license key is disabled."), 15);
            Assert.Null(KeyStorage.Load());
            Assert.True(Find<TextBox>(form, "License key").Enabled);
        }

        [Fact]
        public void MainWindowSendsHeartbeatsWithTheInstallIdAndKey()
        {
            KeyStorage.Save("ABCD1234");
            Answers["/api/heart"] = (200, "{\"code\":200}");
            Show(new Form2());
            PumpUntil(() => Requests.Any(r => r.Path == "/api/heart"));

            var next = ApiClient.SendHeartbeatAsync(CancellationToken.None);
            PumpUntil(() => next.IsCompleted);
            var beats = Requests.Where(r => r.Path == "/api/heart").ToList();
            Assert.Equal(2, beats.Count);
            Assert.All(beats, r => Assert.Equal("{}", r.Body));
            Assert.All(beats, r => Assert.Equal("ABCD1234", r.Key));
            Assert.False(string.IsNullOrEmpty(beats[0].InstallId));
            Assert.Equal(beats[0].InstallId, beats[1].InstallId);
        }

        [Fact]
        public void ADeadServerIsRetriedAndClosingWhileARequestOrTheRetryWaitIsPendingEndsQuietly()
        {
            var pending = StartWithInfo(KeyEntryInfo);
            Answers.Clear();
            PumpUntil(() => Requests.Any());
            pending.Close();

            Environment.SetEnvironmentVariable("WOTOPT_API_BASE_URL", "http://127.0.0.1:1");
            var waiting = StartWithInfo(KeyEntryInfo);
            PumpUntil(() => Shows(waiting, "Can't reach the server. Retrying in 5 seconds."));
            waiting.Close();

            var deadline = DateTime.UtcNow.AddSeconds(1);
            while (DateTime.UtcNow < deadline) Application.DoEvents();
        }
    }
}
