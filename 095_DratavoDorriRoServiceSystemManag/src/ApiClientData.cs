namespace Dratavo.DorriRo.Service.SystemManagement.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public class ApiClientData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public System.Nullable<System.Guid> CreationUserId { get; set; }
        public string RedirectUri { get; set; }
        public bool IsDefault { get; set; }
        public bool RequireClientSecret { get; set; }
        public int AllowedGrantTypes { get; set; }
    }
}
