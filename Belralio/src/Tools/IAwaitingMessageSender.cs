namespace Belralio.Tools {


        /// <summary>
        /// Defines a message that is sent to a queue
        /// but is awaiting a result.
        /// </summary>
        public interface IAwaitingMessageSender {

            /// <summary>
            /// Implementers set this while a queued message has no result yet and clear it once the
            /// result arrives.
            /// </summary>
            bool IsAwaitingMessageResult {
                get;
                set;
            }
    
        }


}
