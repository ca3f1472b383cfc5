namespace BrateLin.Forms
{
    public partial class LicenseForm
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
            rootTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            actualState_lbl = new System.Windows.Forms.Label();
            dateStart_lbl = new System.Windows.Forms.Label();
            dateEnd_lbl = new System.Windows.Forms.Label();
            days_lbl = new System.Windows.Forms.Label();
            activationGroupBox = new System.Windows.Forms.GroupBox();
            activationInnerLayout = new System.Windows.Forms.TableLayoutPanel();
            link_lbl = new System.Windows.Forms.LinkLabel();
            label1 = new System.Windows.Forms.Label();
            KeyTextBox = new System.Windows.Forms.MaskedTextBox();
            ActivateButton = new System.Windows.Forms.Button();
            paymentGroupBox = new System.Windows.Forms.GroupBox();
            paymentInnerLayout = new System.Windows.Forms.TableLayoutPanel();
            paymentHintLabel = new System.Windows.Forms.Label();
            PayButton = new System.Windows.Forms.Button();
            loadingOverlayPanel = new System.Windows.Forms.Panel();
            rootTableLayoutPanel.SuspendLayout();
            activationGroupBox.SuspendLayout();
            activationInnerLayout.SuspendLayout();
            paymentGroupBox.SuspendLayout();
            paymentInnerLayout.SuspendLayout();
            SuspendLayout();
            // 
            // rootTableLayoutPanel
            // 
            rootTableLayoutPanel.ColumnCount = 1;
            rootTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            rootTableLayoutPanel.Controls.Add(actualState_lbl, 0, 0);
            rootTableLayoutPanel.Controls.Add(dateStart_lbl, 0, 1);
            rootTableLayoutPanel.Controls.Add(dateEnd_lbl, 0, 2);
            rootTableLayoutPanel.Controls.Add(days_lbl, 0, 3);
            rootTableLayoutPanel.Controls.Add(activationGroupBox, 0, 4);
            rootTableLayoutPanel.Controls.Add(paymentGroupBox, 0, 5);
            rootTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            rootTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            rootTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            rootTableLayoutPanel.Name = "rootTableLayoutPanel";
            rootTableLayoutPanel.Padding = new System.Windows.Forms.Padding(8, 6, 8, 8);
            rootTableLayoutPanel.RowCount = 6;
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            rootTableLayoutPanel.Size = new System.Drawing.Size(400, 319);
            rootTableLayoutPanel.TabIndex = 0;
            // 
            // actualState_lbl
            // 
            actualState_lbl.AutoSize = true;
            actualState_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            actualState_lbl.Location = new System.Drawing.Point(10, 6);
            actualState_lbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 4);
            actualState_lbl.Name = "actualState_lbl";
            actualState_lbl.Size = new System.Drawing.Size(380, 19);
            actualState_lbl.TabIndex = 12;
            actualState_lbl.Text = "Статус лицензии:";
            // 
            // dateStart_lbl
            // 
            dateStart_lbl.AutoSize = true;
            dateStart_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            dateStart_lbl.Location = new System.Drawing.Point(10, 29);
            dateStart_lbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            dateStart_lbl.Name = "dateStart_lbl";
            dateStart_lbl.Size = new System.Drawing.Size(380, 19);
            dateStart_lbl.TabIndex = 11;
            dateStart_lbl.Text = "Дата активации:";
            // 
            // dateEnd_lbl
            // 
            dateEnd_lbl.AutoSize = true;
            dateEnd_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            dateEnd_lbl.Location = new System.Drawing.Point(10, 50);
            dateEnd_lbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            dateEnd_lbl.Name = "dateEnd_lbl";
            dateEnd_lbl.Size = new System.Drawing.Size(380, 19);
            dateEnd_lbl.TabIndex = 10;
            dateEnd_lbl.Text = "Дата окончания:";
            // 
            // days_lbl
            // 
            days_lbl.AutoSize = true;
            days_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            days_lbl.Location = new System.Drawing.Point(10, 71);
            days_lbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            days_lbl.Name = "days_lbl";
            days_lbl.Size = new System.Drawing.Size(380, 19);
            days_lbl.TabIndex = 9;
            days_lbl.Text = "Осталось дней:";
            // 
            // activationGroupBox
            // 
            activationGroupBox.Controls.Add(activationInnerLayout);
            activationGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            activationGroupBox.Location = new System.Drawing.Point(10, 92);
            activationGroupBox.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            activationGroupBox.Name = "activationGroupBox";
            activationGroupBox.Padding = new System.Windows.Forms.Padding(6, 3, 6, 3);
            activationGroupBox.Size = new System.Drawing.Size(380, 105);
            activationGroupBox.TabIndex = 1;
            activationGroupBox.TabStop = false;
            activationGroupBox.Text = "Активация по ключу";
            // 
            // activationInnerLayout
            // 
            activationInnerLayout.ColumnCount = 2;
            activationInnerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            activationInnerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            activationInnerLayout.Controls.Add(link_lbl, 0, 0);
            activationInnerLayout.Controls.Add(label1, 0, 1);
            activationInnerLayout.Controls.Add(KeyTextBox, 0, 2);
            activationInnerLayout.Controls.Add(ActivateButton, 1, 2);
            activationInnerLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            activationInnerLayout.Location = new System.Drawing.Point(6, 21);
            activationInnerLayout.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            activationInnerLayout.Name = "activationInnerLayout";
            activationInnerLayout.RowCount = 3;
            activationInnerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            activationInnerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            activationInnerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            activationInnerLayout.Size = new System.Drawing.Size(368, 81);
            activationInnerLayout.TabIndex = 0;
            // 
            // link_lbl
            // 
            link_lbl.AutoSize = true;
            activationInnerLayout.SetColumnSpan(link_lbl, 2);
            link_lbl.Dock = System.Windows.Forms.DockStyle.Fill;
            link_lbl.Location = new System.Drawing.Point(2, 0);
            link_lbl.Margin = new System.Windows.Forms.Padding(2, 0, 2, 5);
            link_lbl.MaximumSize = new System.Drawing.Size(362, 0);
            link_lbl.Name = "link_lbl";
            link_lbl.Size = new System.Drawing.Size(362, 23);
            link_lbl.TabIndex = 16;
            link_lbl.TabStop = true;
            link_lbl.Text = "Bots link";
            link_lbl.UseCompatibleTextRendering = true;
            link_lbl.LinkClicked += link_lbl_LinkClicked;
            // 
            // label1
            // 
            label1.AutoSize = true;
            activationInnerLayout.SetColumnSpan(label1, 2);
            label1.Dock = System.Windows.Forms.DockStyle.Fill;
            label1.Location = new System.Drawing.Point(2, 28);
            label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 2);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(364, 19);
            label1.TabIndex = 15;
            label1.Text = "Введите ключ";
            // 
            // KeyTextBox
            // 
            KeyTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            KeyTextBox.InsertKeyMode = System.Windows.Forms.InsertKeyMode.Overwrite;
            KeyTextBox.Location = new System.Drawing.Point(2, 49);
            KeyTextBox.Margin = new System.Windows.Forms.Padding(2, 0, 4, 0);
            KeyTextBox.Mask = "AAAA - AAAA - AAAA - AAAA";
            KeyTextBox.MinimumSize = new System.Drawing.Size(76, 40);
            KeyTextBox.Name = "KeyTextBox";
            KeyTextBox.Size = new System.Drawing.Size(214, 40);
            KeyTextBox.TabIndex = 0;
            KeyTextBox.TabStop = false;
            // 
            // ActivateButton
            // 
            ActivateButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            ActivateButton.Location = new System.Drawing.Point(224, 49);
            ActivateButton.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            ActivateButton.Name = "ActivateButton";
            ActivateButton.Size = new System.Drawing.Size(144, 25);
            ActivateButton.TabIndex = 2;
            ActivateButton.TabStop = false;
            ActivateButton.Text = "Активировать";
            ActivateButton.UseVisualStyleBackColor = true;
            ActivateButton.Click += ActivateButton_Click;
            // 
            // paymentGroupBox
            // 
            paymentGroupBox.Controls.Add(paymentInnerLayout);
            paymentGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            paymentGroupBox.Location = new System.Drawing.Point(10, 199);
            paymentGroupBox.Margin = new System.Windows.Forms.Padding(2, 0, 2, 5);
            paymentGroupBox.Name = "paymentGroupBox";
            paymentGroupBox.Padding = new System.Windows.Forms.Padding(6, 3, 6, 3);
            paymentGroupBox.Size = new System.Drawing.Size(380, 142);
            paymentGroupBox.TabIndex = 2;
            paymentGroupBox.TabStop = false;
            paymentGroupBox.Text = "Оплата";
            // 
            // paymentInnerLayout
            // 
            paymentInnerLayout.ColumnCount = 1;
            paymentInnerLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            paymentInnerLayout.Controls.Add(paymentHintLabel, 0, 0);
            paymentInnerLayout.Controls.Add(PayButton, 0, 1);
            paymentInnerLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            paymentInnerLayout.Location = new System.Drawing.Point(6, 21);
            paymentInnerLayout.Margin = new System.Windows.Forms.Padding(0);
            paymentInnerLayout.Name = "paymentInnerLayout";
            paymentInnerLayout.RowCount = 2;
            paymentInnerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            paymentInnerLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            paymentInnerLayout.Size = new System.Drawing.Size(368, 118);
            paymentInnerLayout.TabIndex = 0;
            // 
            // paymentHintLabel
            // 
            paymentHintLabel.AutoSize = true;
            paymentHintLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            paymentHintLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            paymentHintLabel.Location = new System.Drawing.Point(2, 0);
            paymentHintLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 5);
            paymentHintLabel.MaximumSize = new System.Drawing.Size(362, 0);
            paymentHintLabel.Name = "paymentHintLabel";
            paymentHintLabel.Size = new System.Drawing.Size(362, 38);
            paymentHintLabel.TabIndex = 1;
            paymentHintLabel.Text = "- Оплата по QR-коду; \n- Автоматическая активация после оплаты.";
            // 
            // PayButton
            // 
            PayButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            PayButton.Location = new System.Drawing.Point(2, 43);
            PayButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            PayButton.MinimumSize = new System.Drawing.Size(110, 28);
            PayButton.Name = "PayButton";
            PayButton.Size = new System.Drawing.Size(364, 28);
            PayButton.TabIndex = 17;
            PayButton.TabStop = false;
            PayButton.Text = "Оплатить";
            PayButton.UseVisualStyleBackColor = true;
            PayButton.Click += PayButton_Click;
            // 
            // loadingOverlayPanel
            // 
            loadingOverlayPanel.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            loadingOverlayPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            loadingOverlayPanel.Location = new System.Drawing.Point(0, 0);
            loadingOverlayPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            loadingOverlayPanel.Name = "loadingOverlayPanel";
            loadingOverlayPanel.Size = new System.Drawing.Size(400, 319);
            loadingOverlayPanel.TabIndex = 1;
            loadingOverlayPanel.Visible = false;
            // 
            // LicenseForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(120F, 120F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(400, 319);
            Controls.Add(rootTableLayoutPanel);
            Controls.Add(loadingOverlayPanel);
            Font = new System.Drawing.Font("Segoe UI", 8F);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseForm";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Лицензия";
            FormClosing += LicenseForm_FormClosing;
            KeyDown += Form_KeyDown;
            rootTableLayoutPanel.ResumeLayout(false);
            rootTableLayoutPanel.PerformLayout();
            activationGroupBox.ResumeLayout(false);
            activationInnerLayout.ResumeLayout(false);
            activationInnerLayout.PerformLayout();
            paymentGroupBox.ResumeLayout(false);
            paymentInnerLayout.ResumeLayout(false);
            paymentInnerLayout.PerformLayout();
            ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel rootTableLayoutPanel;
        private System.Windows.Forms.GroupBox activationGroupBox;
        private System.Windows.Forms.TableLayoutPanel activationInnerLayout;
        private System.Windows.Forms.GroupBox paymentGroupBox;
        private System.Windows.Forms.TableLayoutPanel paymentInnerLayout;
        private System.Windows.Forms.Label paymentHintLabel;
        private System.Windows.Forms.Panel loadingOverlayPanel;
        private System.Windows.Forms.MaskedTextBox KeyTextBox;
        private System.Windows.Forms.Button ActivateButton; 
        private System.Windows.Forms.Button PayButton; 
        private System.Windows.Forms.Label days_lbl;
        private System.Windows.Forms.Label dateEnd_lbl;
        private System.Windows.Forms.Label dateStart_lbl;
        private System.Windows.Forms.Label actualState_lbl;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.LinkLabel link_lbl;
    }
}
