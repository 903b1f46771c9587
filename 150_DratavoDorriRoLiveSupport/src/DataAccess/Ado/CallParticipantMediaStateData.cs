#nullable enable
using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("NG Code Generator", "1.0")]
public class CallParticipantMediaStateData
{
    public Guid CallId { get; set; }

    public Guid ConnectionId { get; set; }

    public String? MediaState { get; set; }
}
