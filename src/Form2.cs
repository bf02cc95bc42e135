using System;
using System.Threading;
using System.Threading.Tasks;

namespace WinFormsApp1
{
    /// <summary>
    /// The licensed main window. It sends a heartbeat when it opens and then at a fixed interval
    /// while it is open.
    /// </summary>
    public partial class Form2 : System.Windows.Forms.Form
    {
        private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(1);

        // Cancelled when the window closes, so the heartbeat loop ends with it.
        private readonly CancellationTokenSource _lifetime = new CancellationTokenSource();

        public Form2()
        {
            InitializeComponent();
        }

        private async void Form2_Load(object sender, EventArgs e)
        {
            var cancellationToken = _lifetime.Token;
            try
            {
                while (true)
                {
                    await ApiClient.SendHeartbeatAsync(cancellationToken);
                    await Task.Delay(HeartbeatInterval, cancellationToken);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
        }

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            _lifetime.Cancel();
            _lifetime.Dispose();
            base.OnFormClosed(e);
        }
    }
}
