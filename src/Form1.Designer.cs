namespace DCPUStation
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.LoadButton = new System.Windows.Forms.Button();
            this.DiskButton = new System.Windows.Forms.Button();
            this.ResetButton = new System.Windows.Forms.Button();
            this.RunButton = new System.Windows.Forms.Button();
            this.BreakButton = new System.Windows.Forms.Button();
            this.RunTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // LoadButton
            // 
            this.LoadButton.Location = new System.Drawing.Point(12, 12);
            this.LoadButton.Name = "LoadButton";
            this.LoadButton.Size = new System.Drawing.Size(75, 23);
            this.LoadButton.TabIndex = 0;
            this.LoadButton.Text = "Load...";
            this.LoadButton.Click += new System.EventHandler(this.LoadButton_Click);
            // 
            // DiskButton
            // 
            this.DiskButton.Location = new System.Drawing.Point(93, 12);
            this.DiskButton.Name = "DiskButton";
            this.DiskButton.Size = new System.Drawing.Size(75, 23);
            this.DiskButton.TabIndex = 1;
            this.DiskButton.Text = "Disk...";
            this.DiskButton.Click += new System.EventHandler(this.DiskButton_Click);
            // 
            // ResetButton
            // 
            this.ResetButton.Location = new System.Drawing.Point(174, 12);
            this.ResetButton.Name = "ResetButton";
            this.ResetButton.Size = new System.Drawing.Size(75, 23);
            this.ResetButton.TabIndex = 2;
            this.ResetButton.Text = "Reset";
            this.ResetButton.Click += new System.EventHandler(this.ResetButton_Click);
            // 
            // RunButton
            // 
            this.RunButton.Location = new System.Drawing.Point(255, 12);
            this.RunButton.Name = "RunButton";
            this.RunButton.Size = new System.Drawing.Size(75, 23);
            this.RunButton.TabIndex = 3;
            this.RunButton.Text = "Run";
            this.RunButton.Click += new System.EventHandler(this.RunButton_Click);
            // 
            // BreakButton
            // 
            this.BreakButton.Location = new System.Drawing.Point(336, 12);
            this.BreakButton.Name = "BreakButton";
            this.BreakButton.Size = new System.Drawing.Size(75, 23);
            this.BreakButton.TabIndex = 4;
            this.BreakButton.Text = "Break";
            this.BreakButton.Click += new System.EventHandler(this.BreakButton_Click);
            // 
            // RunTimer
            // 
            this.RunTimer.Enabled = true;
            this.RunTimer.Interval = 16;
            this.RunTimer.Tick += new System.EventHandler(this.RunTimer_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 47);
            this.Controls.Add(this.LoadButton);
            this.Controls.Add(this.DiskButton);
            this.Controls.Add(this.ResetButton);
            this.Controls.Add(this.RunButton);
            this.Controls.Add(this.BreakButton);
            this.Name = "Form1";
            this.Text = "DCPU-16";
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.Button LoadButton;
        public System.Windows.Forms.Button DiskButton;
        public System.Windows.Forms.Button ResetButton;
        public System.Windows.Forms.Button RunButton;
        public System.Windows.Forms.Button BreakButton;
        private System.Windows.Forms.Timer RunTimer;
    }
}
