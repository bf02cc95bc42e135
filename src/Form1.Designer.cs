namespace WinFormsApp1
{
    // Window layout and controls only.
    public partial class Form1
    {
        private void InitializeComponent()
        {
            var titleLabel = new System.Windows.Forms.Label
            {
                Text = "WotOPT",
                Font = new System.Drawing.Font("Segoe UI", 22F, System.Drawing.FontStyle.Bold),
                AutoSize = true,
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 8),
            };
            statusLabel = new System.Windows.Forms.Label
            {
                Text = "Connecting to the server…",
                Dock = System.Windows.Forms.DockStyle.Fill,
                ForeColor = System.Drawing.Color.FromArgb(69, 80, 97),
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 12),
            };
            keyLabel = new System.Windows.Forms.Label
            {
                Text = "&License key",
                AutoSize = true,
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 6),
                TabIndex = 0,
            };
            licenseKey = new System.Windows.Forms.TextBox
            {
                AccessibleName = "License key",
                Dock = System.Windows.Forms.DockStyle.Fill,
                CharacterCasing = System.Windows.Forms.CharacterCasing.Upper,
                Font = new System.Drawing.Font("Consolas", 12F),
                MaxLength = 8,
                Margin = new System.Windows.Forms.Padding(0, 0, 0, 12),
                Enabled = false,
                TabIndex = 1,
            };
            activateButton = new System.Windows.Forms.Button
            {
                Text = "Activate",
                AutoSize = true,
                MinimumSize = new System.Drawing.Size(108, 34),
                Margin = System.Windows.Forms.Padding.Empty,
                Enabled = false,
                TabIndex = 0,
            };
            activateButton.Click += ActivateButton_Click;
            updateButton = new System.Windows.Forms.Button
            {
                Text = "Get update",
                AutoSize = true,
                MinimumSize = new System.Drawing.Size(108, 34),
                Margin = System.Windows.Forms.Padding.Empty,
                Visible = false,
                TabIndex = 1,
            };
            updateButton.Click += UpdateButton_Click;
            announcementBox = new System.Windows.Forms.TextBox
            {
                AccessibleName = "Announcement",
                Dock = System.Windows.Forms.DockStyle.Fill,
                ReadOnly = true,
                Multiline = true,
                ScrollBars = System.Windows.Forms.ScrollBars.Vertical,
                BorderStyle = System.Windows.Forms.BorderStyle.None,
                BackColor = System.Drawing.Color.White,
                ForeColor = System.Drawing.Color.FromArgb(69, 80, 97),
                Margin = new System.Windows.Forms.Padding(0, 14, 0, 0),
                Visible = false,
                TabIndex = 3,
            };

            var actionPanel = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                AutoSize = true,
                WrapContents = false,
                Margin = System.Windows.Forms.Padding.Empty,
                TabIndex = 2,
            };
            actionPanel.Controls.Add(activateButton);
            actionPanel.Controls.Add(updateButton);

            var root = new System.Windows.Forms.TableLayoutPanel
            {
                ColumnCount = 1,
                RowCount = 6,
                Dock = System.Windows.Forms.DockStyle.Fill,
                Padding = new System.Windows.Forms.Padding(24, 18, 24, 18),
            };
            root.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            root.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            root.Controls.Add(titleLabel, 0, 0);
            root.Controls.Add(statusLabel, 0, 1);
            root.Controls.Add(keyLabel, 0, 2);
            root.Controls.Add(licenseKey, 0, 3);
            root.Controls.Add(actionPanel, 0, 4);
            root.Controls.Add(announcementBox, 0, 5);

            AcceptButton = activateButton;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(380, 305);
            Font = new System.Drawing.Font("Segoe UI", 9.5F);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "WotOPT";
            Controls.Add(root);
            Load += Form1_Load;
        }
    }
}
