/*
 * Immutable record holding whether a client is active and whether it is connected.
 */
namespace SolvaVik.Models;

public record ClientState(bool IsActive, bool IsConnected);
