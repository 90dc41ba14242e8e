/*
 * Lets a user pick a port name from the array given to the constructor, plus a baud rate and stop
 * bit from lists filled with StringTable text, and copies the choices into public fields when OK
 * is clicked. A caller shows the dialog, checks for DialogResult.OK, and only then reads
 * _portName, _boudRate and _stopBit.
 */
using Resources2;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RepairUSBTOCOM.Helper.Forms
{
  public class PortSelectionDialog : Form
  {
    /// <summary>
    /// These three fields are written only in OkButton_Click, so after Cancel or closing they keep
    /// null and zero.
    /// </summary>
    public string _portName;
    public int _boudRate;
    public int _stopBit;
    private IContainer components;
    private Label portNameLabel;
    private ComboBox portNameComboBox;
    private Label baudRateLabel;
    private ComboBox baudRateComboBox;
    private Label stopBitLabel;
    private ComboBox stopBitComboBox;
    private Button okButton;
    private Button cancelButton;

    /// <summary>
    /// The first listed port is preselected only when any exist; with none, the port name stays
    /// empty text.
    /// </summary>
    public PortSelectionDialog(string[] portNameArr)
    {
      this.components = null;
      this.InitializeComponent();
      this.portNameComboBox.Items.AddRange(portNameArr);
      if (this.portNameComboBox.Items.Count > 0)
        this.portNameComboBox.SelectedIndex = 0;
      // Index 4 is the default baud entry; this and the stop-bit index assume the lists filled in
      // InitializeComponent are long enough.
      this.baudRateComboBox.SelectedIndex = 4;
      this.stopBitComboBox.SelectedIndex = 0;
    }

    private void OkButton_Click(object sender, EventArgs e)
    {
      this._portName = this.portNameComboBox.Text;
      // int.Parse throws if the combo text is not a number, since both combos allow free typing.
      this._boudRate = int.Parse(this.baudRateComboBox.Text);
      this._stopBit = int.Parse(this.stopBitComboBox.Text);
      // A parse failure throws before this line, leaving _portName already set but DialogResult
      // unset.
      this.DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Cancel sets No rather than Cancel, so callers must test for OK.
    /// </summary>
    private void CancelButton_Click(object sender, EventArgs e) => this.DialogResult = DialogResult.No;

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.portNameLabel = new Label();
      this.portNameComboBox = new ComboBox();
      this.baudRateLabel = new Label();
      this.baudRateComboBox = new ComboBox();
      this.stopBitLabel = new Label();
      this.stopBitComboBox = new ComboBox();
      this.okButton = new Button();
      this.cancelButton = new Button();
      this.SuspendLayout();
      this.portNameLabel.AutoSize = true;
      this.portNameLabel.Location = new Point(28, 28);
      this.portNameLabel.Name = StringTable.GetString(582);
      this.portNameLabel.Size = new Size(107, 12);
      this.portNameLabel.TabIndex = 0;
      this.portNameLabel.Text = StringTable.GetString(2348);
      this.portNameComboBox.FormattingEnabled = true;
      this.portNameComboBox.Location = new Point(140, 24);
      this.portNameComboBox.Name = StringTable.GetString(2386);
      this.portNameComboBox.Size = new Size(121, 20);
      this.portNameComboBox.TabIndex = 1;
      this.baudRateLabel.AutoSize = true;
      this.baudRateLabel.Location = new Point(10, 77);
      this.baudRateLabel.Name = StringTable.GetString(1950);
      this.baudRateLabel.Size = new Size(125, 12);
      this.baudRateLabel.TabIndex = 2;
      this.baudRateLabel.Text = StringTable.GetString(2408);
      this.baudRateComboBox.FormattingEnabled = true;
      this.baudRateComboBox.Items.AddRange(new object[]
      {
        StringTable.GetString(2452),
        StringTable.GetString(2464),
        StringTable.GetString(2476),
        StringTable.GetString(2488),
        StringTable.GetString(2502),
        StringTable.GetString(2516),
        StringTable.GetString(2530),
        StringTable.GetString(2544),
        StringTable.GetString(2560),
        StringTable.GetString(2576),
        StringTable.GetString(2592)
      });
      this.baudRateComboBox.Location = new Point(140, 73);
      this.baudRateComboBox.Name = StringTable.GetString(2608);
      this.baudRateComboBox.Size = new Size(121, 20);
      this.baudRateComboBox.TabIndex = 3;
      this.stopBitLabel.AutoSize = true;
      this.stopBitLabel.Location = new Point(64, 128);
      this.stopBitLabel.Name = StringTable.GetString(2630);
      this.stopBitLabel.Size = new Size(71, 12);
      this.stopBitLabel.TabIndex = 6;
      this.stopBitLabel.Text = StringTable.GetString(2646);
      this.stopBitComboBox.FlatStyle = FlatStyle.System;
      this.stopBitComboBox.FormattingEnabled = true;
      this.stopBitComboBox.Items.AddRange(new object[]
      {
        StringTable.GetString(1140),
        StringTable.GetString(2672),
        StringTable.GetString(2682)
      });
      this.stopBitComboBox.Location = new Point(140, 124);
      this.stopBitComboBox.Name = StringTable.GetString(2688);
      this.stopBitComboBox.Size = new Size(121, 20);
      this.stopBitComboBox.TabIndex = 7;
      this.okButton.Location = new Point(36, 174);
      this.okButton.Name = StringTable.GetString(598);
      this.okButton.Size = new Size(75, 23);
      this.okButton.TabIndex = 8;
      this.okButton.Text = StringTable.GetString(2710);
      this.okButton.UseVisualStyleBackColor = true;
      this.okButton.Click += new EventHandler(this.OkButton_Click);
      this.cancelButton.Location = new Point(178, 174);
      this.cancelButton.Name = StringTable.GetString(2730);
      this.cancelButton.Size = new Size(75, 23);
      this.cancelButton.TabIndex = 9;
      this.cancelButton.Text = StringTable.GetString(2748);
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
      this.AutoScaleDimensions = new SizeF(6f, 12f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(280, 211);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.stopBitComboBox);
      this.Controls.Add(this.stopBitLabel);
      this.Controls.Add(this.baudRateComboBox);
      this.Controls.Add(this.baudRateLabel);
      this.Controls.Add(this.portNameComboBox);
      this.Controls.Add(this.portNameLabel);
      this.Name = StringTable.GetString(2768);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
