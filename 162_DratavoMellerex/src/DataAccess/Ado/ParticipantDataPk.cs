namespace Dratavo.Mellerex.DataAccess.Ado;

[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
public class ParticipantDataPk
{
	public System.Guid Id
	{
		get;
		set;
	}
}
