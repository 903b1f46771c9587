using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallCancelMessage : CallMessage, ICancelMessage
    {
        /// <summary>
        /// # DO NOT EDIT # 
        /// This is Part of the original design in the expectation of supporting multiple calls simultaneously.
        /// </summary>
        public int TransactionId { get; set; }
    }
}
