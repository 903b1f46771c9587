#nullable enable
using System;
using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

[GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
public class CallProfileData
{
    public Guid Id { get; set; }

    public String? Name { get; set; }

    public Boolean? SilentInvite { get; set; }

    public Boolean? InitOnRoomCreation { get; set; }

    public Int32? CallType { get; set; }
}
