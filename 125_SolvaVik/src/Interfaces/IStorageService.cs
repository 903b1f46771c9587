/*
 * Contract for saving and loading JSON state strings by key.
 */
using System.Threading.Tasks;

namespace SolvaVik.Interfaces
{
    public interface IStorageService
    {
        Task SaveState(string key, string json);
        Task<string> LoadState(string key);
    }
}
