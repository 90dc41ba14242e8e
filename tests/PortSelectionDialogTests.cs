/*
 * Drives the port dialog's buttons directly and checks the values and DialogResult each one leaves
 * behind.
 */
using System.Windows.Forms;
using RepairUSBTOCOM.Helper.Forms;
using Xunit;

namespace Tests
{
    public class PortSelectionDialogTests
    {
        [Fact]
        public void OkHandsBackTypedValuesAndCancelAnswersNo()
        {
            using (PortSelectionDialog dialog = new PortSelectionDialog(new[] { "/dev/ttyS3", "/dev/ttyS4" }))
            {
                ((ComboBox)MainTests.Private(dialog, "baudRateComboBox")).Text = "115200";
                ((ComboBox)MainTests.Private(dialog, "stopBitComboBox")).Text = "2";
                // A null sender and null args are enough for this call.
                MainTests.Private(dialog, "OkButton_Click", null, null);
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                // No port was picked, so the first given port is taken; the typed baud rate and
                // stop bits come back as numbers.
                Assert.Equal("/dev/ttyS3", dialog._portName);
                Assert.Equal(115200, dialog._boudRate);
                Assert.Equal(2, dialog._stopBit);

                MainTests.Private(dialog, "CancelButton_Click", null, null);
                // Cancel answers DialogResult.No, not Cancel.
                Assert.Equal(DialogResult.No, dialog.DialogResult);
            }
        }
    }
}
