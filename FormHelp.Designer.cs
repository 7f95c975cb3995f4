namespace FamiliesSync
{
  partial class FormHelp
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormHelp));
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.toolStripButtonBack = new System.Windows.Forms.ToolStripButton();
      this.toolStripButtonForward = new System.Windows.Forms.ToolStripButton();
      this.webBrowser1 = new System.Windows.Forms.WebBrowser();
      this.panel1 = new System.Windows.Forms.Panel();
      this.label1 = new System.Windows.Forms.Label();
      this.toolStrip1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripButtonBack,
        this.toolStripButtonForward});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(1142, 32);
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripButtonBack
      // 
      this.toolStripButtonBack.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonBack.Image")));
      this.toolStripButtonBack.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonBack.Name = "toolStripButtonBack";
      this.toolStripButtonBack.Size = new System.Drawing.Size(76, 29);
      this.toolStripButtonBack.Text = "Back";
      this.toolStripButtonBack.Click += new System.EventHandler(this.toolStripButtonBack_Click);
      // 
      // toolStripButtonForward
      // 
      this.toolStripButtonForward.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonForward.Image")));
      this.toolStripButtonForward.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonForward.Name = "toolStripButtonForward";
      this.toolStripButtonForward.Size = new System.Drawing.Size(105, 29);
      this.toolStripButtonForward.Text = "Forward";
      this.toolStripButtonForward.Click += new System.EventHandler(this.toolStripButtonForward_Click);
      // 
      // webBrowser1
      // 
      this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.webBrowser1.Location = new System.Drawing.Point(0, 32);
      this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
      this.webBrowser1.Name = "webBrowser1";
      this.webBrowser1.Size = new System.Drawing.Size(1142, 698);
      this.webBrowser1.TabIndex = 1;
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.label1);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 32);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(1142, 51);
      this.panel1.TabIndex = 2;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(502, 12);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(61, 29);
      this.label1.TabIndex = 0;
      this.label1.Text = "Title";
      // 
      // FormHelp
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1142, 730);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.webBrowser1);
      this.Controls.Add(this.toolStrip1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "FormHelp";
      this.Text = "FormHelp";
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripButton toolStripButtonBack;
    private System.Windows.Forms.ToolStripButton toolStripButtonForward;
    private System.Windows.Forms.WebBrowser webBrowser1;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label1;
  }
}
