namespace WinFormsApp1
{
    // Window layout and controls only.
    public partial class Form2
    {
        private void InitializeComponent()
        {
            var titleLabel = new System.Windows.Forms.Label
            {
                Text = "WotOPT",
                Font = new System.Drawing.Font("Segoe UI", 22F, System.Drawing.FontStyle.Bold),
                AutoSize = true,
                Location = new System.Drawing.Point(24, 18),
            };

            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(640, 420);
            Font = new System.Drawing.Font("Segoe UI", 9.5F);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "WotOPT";
            Controls.Add(titleLabel);
            Load += Form2_Load;
        }
    }
}
