using System;

namespace SharedClasses.Social
{
    public delegate void SocialHelperCompleted_EventHandler(object sender, SocialHelperCompleted_EventArgs e);

    /// <summary>
    /// How a share or follow on a network ended.
    /// </summary>
    public class SocialHelperCompleted_EventArgs : EventArgs
    {
        public SocialHelperBase.SocialNetworkType network;
        public bool success;
    }
}
