#region



#endregion

namespace Dratavo.DorriRo.Framework.SelfHost.Database.Interface {
   [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1121:UseBuiltInTypeAlias", Justification = "Reviewed.")]
   [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
   public class ServiceHostData {

      #region Properties

      public int ServiceHostId { get; set; }

      public int HostId { get; set; }

      public string ServiceName { get; set; }

      public bool IsMaster { get; set; }

      #endregion
   }
}
