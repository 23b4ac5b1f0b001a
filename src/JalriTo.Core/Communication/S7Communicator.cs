/*
 * Talks to a Siemens S7 PLC through S7.Net, using the CPU type, IP, rack and slot from the config.
 * Connect creates and opens a fresh Plc each time. IsConnected follows that object and turns false
 * once Disconnect sets it to null. Read and Write check the address text against a pattern before
 * handing it to S7.Net. ReadMultiple reads in batches and falls back to single reads.
 */
using System.Text.RegularExpressions;
using S7.Net;
using S7.Net.Types;
using JalriTo.Core.Models;

namespace JalriTo.Core.Communication;

public class S7Communicator : IPlcCommunicator
{
    private readonly PlcDeviceConfig _config;
    private Plc? _plc;

    public S7Communicator(PlcDeviceConfig config)
    {
        _config = config;
    }

    public bool IsConnected => _plc?.IsConnected ?? false;

    public void Connect()
    {
        _plc = new Plc(_config.S7CpuType, _config.S7IpAddress, _config.S7Rack, _config.S7Slot);
        _plc.Open();
    }

    public void Disconnect()
    {
        try
        {
            if (_plc?.IsConnected == true)
            {
                _plc.Close();
            }
        }
        catch
        {
        }
        _plc = null;
    }

    /// <summary>
    /// Case-insensitive. It accepts I/Q/M areas with an optional B/W/D width and bit, DB addresses
    /// with DBX/DBB/DBW/DBD, and timers or counters, such as MW10, DB1.DBX0.0 and T0.
    /// </summary>
    private static readonly Regex ValidAddressPattern = new(@"^(?:[IQM][BWD]?\d+(\.\d+)?|DB\d+\.(DBX|DBB|DBW|DBD)\d+(\.\d+)?|[TC]\d+)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static void ValidateAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
            throw new FormatException("Endereço S7 vazio.");
        if (!ValidAddressPattern.IsMatch(address.Trim()))
            throw new FormatException($"Endereço S7 \"{address}\" não reconhecido — formatos aceitos: I/Q/M (ex.: M0.7, MW10, MD20), DB (ex.: DB1.DBX0.0, DB1.DBW10), T (temporizador, ex.: T0) ou C (contador, ex.: C0).");
    }

    public object? Read(string address)
    {
        if (_plc is null) throw new InvalidOperationException("Dispositivo S7 não conectado.");
        ValidateAddress(address);
        return _plc.Read(address);
    }

    public void Write(string address, object? value)
    {
        if (_plc is null) throw new InvalidOperationException("Dispositivo S7 não conectado.");
        ValidateAddress(address);
        _plc.Write(address, value);
    }

    /// <summary>Número máximo de itens lidos por lote em ReadMultipleVars.</summary>
    private const int MaxBatchReadItems = 15;

    public Dictionary<string, object?> ReadMultiple(List<string> addresses)
    {
        var results = new Dictionary<string, object?>();
        // Unlike Read, a missing or closed connection gives an empty dictionary instead of an
        // exception.
        if (_plc is null || !_plc.IsConnected) return results;

        // Duplicates are removed, so each address appears once in a batch and once as a key.
        var valid = addresses.Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
        if (valid.Count == 0) return results;

        // Batches hold at most 15 items, so 32 addresses are read as 15, 15 and 2.
        for (int i = 0; i < valid.Count; i += MaxBatchReadItems)
        {
            var chunk = valid.Skip(i).Take(MaxBatchReadItems).ToList();
            try
            {
                var items = chunk.Select(a => DataItem.FromAddress(a)).ToList();
                _plc.ReadMultipleVars(items);

                for (int j = 0; j < chunk.Count; j++)
                {
                    // A null Value after the batch read is retried alone; if the retry fails, the
                    // address is simply left out.
                    if (items[j].Value is not null)
                    {
                        results[chunk[j]] = items[j].Value;
                    }
                    else
                    {
                        // Item do lote ficou sem valor — tenta a leitura do item isolado.
                        try { results[chunk[j]] = _plc.Read(chunk[j]); }
                        catch { }
                    }
                }
            }
            catch
            {
                // Se o ReadMultipleVars inteiro falhar de uma vez, faz item-isolado também — caso contrário uma tag mal configurada na lista derruba a leitura de todo mundo que está atrás no lote.
                foreach (var addr in chunk)
                {
                    try { results[addr] = _plc.Read(addr); }
                    catch { }
                }
            }
        }

        return results;
    }
}
