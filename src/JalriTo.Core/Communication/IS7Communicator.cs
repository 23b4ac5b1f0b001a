/*
 * Declares two PLC contracts: a blocking one that S7Communicator and ModbusCommunicator implement
 * and CommunicatorFactory returns, and an async variant covering connect, disconnect and
 * single-tag reads and writes.
 */
using JalriTo.Core.Models;

namespace JalriTo.Core.Communication;

public interface IPlcCommunicator
{
    bool IsConnected { get; }
    void Connect();
    void Disconnect();
    object? Read(string address);
    void Write(string address, object? value);
    Dictionary<string, object?> ReadMultiple(List<string> addresses);
}

public interface IS7Communicator
{
    bool IsConnected { get; }
    Task ConnectAsync();
    Task DisconnectAsync();
    Task<object?> ReadTagAsync(string address);
    Task WriteTagAsync(string address, object value);
}
