/*
 * Drives numeric, string and enum parameters through the control bridges and property descriptors,
 * and checks how the status system reports errors. Each test builds a session with Gui() and binds
 * a parameter to a text box or a property grid. It then plays focus loss or key presses through
 * the controls' protected handlers, reached by reflection. Errors published on the session land in
 * the component's queue, and each added entry replaces the status bar text, which the tests read
 * back.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.Cdf.Api.UI;
using Agilent.Cdf.Api.UI.Gui;
using Agilent.Cdf.Api.UI.UIAdapters;
using Xunit;

namespace Agilent.Cdf.Api.Tests
{
    public class GuiTests
    {
        enum Mode
        {
            [ScpiName("NORMal")] Normal,
            [ScpiName("FAST")] Fast
        }

        /// <summary>
        /// A status number outside the SCPI set; the last test gives it a bit action so that
        /// publishing it raises BitPublished.
        /// </summary>
        enum InstrumentStatus { Overload = 1000 }

        /// <summary>A GUI session as GuiStatusSystemComponent sets it up, with its status bar.</summary>
        static GuiStatusSystemComponent Gui()
        {
            // Parameters take the screen's culture; the invariant one would mean SCPI entry ("M" = milli).
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            GuiStatusSystemComponent component = new GuiStatusSystemComponent();
            component.StatusBar = new StatusBar();
            // The component's queue handler does nothing while ParentControl is null, so the
            // status bar itself is made the parent to let added entries set its text.
            component.ParentControl = component.StatusBar;
            // Creates the status system, the session and the queue, and subscribes to the queue's
            // changes; the tests then reach these through GuiSessionId and GuiErrorQueue.
            component.InitializeStatusSystem("gui", true);
            return component;
        }

        /// <summary>Focus leaves the control: Validating, then Validated unless cancelled. Returns whether it was cancelled.</summary>
        static bool Leave(Control control)
        {
            // Cancel starts false; a handler that rejects the text sets it, and OnValidated is
            // then skipped.
            CancelEventArgs e = new CancelEventArgs();
            Raise(control, "OnValidating", e);
            if (!e.Cancel)
                Raise(control, "OnValidated", EventArgs.Empty);
            return e.Cancel;
        }

        static void Raise(Control control, string method, EventArgs e)
        {
            // These On methods are protected, so reflection is used to raise Validating, Validated
            // and KeyDown from outside the control.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        static FrequencyDataElement Frequency()
        {
            // Starts at 1e6 within limits of 1e3 to 1e9; the step provider below moves it by 1e6
            // for each up or down key.
            FrequencyDataElement frequency = new FrequencyDataElement(1e6, new FixedAccuracy(0), 1e3, 1e9);
            frequency.StepProvider = new LinearSequenceProvider(1e6);
            return frequency;
        }

        [Fact]
        public void TypedValueIsSetClippedComesBackClippedAndABadValueKeepsTheFocus()
        {
            GuiStatusSystemComponent gui = Gui();
            FrequencyDataElement frequency = Frequency();
            TextBox box = new TextBox();
            new NumericTextBoxBridge(new NumericParameter(frequency, gui.GuiSessionId), box, null, null);
            // The box is filled from the parameter as soon as the bridge is built.
            Assert.Equal(1e6, double.Parse(box.Text, CultureInfo.InvariantCulture));

            box.Text = "2 MHz";
            Assert.False(Leave(box));
            // "2 MHz" is parsed together with its unit into 2e6.
            Assert.Equal(2e6, (double)frequency.Value);

            box.Text = "5 GHz";
            Assert.False(Leave(box));
            // 5e9 is above the 1e9 limit, so the value is clipped, the box shows the clipped value
            // and an entry beginning with -222 reaches the status bar.
            Assert.Equal(1e9, (double)frequency.Value);
            Assert.Equal(1e9, double.Parse(box.Text, CultureInfo.InvariantCulture));
            Assert.StartsWith("-222", gui.StatusBar.Text);

            box.Text = "five";
            // Text that does not parse cancels validation, so the focus stays in the box and the
            // value is unchanged.
            Assert.True(Leave(box));
            Assert.Equal(1e9, (double)frequency.Value);
            // The queue now holds two entries: the clipping one and one for the bad text, whose
            // text has replaced the earlier one in the status bar.
            Assert.Equal(2, gui.GuiErrorQueue.Count);
            Assert.DoesNotContain("-222", gui.StatusBar.Text);
        }

        [Fact]
        public void UpAndDownStepAndTheLimitsAndDefaultAreSet()
        {
            GuiStatusSystemComponent gui = Gui();
            FrequencyDataElement frequency = Frequency();
            TextBox box = new TextBox();
            NumericTextBoxBridge bridge = new NumericTextBoxBridge(new NumericParameter(frequency, gui.GuiSessionId), box, null, null);

            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Up));
            // 1e6 + 1e6 = 2e6.
            Assert.Equal(2e6, (double)frequency.Value);
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Down));
            // The two steps go from 2e6 to 1e6 and then to 0, below the lower limit, which the
            // test expects clipped to 1e3.
            Assert.Equal(1e3, (double)frequency.Value);
            Assert.True(bridge.SetToMax());
            Assert.Equal(1e9, (double)frequency.Value);
            Assert.Equal(1e9, double.Parse(box.Text, CultureInfo.InvariantCulture));
            Assert.True(bridge.SetToMin());
            Assert.Equal(1e3, (double)frequency.Value);
            Assert.True(bridge.SetToDefault());
            // The default is the 1e6 the element was created with.
            Assert.Equal(1e6, (double)frequency.Value);
        }

        [Fact]
        public void PropertyGridShowsAndSetsValuesAndGreysOutADisabledParameter()
        {
            GuiStatusSystemComponent gui = Gui();
            StringDataElement title = new StringDataElement("scope");
            EnumDataElement mode = new EnumDataElement(Mode.Normal);
            DisableGroup locked = new DisableGroup("locked");
            Collection<FeaturePropertyDescriptor> descriptors = new Collection<FeaturePropertyDescriptor>();
            descriptors.Add(new StringPropertyDescriptor("Title", "Display", "The title", new StringParameter(title, gui.GuiSessionId), null, null, null));
            descriptors.Add(new EnumPropertyDescriptor("Mode", "Sweep", "The sweep mode", new EnumParameter(mode, gui.GuiSessionId, locked), null, null, null));
            PropertyGrid grid = new PropertyGrid();
            grid.SelectedObject = new FeatureTypeDescriptor(descriptors);

            // The grid reads its properties through the type descriptor, so the test reads the
            // same descriptors; GetValue and SetValue are given no component.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(grid.SelectedObject);
            Assert.Equal("scope", properties["Title"].GetValue(null));
            Assert.Equal("Sweep", properties["Mode"].Category);
            properties["Title"].SetValue(null, "meter");
            Assert.Equal("meter", (string)title.Value);
            Assert.Equal("meter", properties["Title"].GetValue(null));
            properties["Mode"].SetValue(null, Mode.Fast);
            Assert.Equal(Mode.Fast, mode.Value);

            Assert.False(properties["Mode"].IsReadOnly);
            locked.Disabled = true;
            // Only the Mode parameter belongs to the group, so disabling the group makes Mode
            // read-only and leaves Title editable.
            Assert.True(properties["Mode"].IsReadOnly);
            Assert.False(properties["Title"].IsReadOnly);
        }

        [Fact]
        public void ADisabledGroupDisablesTheBoundControl()
        {
            GuiStatusSystemComponent gui = Gui();
            DisableGroup locked = new DisableGroup("locked");
            TextBox box = new TextBox();
            new SimpleBridge(new StringParameter(new StringDataElement("scope"), gui.GuiSessionId, locked), box, null, null);
            Assert.Equal("scope", box.Text);
            Assert.True(box.Enabled);
            locked.Disabled = true;
            // The box's Enabled follows the group in both directions.
            Assert.False(box.Enabled);
            locked.Disabled = false;
            Assert.True(box.Enabled);
        }

        [Fact]
        public void PublishedErrorsShowInTheStatusBarAndBitActionsRaiseBitPublished()
        {
            GuiStatusSystemComponent gui = Gui();
            gui.GuiSessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.HardwareMissing);
            // The status bar shows the queue entry's text, with the number before the message.
            Assert.Equal("-241, Hardware missing", gui.StatusBar.Text);

            BitPublishedEventArgs published = null;
            gui.GuiStatusSystem.BitPublished += (sender, e) => published = e;
            // Links the custom number to a Set action, so publishing it raises BitPublished
            // carrying both.
            gui.GuiStatusSystem.DefineBitAction(InstrumentStatus.Overload, BitAction.Set);
            gui.GuiSessionId.Publish(StatusSeverity.Warning, InstrumentStatus.Overload);

            Assert.Equal(InstrumentStatus.Overload, published.StatusNumber);
            Assert.Equal(BitAction.Set, published.BitAction);
            // The queue still holds one entry after both publishes.
            Assert.Equal(1, gui.GuiErrorQueue.Count);

            // A queue attached to another copies what is added to it, not what leaves it.
            GuiErrorQueue copy = new GuiErrorQueue();
            // Enqueue matches the QueueChanged handler signature, so it can be subscribed
            // directly.
            gui.GuiErrorQueue.QueueChanged += copy.Enqueue;
            gui.GuiSessionId.Publish(StatusSeverity.Error, ScpiStatusNumber.HardwareMissing);
            gui.GuiErrorQueue.Dequeue();
            gui.GuiErrorQueue.Clear();
            Assert.Equal(1, copy.Count);
        }
    }
}
