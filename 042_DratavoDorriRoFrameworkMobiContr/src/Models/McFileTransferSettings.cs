/*
 * File-transfer settings: a list of path roots, each with its own credentials, plus a notification
 * interval in milliseconds.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    public class McFileTransferSettings
    {
        /// <summary>
        /// Starts empty, so roots can be added without a null check unless the setter assigns null.
        /// </summary>
        public List<McFileTransferRoot> Roots { get; set; } = new List<McFileTransferRoot>();

        public int NotificationIntervalMs
        {
            get;
            set;
        }
    }

    public class McFileTransferRoot
    {
        public string Path
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }
    }
}
