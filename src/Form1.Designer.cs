using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CD34_Update_Tool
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
            this.panel_Progress = new System.Windows.Forms.Panel();
            this.textBox_Log = new System.Windows.Forms.TextBox();
            this.label_Percent = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label_Prompt = new System.Windows.Forms.Label();
            this.label_LatestVer = new System.Windows.Forms.Label();
            this.label_CurVer = new System.Windows.Forms.Label();
            this.button_Update = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label_Detect = new System.Windows.Forms.Label();
            this.panel_Main = new System.Windows.Forms.Panel();
            this.panel_Error = new System.Windows.Forms.Panel();
            this.button_Exit = new System.Windows.Forms.Button();
            this.label_Error = new System.Windows.Forms.Label();
            this.timer_Detect = new System.Windows.Forms.Timer(this.components);
            this.panel_Progress.SuspendLayout();
            this.panel_Main.SuspendLayout();
            this.panel_Error.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel_Progress
            // 
            this.panel_Progress.Controls.Add(this.textBox_Log);
            this.panel_Progress.Controls.Add(this.label_Percent);
            this.panel_Progress.Controls.Add(this.progressBar1);
            this.panel_Progress.Controls.Add(this.label_Prompt);
            this.panel_Progress.Controls.Add(this.label_LatestVer);
            this.panel_Progress.Controls.Add(this.label_CurVer);
            this.panel_Progress.Controls.Add(this.button_Update);
            this.panel_Progress.Location = new System.Drawing.Point(0, 1);
            this.panel_Progress.Name = "panel_Progress";
            this.panel_Progress.Size = new System.Drawing.Size(624, 228);
            this.panel_Progress.TabIndex = 3;
            // 
            // textBox_Log
            // 
            this.textBox_Log.Location = new System.Drawing.Point(4, 115);
            this.textBox_Log.Multiline = true;
            this.textBox_Log.Name = "textBox_Log";
            this.textBox_Log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Log.Size = new System.Drawing.Size(212, 104);
            this.textBox_Log.TabIndex = 17;
            this.textBox_Log.Visible = false;
            // 
            // label_Percent
            // 
            this.label_Percent.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_Percent.Location = new System.Drawing.Point(550, 80);
            this.label_Percent.Name = "label_Percent";
            this.label_Percent.Size = new System.Drawing.Size(60, 21);
            this.label_Percent.TabIndex = 4;
            this.label_Percent.Text = "100%";
            this.label_Percent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(80, 75);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(464, 30);
            this.progressBar1.TabIndex = 3;
            this.progressBar1.Value = 33;
            // 
            // label_Prompt
            // 
            this.label_Prompt.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_Prompt.Location = new System.Drawing.Point(87, 25);
            this.label_Prompt.Name = "label_Prompt";
            this.label_Prompt.Size = new System.Drawing.Size(450, 25);
            this.label_Prompt.TabIndex = 2;
            this.label_Prompt.Text = "The upgrade is about to start, please do not exit.";
            this.label_Prompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label_LatestVer
            // 
            this.label_LatestVer.Font = new System.Drawing.Font("微软雅黑", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_LatestVer.Location = new System.Drawing.Point(394, 195);
            this.label_LatestVer.Name = "label_LatestVer";
            this.label_LatestVer.Size = new System.Drawing.Size(218, 25);
            this.label_LatestVer.TabIndex = 16;
            this.label_LatestVer.Text = "Update ver: V20.23";
            this.label_LatestVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_CurVer
            // 
            this.label_CurVer.Font = new System.Drawing.Font("微软雅黑", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_CurVer.Location = new System.Drawing.Point(394, 166);
            this.label_CurVer.Name = "label_CurVer";
            this.label_CurVer.Size = new System.Drawing.Size(218, 25);
            this.label_CurVer.TabIndex = 15;
            this.label_CurVer.Text = "Firmware ver: V20.22";
            this.label_CurVer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // button_Update
            // 
            this.button_Update.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button_Update.Location = new System.Drawing.Point(250, 140);
            this.button_Update.Name = "button_Update";
            this.button_Update.Size = new System.Drawing.Size(125, 35);
            this.button_Update.TabIndex = 8;
            this.button_Update.Text = "Update";
            this.button_Update.UseVisualStyleBackColor = true;
            this.button_Update.Click += new System.EventHandler(this.Button_Update_Click);
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new System.Drawing.Point(19, 147);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(241, 21);
            this.label5.TabIndex = 6;
            this.label5.Text = "(C) COPYRIGHT";
            this.label5.UseWaitCursor = true;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(19, 181);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(241, 21);
            this.label3.TabIndex = 7;
            this.label3.Text = "ALL RIGHTS RESERVED";
            this.label3.UseWaitCursor = true;
            // 
            // label_Detect
            // 
            this.label_Detect.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_Detect.Location = new System.Drawing.Point(19, 25);
            this.label_Detect.Name = "label_Detect";
            this.label_Detect.Size = new System.Drawing.Size(103, 21);
            this.label_Detect.TabIndex = 1;
            this.label_Detect.Text = "Detecting";
            this.label_Detect.UseWaitCursor = true;
            // 
            // panel_Main
            // 
            this.panel_Main.Controls.Add(this.label5);
            this.panel_Main.Controls.Add(this.label3);
            this.panel_Main.Controls.Add(this.label_Detect);
            this.panel_Main.Cursor = System.Windows.Forms.Cursors.Default;
            this.panel_Main.Location = new System.Drawing.Point(0, 1);
            this.panel_Main.Name = "panel_Main";
            this.panel_Main.Size = new System.Drawing.Size(624, 228);
            this.panel_Main.TabIndex = 5;
            // 
            // panel_Error
            // 
            this.panel_Error.Controls.Add(this.button_Exit);
            this.panel_Error.Controls.Add(this.label_Error);
            this.panel_Error.Location = new System.Drawing.Point(0, 1);
            this.panel_Error.Name = "panel_Error";
            this.panel_Error.Size = new System.Drawing.Size(624, 228);
            this.panel_Error.TabIndex = 4;
            // 
            // button_Exit
            // 
            this.button_Exit.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.button_Exit.Location = new System.Drawing.Point(238, 140);
            this.button_Exit.Name = "button_Exit";
            this.button_Exit.Size = new System.Drawing.Size(150, 35);
            this.button_Exit.TabIndex = 9;
            this.button_Exit.Text = "Exit";
            this.button_Exit.UseVisualStyleBackColor = true;
            this.button_Exit.Click += new System.EventHandler(this.button_Exit_Click);
            // 
            // label_Error
            // 
            this.label_Error.Font = new System.Drawing.Font("微软雅黑", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label_Error.Location = new System.Drawing.Point(12, 25);
            this.label_Error.Name = "label_Error";
            this.label_Error.Size = new System.Drawing.Size(600, 87);
            this.label_Error.TabIndex = 4;
            this.label_Error.Text = "Make sure that the AC adapter is connected to the system and outlet.";
            this.label_Error.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer_Detect
            // 
            this.timer_Detect.Interval = 1000;
            this.timer_Detect.Tick += new System.EventHandler(this.timer_Detect_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 231);
            this.Controls.Add(this.panel_Error);
            this.Controls.Add(this.panel_Progress);
            this.Controls.Add(this.panel_Main);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(640, 270);
            this.MinimumSize = new System.Drawing.Size(640, 270);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.panel_Progress.ResumeLayout(false);
            this.panel_Progress.PerformLayout();
            this.panel_Main.ResumeLayout(false);
            this.panel_Error.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel_Progress;
        private System.Windows.Forms.TextBox textBox_Log;
        private System.Windows.Forms.Label label_Percent;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label_Prompt;
        private System.Windows.Forms.Label label_LatestVer;
        private System.Windows.Forms.Label label_CurVer;
        private System.Windows.Forms.Button button_Update;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label_Detect;
        private System.Windows.Forms.Panel panel_Main;
        private System.Windows.Forms.Panel panel_Error;
        private System.Windows.Forms.Button button_Exit;
        private System.Windows.Forms.Label label_Error;
        private System.Windows.Forms.Timer timer_Detect;

    }
}
