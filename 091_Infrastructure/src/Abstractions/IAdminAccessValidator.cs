/*
 * Declares a parameterless asynchronous check that answers whether admin access is granted.
 */
using System.Threading.Tasks;

namespace Infrastructure.Abstractions;

public interface IAdminAccessValidator
{
    /// <summary>
    /// No identity is passed, so each implementation decides whose access it checks.
    /// </summary>
    Task<bool> IsAdmin();
}
