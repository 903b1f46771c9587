/*
 * Enrollment failure whose message embeds the given file name, raised for a missing pdb file.
 */
namespace Domain.Errors;

public sealed record PdbFileNotFoundError : MobiControlEnrollmentError
{
    public PdbFileNotFoundError(string file) : base($"Pdb file: {file} not found!")
    {
    }
}
