using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace garrazo
{
    public partial class Form1
    {
        private System.ComponentModel.IContainer components;

        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            RichTextBox1 = new System.Windows.Forms.RichTextBox();
            Timer1 = new System.Windows.Forms.Timer(components);
            Panel1 = new System.Windows.Forms.Panel();
            SuspendLayout();
            //
            // RichTextBox1
            //
            RichTextBox1.Location = new System.Drawing.Point(12, 12);
            RichTextBox1.Name = "RichTextBox1";
            RichTextBox1.Size = new System.Drawing.Size(524, 368);
            RichTextBox1.TabIndex = 0;
            RichTextBox1.Text = "";
            //
            // Panel1
            //
            Panel1.Location = new System.Drawing.Point(-1, -2);
            Panel1.Name = "Panel1";
            Panel1.Size = new System.Drawing.Size(549, 397);
            Panel1.TabIndex = 1;
            //
            // Form1
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(544, 391);
            Controls.Add(RichTextBox1);
            Controls.Add(Panel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "Form1";
            Opacity = 0.75;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Fenvomex VSS";
            ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox _RichTextBox1;

        internal virtual System.Windows.Forms.RichTextBox RichTextBox1
        {
            get
            {
                return _RichTextBox1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_RichTextBox1 != null)
                {
                    _RichTextBox1.MouseLeave -= RichTextBox1_MouseLeave;
                    _RichTextBox1.MouseHover -= RichTextBox1_MouseHover;
                }
                _RichTextBox1 = value;
                if (_RichTextBox1 != null)
                {
                    _RichTextBox1.MouseLeave += RichTextBox1_MouseLeave;
                    _RichTextBox1.MouseHover += RichTextBox1_MouseHover;
                }
            }
        }

        private System.Windows.Forms.Timer _Timer1;

        internal virtual System.Windows.Forms.Timer Timer1
        {
            get
            {
                return _Timer1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Timer1 != null)
                {
                    _Timer1.Tick -= Timer1_Tick;
                }
                _Timer1 = value;
                if (_Timer1 != null)
                {
                    _Timer1.Tick += Timer1_Tick;
                }
            }
        }

        private System.Windows.Forms.Panel _Panel1;

        internal virtual System.Windows.Forms.Panel Panel1
        {
            get
            {
                return _Panel1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Panel1 != null)
                {
                    _Panel1.MouseLeave -= Panel1_MouseLeave;
                    _Panel1.MouseHover -= Panel1_MouseHover;
                }
                _Panel1 = value;
                if (_Panel1 != null)
                {
                    _Panel1.MouseLeave += Panel1_MouseLeave;
                    _Panel1.MouseHover += Panel1_MouseHover;
                }
            }
        }
    }
}
