/*
 * Delivers each log message to a callback object supplied at construction, and attaches to or
 * detaches from the logger singleton through Register, UnRegister and Dispose. When the callback
 * object is also an ISynchronizeInvoke that needs a thread switch, delivery is queued to that
 * object's thread; otherwise the callback runs on the writing thread.
 */
using System;

namespace TorroVik.Consumer
{
    public class CustomHookLogConsumer : AbstractLogComsumer
    {
        private readonly ILoggerMessageConsumerCallback mCallbackListener;

        public CustomHookLogConsumer(ILoggerMessageConsumerCallback callback)
        {
            // Null is refused here, so Write can call the callback without checking it.
            if (callback == null) { throw new ArgumentNullException("ILoggerMessageConsumerCallback can't be null"); }
            mCallbackListener = callback;
        }
        public void Register()
        {
            LoggerImpl.Instance().RegisterLogger(this);
        }
        public void UnRegister()
        {
            LoggerImpl.Instance().UnRegisterLogger(this);
        }
        public override void Dispose()
        {
            UnRegister();
        }
        public override LoggerConsumerType GetLoggerType()
        {
            return LoggerConsumerType.Hook;
        }

        public override void Write(Args.LogMessage args)
        {
            System.ComponentModel.ISynchronizeInvoke invoker = mCallbackListener as System.ComponentModel.ISynchronizeInvoke;
            if (invoker != null && invoker.InvokeRequired)
            {
                // BeginInvoke queues the call and returns without waiting, so the logging thread
                // carries on at once.
                invoker.BeginInvoke(new FormLogConsumer.OnLoggerMessageCallback(mCallbackListener.NotifyLoggerMessageCallback), new object[] { args });
            }
            else
            {
                mCallbackListener.NotifyLoggerMessageCallback(args);
            }
        }
    }
}
