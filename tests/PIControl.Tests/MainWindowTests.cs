/*
 * Builds the real window against the device and checks that the grid shows the shared ProgramData
 * interface and reads 007D as 12.5. It then expects that, with no device, reads give -1 and the
 * status line carries the error only while ShowErrorMessages is on.
 */
using System.Linq;
using System.Windows.Forms;
using PIControl;
using Xunit;

public class MainWindowTests
{
    [Fact]
    public void WindowShowsTheDeviceValuesAndConveysADeviceError()
    {
        Device.Use();
        Device.Send("W 16 007D");
        using (MainWindow window = new MainWindow())
        {
            PropertyGrid grid = window.Controls.OfType<PropertyGrid>().Single();
            Assert.Same(MainWindow.myData().FeedBackInterface, grid.SelectedObject);
            Assert.Equal(12.5, MainWindow.myData().FeedBackInterface.FeedBackControlPowerLowLimit);
            Control statusline = window.Controls.Find("StatusLine", true).Single();
            Assert.Equal("", statusline.Text);

            Device.UseNone();
            MainWindow.myData().ShowErrorMessages = false;
            // ProgramData is static, so this flag reaches the same interface the grid shows.
            Assert.Equal(-1, MainWindow.myData().FeedBackInterface.FeedBackControlPowerLowLimit);
            Assert.Equal("", statusline.Text);
            MainWindow.myData().ShowErrorMessages = true;
            Assert.Equal(-1, MainWindow.myData().FeedBackInterface.FeedBackControlCurrentHighLimit);
            Assert.Contains("does not answer", statusline.Text);
        }
    }
}
