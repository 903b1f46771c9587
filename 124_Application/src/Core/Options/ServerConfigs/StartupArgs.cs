namespace Application.Core.Options.ServerConfigs;

using System.Diagnostics.CodeAnalysis;
using System.IO;

using Microsoft.Extensions.Configuration;

/// <summary>Startup arguments provided to the application.</summary>
public record StartupArgs
{
    /// <summary>Configuration name.</summary>
    public const string NAME = "AgentArgs";

    /// <summary>Gets or sets first PDB file.</summary>
    [ConfigurationKeyName("Pdb0")]
    public required string Pdb0 { get; set; }

    /// <summary>Gets or sets second PDB file.</summary>
    [ConfigurationKeyName("Pdb1")]
    public required string Pdb1 { get; set; }

    /// <summary>Gets existing PDB location.</summary>
    public string Pdb
    {
        // Evaluated on every read, so the result follows the current file system; Pdb0 takes
        // precedence when both files exist.
        get
        {
            if (File.Exists(Pdb0))
            {
                return Pdb0;
            }
            if (File.Exists(Pdb1))
            {
                return Pdb1;
            }
            // An empty string, not null, means neither location exists; callers should test for
            // empty.
            return "";
        }
    }
}
