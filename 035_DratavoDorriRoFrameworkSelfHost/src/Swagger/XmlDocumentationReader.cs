namespace Dratavo.DorriRo.Framework.SelfHost.Swagger
{
    /// <summary>
    /// Reader of the XML documentation files of the services' assemblies; the program registers one
    /// for the whole process.
    /// </summary>
    public class XmlDocumentationReader
    {
    }
}
