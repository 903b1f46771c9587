/*
 * Checks a password entered in the UI against the stored hash of each configured login profile. On
 * the first match, it stores session data built from that profile's config. ValidateLoginCommand
 * is then sent whether or not any profile matched.
 */
namespace Application.Core.PridaraBus;

using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using Microsoft.Extensions.Options;
using Options.ServerConfigs;
using XacBus;

// Command sent from the UI to validate the entered password.
// Handled by ValidatePasswordCommandHandler.
public record ValidatePasswordCommand(string Password) : IRequest;

internal class ValidatePasswordCommandHandler(
    ISender sender,
    IOptionsMonitor<AgentLoginConfig> agentLoginConfig,
    IKeyValueStore keyValueStore
) : IRequestHandler<ValidatePasswordCommand>
{
    /// <summary>
    /// These fixed bytes are appended after each profile's decoded salt.
    /// </summary>
    private static readonly byte[] SaltBytes = "<salt-placeholder>"u8.ToArray();

    public async Task Handle(ValidatePasswordCommand request, CancellationToken cancellationToken)
    {
        foreach (var profile in agentLoginConfig.CurrentValue.LoginProfile)
        {
            var fdConfig = profile.FdConfig;

            var decodedSalt = Convert.FromBase64String(fdConfig.Password.Salt);

            var combinedSalt = decodedSalt.Concat(SaltBytes).ToArray();

            // Uses a third of the configured iteration count and half of HI as the key length. For
            // example, Iteration 300000 and HI 64 give 100000 iterations and a 32-byte key.
            var derivedKey = Rfc2898DeriveBytes.Pbkdf2(
                password: Encoding.UTF8.GetBytes(request.Password),
                salt: combinedSalt,
                iterations: fdConfig.Password.Iteration / 3,
                hashAlgorithm: HashAlgorithmName.SHA256,
                outputLength: fdConfig.Password.HI / 2
            );
            var computedHash = Convert.ToBase64String(derivedKey);

            // Compares base64 strings. The first profile whose hash matches wins, and later
            // profiles are skipped.
            if (fdConfig.Password.Hash == computedHash)
            {
                // Overwrites the value under last_session_data with the matched profile's session
                // data.
                await keyValueStore.Set("last_session_data", JsonSerializer.Serialize(new SessionData(fdConfig)), cancellationToken);

                break;
            }
        }

        // Runs after the loop whether or not a hash matched.
        await sender.Send(new ValidateLoginCommand(), cancellationToken);
    }
}
