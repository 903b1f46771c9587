namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

public enum ChangeCertificateMode
{
    None,
    ImportFromFile,
    SelectFromLocalStore,
    GenerateNew
}
