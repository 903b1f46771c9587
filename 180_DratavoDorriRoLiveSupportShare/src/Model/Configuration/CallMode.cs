namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    /// <summary>
    /// VideoCall is zero, so an unset mode reads as a video call.
    /// </summary>
    public enum CallMode
    {
        /// <summary>
        /// Supports video transmission on supported device
        /// </summary>
        VideoCall,
        VoiceCall,
        FullBuddy,
        OneToMany,
        SingleCaller
    }
}
