using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using TorroVik.Args;

namespace TorroVik.Consumer
{
    /// <summary>
    /// Represents a log appender capable of hooking into an existing applications event queue.
    /// The appender requires the <see cref="Control"/> to pass events and they must be consumed on the application level.
    /// </summary>
    [Guid("F3640CBA-38EB-4911-AB12-65B294465445")]
    public class FormLogConsumer : AbstractLogComsumer
    {
        #region Constants and Fields
        /// <summary>
        /// Callback event for every log item received through by the appender.
        /// </summary>
        public event OnLoggerMessageCallback LoggerMessageHandler;

        /// <summary>
        /// Reference to the <see cref="Control"/>.
        /// </summary>
        private readonly ISynchronizeInvoke mFormControl;

        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Default constructor that takes the <see cref="Control"/> to pass events to.
        /// </summary>
        /// <param name="control"><see cref="Control"/> to hook into.</param>
        /// <param name="handler">Callback to be called when receiving events.</param>
        public FormLogConsumer(ISynchronizeInvoke control, OnLoggerMessageCallback handler = null)
        {
            mFormControl = control;
            if (handler != null) { LoggerMessageHandler += handler; }
        }
        public void Register()
        {
            LoggerImpl.Instance().RegisterLogger(this);
        }
        public void UnRegister()
        {
            LoggerImpl.Instance().UnRegisterLogger(this);
        }
        #endregion
        public override void Dispose()
        {
            UnRegister();
        }
        public override LoggerConsumerType GetLoggerType()
        {
            return LoggerConsumerType.Hook;
        }
        #region Callback
        public delegate void OnLoggerMessageCallback(LogMessage msg);
        #endregion
        /// <summary>
        /// Each message is copied to a local variable first, so a handler unsubscribing on another
        /// thread cannot cause a null call between the check and the invoke.
        /// </summary>
        public override void Write(LogMessage args)
        {
            OnLoggerMessageCallback onLoggerMessageHandler = LoggerMessageHandler;
            if (onLoggerMessageHandler == null) return;
            // Without a control, or when already on the control's thread, handlers run
            // synchronously on the logging thread.
            if (mFormControl != null && mFormControl.InvokeRequired)
            {
                // BeginInvoke returns at once, so logging never waits for the UI thread to process
                // the message.
                mFormControl.BeginInvoke(onLoggerMessageHandler, new object[] { args });
            }
            else
            {
                onLoggerMessageHandler(args);
            }
        }
    }
}
