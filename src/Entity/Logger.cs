using System;
using System.Windows.Forms;
using HyperFractal.Controls;

namespace HyperFractal.Entity
{
    /// <summary>
    /// Process-wide singleton log; it writes nothing until SetLoggerControl supplies a control.
    /// </summary>
    public class Logger
    {
        private LoggerControl _loggerControl;
        private static Logger _instance = new Logger();

        // Properties
        public static Logger I { get { return _instance; } }

        private Logger() { }
        
        public void SetLoggerControl(LoggerControl control)
        {
            _loggerControl = control;
        }

        /// <summary>
        /// Long time format with two trailing spaces to separate it from the message.
        /// </summary>
        private string TimeNow { get { return DateTime.Now.ToLongTimeString() + "  "; } }
        
        /// <summary>
        /// Appends with no line break; the text goes onto the UI thread through BeginInvoke, so
        /// callers on any thread return at once.
        /// </summary>
        public void Write(string text)
        {
            try
            {
                if (_loggerControl == null)
                    return;
                // BeginInvoke throws if the control's handle is not yet created or is disposed;
                // the empty catch drops that message instead. The time is taken here, when the
                // message is logged, not when the UI thread appends it.
                string time = TimeNow;
                _loggerControl.BeginInvoke((MethodInvoker) (() =>
                    {
                        var b = _loggerControl.LoggerTextBox;
                        // Replacing Text on every append copies the whole log, so each write costs
                        // more as the log grows.
                        b.Text += time + text;
                    }));
            }
            catch
            {}
        }
        public void WriteLine(string text)
        {
            try
            {
                if (_loggerControl == null)
                    return;
                string time = TimeNow;
                _loggerControl.BeginInvoke((MethodInvoker) (() =>
                    {
                        var b = _loggerControl.LoggerTextBox;
                        b.Text += time + text + Environment.NewLine;
                    }));
            }
            catch
            {}
        }
        public void WriteDivider()
        {
            try
            {
                if (_loggerControl == null)
                    return;
                _loggerControl.BeginInvoke((MethodInvoker) (() =>
                    {
                        var b = _loggerControl.LoggerTextBox;
                        b.Text += "--------------------------------" + Environment.NewLine;
                    }));
            }
            catch
            {}
        }

        public void Clear()
        {
            try
            {
                if (_loggerControl == null)
                    return;
                _loggerControl.BeginInvoke((MethodInvoker) (() => _loggerControl.LoggerTextBox.Clear()));
            }
            catch
            {}
        }
    }
}
