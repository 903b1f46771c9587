using Dratavo.DorriRo.Utility.Admin.Application.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using System;
using System.Globalization;

namespace Dratavo.DorriRo.Utility.Admin.Application.ViewModels
{
    /// <summary>
    /// This is the View Model for the shell.
    /// </summary>
    public class ShellViewModel : BaseViewModel
    {
        public string WindowTitle
        {
            get
            {
                return Resources.Title;
            }
        }

        public int NavigationPanelTabWidth
        {
            get
            {
                var spanishCulture = new CultureInfo("es-ES", false);
                if (CultureInfo.CurrentCulture.Equals(spanishCulture))
                {
                    // if the culture is spanish, the text will wrap in two liens under 200 pixels, so increase
                    // the size.
                    return 200;
                }
                return 195;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShellViewModel"/> class.
        /// </summary>
        public ShellViewModel()
        {
        }
    }
}
