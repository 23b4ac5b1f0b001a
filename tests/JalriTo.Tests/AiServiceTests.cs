/*
 * Exercises ClaudeAiService end to end against a local Python process: generating and correcting
 * screens, and testing the connection. Each test instance starts its own process on a free port
 * and points the service at it through JALRITO_AI_URL, then disposes it afterwards. The tests
 * check how reply actions are filtered and normalized, when the conversation history grows, and
 * how failures surface as AiGenerationException.
 */
using System.Text.Json;
using JalriTo.UI.Ai;
using Xunit;

namespace JalriTo.Tests;

/// <summary>
/// Runs ClaudeAiService against stubs/ai_messages_api.py, started on a free port and pointed at by
/// JALRITO_AI_URL. The stand-in accepts only the key ChaveValida.
/// </summary>
public sealed class AiServiceTests : IDisposable
{
    private const string ChaveValida = "chave-de-teste";
    private readonly TestEnvironment.StubProcess _api;

    public AiServiceTests()
    {
        // The constructor waits for the port before setting the variable, so no test calls the
        // service before the process listens.
        int port = TestEnvironment.FreePort();
        _api = TestEnvironment.StubProcess.Python("ai_messages_api.py", port.ToString(), ChaveValida);
        _api.WaitForPort(port);
        // This is a process-wide environment variable, so every ClaudeAiService call made
        // afterwards goes to this port.
        Environment.SetEnvironmentVariable("JALRITO_AI_URL", $"http://127.0.0.1:{port}/v1/messages");
    }

    public void Dispose() => _api.Dispose();

    /// <summary>
    /// The canvas defaults to an empty list, the key is always ChaveValida, and the last argument
    /// is always an empty list.
    /// </summary>
    private static Task<AiGenerationResult> Gerar(List<AiConversationTurn> historico, string pedido, List<AiCanvasItemSnapshot>? canvas = null, string? tags = null) =>
        ClaudeAiService.GerarOuCorrigirTelaAsync(historico, pedido, canvas ?? new List<AiCanvasItemSnapshot>(), ChaveValida, null, tags, new List<string>());

    [Fact]
    public async Task Gerar_AddsOneActionPerNamedType_AndRecordsTheTurn()
    {
        var historico = new List<AiConversationTurn>();
        var resultado = await Gerar(historico, "Quero um Level ao lado de uma valve");

        // The assertions expect one add per component type named in the request, in the order
        // mentioned, with "valve" normalized to "Valve".
        Assert.Equal(new[] { "Level", "Valve" }, resultado.Actions.Select(a => a.ComponentType));
        Assert.All(resultado.Actions, a => Assert.Equal("add", a.Action));
        Assert.False(string.IsNullOrWhiteSpace(resultado.Resumo));
        // A successful call appends the user turn, holding the request text unchanged, and then
        // the assistant turn.
        Assert.Equal(new[] { "user", "assistant" }, historico.Select(t => t.Role));
        Assert.Equal("Quero um Level ao lado de uma valve", historico[0].Content);
    }

    [Fact]
    public async Task Gerar_DropsOrClearsWhatTheRulesRefuse()
    {
        var canvas = new List<AiCanvasItemSnapshot> { new() { Id = "id-1", ComponentType = "Motor" } };
        // The request text is this JSON, and the assertions below check what the service keeps of
        // each action and in what state.
        var resposta = new
        {
            actions = new object[]
            {
                new { action = "add", componentType = "Foguete" },
                new { action = "modify", targetId = "nao-existe", colorHex = "#FF0000" },
                new { action = "remove", targetId = "nao-existe" },
                new { action = "add", componentType = "Level", enableRead = true, readPlcTag = "MW999" },
                new { action = "add", componentType = "NumericBox", enableRead = true, readPlcTag = "MW100" },
                new { action = "add", componentType = "valve", colorHex = "vermelho", rotationAngle = 45 },
                new { action = "modify", targetId = "id-1", colorHex = "#00ff00", rotationAngle = -90 },
            }
        };
        var resultado = await Gerar(new List<AiConversationTurn>(), JsonSerializer.Serialize(resposta), canvas, "MW100 - Nível do tanque\nMW102 - Vazão");

        // Of the seven actions, these are dropped: the unknown type Foguete, and the modify and
        // remove aimed at an id that is not on the canvas.
        Assert.Equal(4, resultado.Actions.Count);
        var level = resultado.Actions[0];
        Assert.Equal("Level", level.ComponentType);
        // Level keeps its place, but its read settings come back cleared. NumericBox keeps its
        // read of MW100, a tag listed in the tags text.
        Assert.Null(level.EnableRead);
        Assert.Null(level.ReadPlcTag);
        var numeric = resultado.Actions[1];
        Assert.True(numeric.EnableRead);
        Assert.Equal("MW100", numeric.ReadPlcTag);
        var valve = resultado.Actions[2];
        // The type is recased, while the colour "vermelho" and the 45-degree angle are both
        // cleared rather than corrected.
        Assert.Equal("Valve", valve.ComponentType);
        Assert.Null(valve.ColorHex);
        Assert.Null(valve.RotationAngle);
        var modify = resultado.Actions[3];
        Assert.Equal("id-1", modify.TargetId);
        Assert.Equal("#00ff00", modify.ColorHex);
        // -90 comes back as 270, the same turn expressed as an angle from 0 to 359.
        Assert.Equal(270, modify.RotationAngle);
    }

    [Fact]
    public async Task Gerar_WithNoValidAction_ThrowsAndLeavesTheHistory()
    {
        var historico = new List<AiConversationTurn>
        {
            new() { Role = "user", Content = "antes" },
            new() { Role = "assistant", Content = "feito" }
        };
        // Neither action is valid: one removes an id that is absent, and the other has no action.
        var pedido = JsonSerializer.Serialize(new { actions = new object[] { new { action = "remove", targetId = "sumiu" }, new { componentType = "Foguete" } } });

        await Assert.ThrowsAsync<AiGenerationException>(() => Gerar(historico, pedido));
        await Assert.ThrowsAsync<AiGenerationException>(() => Gerar(historico, "nada que eu conheça"));
        // Both failures throw before anything is appended, so the two earlier turns are all that
        // remain.
        Assert.Equal(2, historico.Count);
    }

    [Fact]
    public async Task TestarConexao_PassesWithTheKey_AndReportsA401InPortuguese()
    {
        // Passing means no exception is thrown. Any model name is accepted here, and the second
        // call passes null.
        await ClaudeAiService.TestarConexaoAsync(ChaveValida, "modelo-qualquer");

        // A wrong key is expected to come back as a Portuguese message rather than a raw HTTP
        // error.
        var erro = await Assert.ThrowsAsync<AiGenerationException>(() => ClaudeAiService.TestarConexaoAsync("chave-errada", null));
        Assert.Contains("Chave de API inválida", erro.Message);
    }
}
