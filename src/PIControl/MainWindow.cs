using System;
using System.Windows.Forms;

namespace PIControl
{
    /// <summary>
    /// The program's data, which exists before any window.
    /// </summary>
    public class ProgramData
    {
        public bool ShowErrorMessages = true;
        public FeedBackControlInterface FeedBackInterface = new FeedBackControlInterface();
    }

    /// <summary>
    /// A property grid on the feedback interface, a switch for error messages and a status line.
    /// A timer polls the live quick start values about once a second.
    /// </summary>
    public class MainWindow : Form
    {
        private static ProgramData _data = new ProgramData();
        private static MainWindow _window;
        private PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill };
        private CheckBox _showerrors = new CheckBox { Text = "Show error messages", Dock = DockStyle.Top, Checked = true };
        private Label _statusline = new Label { Name = "StatusLine", Dock = DockStyle.Bottom, Height = 40 };
        private Timer _poll = new Timer { Interval = 1000 };

        public static ProgramData myData()
        {
            return _data;
        }

        public static void ConveyMessage(string message)
        {
            if (_window != null)
            {
                _window._statusline.Text = message;
            }
        }

        public MainWindow()
        {
            _window = this;
            Text = "PIControl";
            Width = 480;
            Height = 640;
            Controls.Add(_grid);
            Controls.Add(_showerrors);
            Controls.Add(_statusline);
            _showerrors.CheckedChanged += (sender, e) => myData().ShowErrorMessages = _showerrors.Checked;
            // Mono's grid does not follow PropertyChanged by itself.
            myData().FeedBackInterface.PropertyChanged += (sender, e) => _grid.Refresh();
            _grid.SelectedObject = myData().FeedBackInterface;
            _poll.Tick += (sender, e) => Poll();
            _poll.Start();
        }

        private void Poll()
        {
            try
            {
                myData().FeedBackInterface.QueryChangeables();
            }
            catch (NotImplementedException err)
            {
                if (myData().ShowErrorMessages) { ConveyMessage(err.Message); }
            }
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainWindow());
        }
    }
}
