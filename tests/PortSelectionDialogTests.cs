using System.Reflection;
using System.Windows.Forms;
using RepairUSBTOCOM.Helper.Forms;
using Xunit;

namespace Tests
{
    public class PortSelectionDialogTests
    {
        static object Private(object target, string name)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo field = target.GetType().GetField(name, flags);
            return field != null ? field.GetValue(target) : target.GetType().GetMethod(name, flags).Invoke(target, new object[] { null, null });
        }

        [Fact]
        public void OkHandsBackTypedValuesAndCancelAnswersNo()
        {
            using (PortSelectionDialog dialog = new PortSelectionDialog(new[] { "/dev/ttyS3", "/dev/ttyS4" }))
            {
                ((ComboBox)Private(dialog, "baudRateComboBox")).Text = "115200";
                ((ComboBox)Private(dialog, "stopBitComboBox")).Text = "2";
                Private(dialog, "OkButton_Click");
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                Assert.Equal("/dev/ttyS3", dialog._portName);
                Assert.Equal(115200, dialog._boudRate);
                Assert.Equal(2, dialog._stopBit);

                Private(dialog, "CancelButton_Click");
                Assert.Equal(DialogResult.No, dialog.DialogResult);
            }
        }
    }
}
