namespace TorroVik
{
    #region >>>>>>>> Consumers >>>>>>>>>
    namespace Consumer
    {
        /// <summary>
        /// 日志信息回调到订户
        /// </summary>
        public interface ILoggerMessageConsumerCallback
        {
            /// <summary>
            /// 写入单个日志
            /// </summary>
            /// <param name="args"></param>
            void NotifyLoggerMessageCallback(Args.LogMessage msg);

        }// end interface
    }
    #endregion >>>



}
