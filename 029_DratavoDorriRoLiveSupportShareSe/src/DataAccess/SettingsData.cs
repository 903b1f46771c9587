using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.Share.Settings.DataAccess
{
    /// <remarks/>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    public class SettingsData
    {
        /// <remarks/>
        public string Name { get; set; }

        /// <remarks/>
        public string Value { get; set; }
    }
}
