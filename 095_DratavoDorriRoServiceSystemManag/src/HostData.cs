namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public class HostData
    {
        public int Id { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public int CommPort { get; set; }
        public string Path { get; set; }
        public string Transport { get; set; }
        public System.Nullable<System.DateTime> LastStartupDate { get; set; }
        public System.Nullable<System.DateTime> LastPingDate { get; set; }
        public System.Guid HostPublicId { get; set; }
        public bool OverrideValraNixUrl { get; set; }
        public int Status { get; set; }
    }
}
