namespace Dratavo.Mellerex.DataAccess.Ado;

[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
public class ParticipantData
{
	public System.Guid Id
	{
		get;
		set;
	}



	public System.Nullable<int> Type
	{
		get;
		set;
	}

	public string ExternalId
	{
		get;
		set;
	}

	public string DisplayName
	{
		get;
		set;
	}
}
