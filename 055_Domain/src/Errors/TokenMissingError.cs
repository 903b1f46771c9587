namespace Domain.Errors;

/// <summary>
/// Reported when the pdb.ini file lacks the DorriRo token.
/// </summary>
public sealed record TokenMissingError() : MobiControlEnrollmentError("DorriRo token not found in the pdb.ini file");
