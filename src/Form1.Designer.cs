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
            this.StepButton = new System.Windows.Forms.Button();
            this.StepOverButton = new System.Windows.Forms.Button();
            this.BreakpointBox = new System.Windows.Forms.TextBox();
            this.BreakpointButton = new System.Windows.Forms.Button();
            this.RegisterLabel = new System.Windows.Forms.Label();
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
            // StepButton
            // 
            this.StepButton.Location = new System.Drawing.Point(12, 41);
            this.StepButton.Name = "StepButton";
            this.StepButton.Size = new System.Drawing.Size(75, 23);
            this.StepButton.TabIndex = 5;
            this.StepButton.Text = "Step";
            this.StepButton.Click += new System.EventHandler(this.StepButton_Click);
            // 
            // StepOverButton
            // 
            this.StepOverButton.Location = new System.Drawing.Point(93, 41);
            this.StepOverButton.Name = "StepOverButton";
            this.StepOverButton.Size = new System.Drawing.Size(75, 23);
            this.StepOverButton.TabIndex = 6;
            this.StepOverButton.Text = "Step over";
            this.StepOverButton.Click += new System.EventHandler(this.StepOverButton_Click);
            // 
            // BreakpointBox
            // 
            this.BreakpointBox.Location = new System.Drawing.Point(255, 43);
            this.BreakpointBox.Name = "BreakpointBox";
            this.BreakpointBox.Size = new System.Drawing.Size(75, 20);
            this.BreakpointBox.TabIndex = 7;
            // 
            // BreakpointButton
            // 
            this.BreakpointButton.Location = new System.Drawing.Point(336, 41);
            this.BreakpointButton.Name = "BreakpointButton";
            this.BreakpointButton.Size = new System.Drawing.Size(75, 23);
            this.BreakpointButton.TabIndex = 8;
            this.BreakpointButton.Text = "Breakpoint";
            this.BreakpointButton.Click += new System.EventHandler(this.BreakpointButton_Click);
            // 
            // RegisterLabel
            // 
            this.RegisterLabel.AutoSize = true;
            this.RegisterLabel.Font = new System.Drawing.Font("Courier New", 8.25F);
            this.RegisterLabel.Location = new System.Drawing.Point(12, 72);
            this.RegisterLabel.Name = "RegisterLabel";
            this.RegisterLabel.Size = new System.Drawing.Size(0, 14);
            this.RegisterLabel.TabIndex = 9;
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
            this.ClientSize = new System.Drawing.Size(424, 136);
            this.Controls.Add(this.LoadButton);
            this.Controls.Add(this.DiskButton);
            this.Controls.Add(this.ResetButton);
            this.Controls.Add(this.RunButton);
            this.Controls.Add(this.BreakButton);
            this.Controls.Add(this.StepButton);
            this.Controls.Add(this.StepOverButton);
            this.Controls.Add(this.BreakpointBox);
            this.Controls.Add(this.BreakpointButton);
            this.Controls.Add(this.RegisterLabel);
            this.Name = "Form1";
            this.Text = "DCPU-16";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.Button LoadButton;
        public System.Windows.Forms.Button DiskButton;
        public System.Windows.Forms.Button ResetButton;
        public System.Windows.Forms.Button RunButton;
        public System.Windows.Forms.Button BreakButton;
        public System.Windows.Forms.Button StepButton;
        public System.Windows.Forms.Button StepOverButton;
        public System.Windows.Forms.TextBox BreakpointBox;
        public System.Windows.Forms.Button BreakpointButton;
        public System.Windows.Forms.Label RegisterLabel;
        private System.Windows.Forms.Timer RunTimer;
    }
}
