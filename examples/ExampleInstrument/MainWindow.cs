using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.Physics;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.UIAdapters;

namespace ExampleInstrument
{
    /// <summary>
    /// The example's main window: the title in a text box, the frequency in a numeric box (Up and Down
    /// step it), the title and the output state in a property grid, a lock for the title and output,
    /// and a button that asks the physics server for the wavelength of the frequency. InstrumentApplication adds the status bar.
    /// </summary>
    public class MainWindow : Form
    {
        readonly TextBox m_title = new TextBox();
        readonly TextBox m_frequency = new TextBox();
        readonly CheckBox m_locked = new CheckBox();
        readonly PropertyGrid m_grid = new PropertyGrid();
        readonly Button m_wavelength = new Button();

        public MainWindow()
        {
            Text = "Example instrument";
            ClientSize = new Size(360, 330);
            m_title.SetBounds(10, 10, 200, 20);
            m_frequency.SetBounds(10, 40, 200, 20);
            m_locked.SetBounds(220, 10, 130, 20);
            m_locked.Text = "Lock";
            m_wavelength.SetBounds(220, 40, 130, 22);
            m_wavelength.Text = "Wavelength";
            m_grid.SetBounds(10, 70, 340, 220);
            Controls.AddRange(new Control[] { m_title, m_frequency, m_locked, m_wavelength, m_grid });
            Load += new EventHandler(MainWindow_Load);
        }

        void MainWindow_Load(object sender, EventArgs e)
        {
            GuiSessionId session = InstrumentApplication.GuiSessionId;
            StringParameter title = new StringParameter(Instrument.Title, session, Instrument.Locked);
            new SimpleBridge(title, m_title, null, null);
            NumericParameter frequency = new NumericParameter(Instrument.Frequency, session);
            new NumericTextBoxBridge(frequency, m_frequency, null, null);

            Collection<FeaturePropertyDescriptor> properties = new Collection<FeaturePropertyDescriptor>();
            properties.Add(new StringPropertyDescriptor("Title", "Display", "The title on the display", title, null, null, null));
            EnumParameter output = new EnumParameter(Instrument.Output, session, Instrument.Locked);
            properties.Add(new EnumPropertyDescriptor("Output", "Source", "The output state", output, null, null, null));
            m_grid.SelectedObject = new FeatureTypeDescriptor(properties);
            // The grid shows a value again once it is drawn again, so it is redrawn when a value changes.
            EventHandler refresh = delegate { m_grid.BeginInvoke(new MethodInvoker(m_grid.Refresh)); };
            title.ParameterChanged += refresh;
            output.ParameterChanged += refresh;

            m_locked.CheckedChanged += delegate { Instrument.Locked.Disabled = m_locked.Checked; };
            m_wavelength.Click += delegate
            {
                ValueResponseRequest value = frequency.CreateValueResponseRequest();
                QueryUIAction.Empty.Execute(session, new ResponseRequest[] { value });
                WavelengthRequest request = new WavelengthRequest((double)value.Response);
                request.CompletedEvent += delegate (object s, PhysicsWorkerCompletedEventArgs done)
                {
                    BeginInvoke(new MethodInvoker(delegate { m_wavelength.Text = string.Format("{0:G4} m", done.Result); }));
                };
                request.ProcessAsync();
            };
        }
    }
}
