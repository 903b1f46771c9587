#nullable enable
using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public class CallDataPk
{
    public Guid Id { get; set; }
}
