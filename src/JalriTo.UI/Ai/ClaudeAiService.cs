/*
 * Turns a plain-language request into a checked list of canvas actions by calling the Anthropic
 * Messages API. GerarOuCorrigirTelaAsync builds one user message from the live canvas snapshot,
 * the optional PLC tag list and the library names. It sends that message after the stored
 * conversation turns, together with a fixed system prompt, then cuts the JSON object out of the
 * reply, deserializes it and passes each action through SanearAcao. The caller-owned history list
 * is the only state kept between calls. Missing input, network errors, HTTP errors and unreadable
 * replies are reported as AiGenerationException with a message meant for the user.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;

namespace JalriTo.UI.Ai;

/// <summary>
/// Chama o modelo da Anthropic (Messages API) diretamente a partir do próprio cliente, com a chave de
/// quem está usando o app. A tela envia o estado ATUAL do canvas a cada turno e a IA trabalha em cima disso.
/// </summary>
public static class ClaudeAiService
{
    /// <summary>
    /// Default endpoint, used whenever the JALRITO_AI_URL environment variable is missing or empty.
    /// </summary>
    private const string ApiUrl = "https://api.anthropic.com/v1/messages";
    /// <summary>A variável de ambiente JALRITO_AI_URL, quando definida, substitui o endereço padrão.</summary>
    private static string EnderecoApi => Environment.GetEnvironmentVariable("JALRITO_AI_URL") is { Length: > 0 } url ? url : ApiUrl;
    /// <summary>
    /// Sent as the anthropic-version header on every request, both for full generation and for the
    /// connection test.
    /// </summary>
    private const string ApiVersion = "2023-06-01";
    /// <summary>
    /// Fallback model for both request kinds whenever the caller passes a null, empty or
    /// whitespace-only model name.
    /// </summary>
    internal const string DefaultModel = "claude-sonnet-5";
    /// <summary>
    /// Counts history entries, not exchanges: 24 entries hold the last 12 user/assistant pairs.
    /// </summary>
    private const int LimiteTurnosHistorico = 24;
    /// <summary>
    /// Caps how many characters of the raw tag list are copied into the prompt, so a large tag
    /// export cannot swell every request.
    /// </summary>
    private const int LimiteCaracteresListaTags = 50000;

    /// <summary>
    /// One shared client for every call, so the 180-second timeout applies to each request; a
    /// timeout surfaces as the TaskCanceledException handled in EnviarEExtrairTextoAsync.
    /// </summary>
    private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(180) };

    /// <summary>
    /// Compared ignoring case so that "valve" is accepted, and SanearAcao then rewrites it to the
    /// spelling stored here; this list must match the componentType values named in the system
    /// prompt.
    /// </summary>
    private static readonly HashSet<string> AllowedTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Rectangle", "Ellipse", "Arrow", "Level", "Text", "NumericBox", "Valve", "Motor", "Chart"
    };

    /// <summary>
    /// Also matched ignoring case, but unlike component types the chart type is not rewritten, so
    /// whatever casing the model sent is kept; these names must match the ones listed in the system
    /// prompt.
    /// </summary>
    private static readonly HashSet<string> AllowedChartTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Linha", "Área", "Barras", "Pizza", "Medidor"
    };

    /// <summary>
    /// <paramref name="historico"/> guarda os turnos anteriores JÁ processados desta mesma sessão de
    /// conversa (mutável — este método só adiciona o par user/assistant do turno atual depois que deu
    /// tudo certo, pra nunca sobrar uma metade pendurada que desalinhe a conversa numa próxima tentativa).
    /// <paramref name="canvasAtual"/> é SEMPRE o estado real do canvas agora, passado separadamente deste
    /// histórico — é o que mantém a IA ancorada mesmo se algo mudou manualmente entre um turno e outro.
    /// </summary>
    public static async Task<AiGenerationResult> GerarOuCorrigirTelaAsync(
        List<AiConversationTurn> historico,
        string instrucaoUsuario,
        List<AiCanvasItemSnapshot> canvasAtual,
        string apiKey,
        string? model,
        string? tagListRaw = null,
        List<string>? nomesBibliotecaDisponiveis = null)
    {
        // Both input checks run before any network traffic, so a missing key or an empty request
        // costs no API call.
        if (string.IsNullOrWhiteSpace(apiKey))
            throw new AiGenerationException("Nenhuma chave de API configurada. Vá em Configurações → Inteligência Artificial e cole sua chave da Anthropic.");

        if (string.IsNullOrWhiteSpace(instrucaoUsuario))
            throw new AiGenerationException("Descreva o que você quer criar ou corrigir antes de gerar.");

        // Null arguments are replaced with empty lists, so everything below can enumerate them
        // without null checks.
        canvasAtual ??= new List<AiCanvasItemSnapshot>();
        historico ??= new List<AiConversationTurn>();
        nomesBibliotecaDisponiveis ??= new List<string>();

        string conteudoDesteTurno = MontarConteudoDoTurno(instrucaoUsuario, canvasAtual, tagListRaw, nomesBibliotecaDisponiveis);
        // ExtrairJson strips any fences or chatter around the object; a reply with no usable
        // braces becomes null and is reported just below.
        string? jsonTexto = ExtrairJson(await EnviarRequisicaoAsync(apiKey, model, historico, conteudoDesteTurno, maxTokens: 16000));

        if (jsonTexto == null)
            throw new AiGenerationException("A IA não devolveu uma resposta em formato reconhecível. Tente descrever de um jeito mais simples/direto.");

        AiGenerationResult resultado;
        try
        {
            // Case-insensitive matching lets the camelCase keys the prompt asks for ("actions",
            // "targetId", "resumo") bind to the result's properties.
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // The null fallback gives an empty result, whose missing Actions list becomes empty
            // below and ends in the "no recognized action" error.
            resultado = JsonSerializer.Deserialize<AiGenerationResult>(jsonTexto, opts) ?? new AiGenerationResult();
        }
        catch (Exception ex)
        {
            throw new AiGenerationException($"Não consegui interpretar o que a IA gerou. Tente reformular o pedido. Detalhe técnico: {ex.Message}");
        }

        // Valid targets come only from the canvas as it is now, compared exactly, so an id the
        // model remembers from an earlier turn is rejected once that item is gone.
        var idsValidos = new HashSet<string>(canvasAtual.Select(i => i.Id), StringComparer.Ordinal);
        var nomesBibliotecaValidos = new HashSet<string>(nomesBibliotecaDisponiveis, StringComparer.Ordinal);

        // SanearAcao both filters and rewrites: kept actions come back with normalized fields, and
        // rejected ones are dropped without an error.
        resultado.Actions = (resultado.Actions ?? new List<AiAction>())
            .Where(acao => SanearAcao(acao, tagListRaw, idsValidos, nomesBibliotecaValidos))
            .ToList();

        // An answer whose actions were all rejected counts as a failure, which also keeps this
        // turn out of the history.
        if (resultado.Actions.Count == 0)
            throw new AiGenerationException("A IA não gerou nenhuma ação reconhecida a partir desse pedido. Tente reformular, descrevendo objetos concretos (ex.: \"um tanque\", \"duas válvulas\") ou apontando com mais clareza o que corrigir (ex.: \"deixe a válvula maior\", \"remova o motor\").");

        historico.Add(new AiConversationTurn { Role = "user", Content = instrucaoUsuario });
        // A blank summary is replaced with a placeholder, so every stored assistant turn has text
        // to resend later.
        historico.Add(new AiConversationTurn { Role = "assistant", Content = string.IsNullOrWhiteSpace(resultado.Resumo) ? "(sem resumo)" : resultado.Resumo });

        // Example: 24 stored entries plus this turn's pair gives 26, so the two oldest entries are
        // removed.
        while (historico.Count > LimiteTurnosHistorico)
            historico.RemoveAt(0);

        return resultado;
    }

    /// <summary>
    /// Succeeds silently when the API accepts the key and model; any problem reaches the caller as
    /// the same AiGenerationException messages used by generation.
    /// </summary>
    public static async Task TestarConexaoAsync(string apiKey, string? model)
    {
        if (string.IsNullOrWhiteSpace(apiKey))
            throw new AiGenerationException("Cole sua chave de API antes de testar.");

        await EnviarRequisicaoMinimaAsync(apiKey, model);
    }

    /// <summary>
    /// Section order is fixed: canvas state first, then the tag list and library names when
    /// present, then the request, then the reply-format reminder. The headings for the tag and
    /// library sections are quoted word for word in the system prompt, so editing one side means
    /// editing the other.
    /// </summary>
    private static string MontarConteudoDoTurno(
        string instrucaoUsuario,
        List<AiCanvasItemSnapshot> canvasAtual,
        string? tagListRaw,
        List<string> nomesBibliotecaDisponiveis)
    {
        var sb = new StringBuilder();

        if (canvasAtual.Count > 0)
        {
            // camelCase output gives the model the same field names ("posX", "componentType"…)
            // that it is told to use in its answer.
            var opts = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            sb.AppendLine("Itens ATUALMENTE na tela (estado real agora — se algo aqui não bater com o que você lembra de ter criado antes, é porque o Engenheiro editou manualmente; confie SEMPRE nesta lista, nunca na sua memória da conversa). Formato JSON, um array de objetos com \"id\"/\"componentType\"/\"name\"/\"posX\"/\"posY\"/\"width\"/\"height\"/etc.:");
            sb.AppendLine(JsonSerializer.Serialize(canvasAtual, opts));
            sb.AppendLine();
        }
        else
        {
            // An explicit empty-canvas line tells the model there is nothing to modify or remove,
            // rather than leaving the section out.
            sb.AppendLine("A tela está vazia no momento (nenhum item ainda).");
            sb.AppendLine();
        }

        if (!string.IsNullOrWhiteSpace(tagListRaw))
        {
            // Example: a 60,000-character list is cut to its first 50,000 characters, and a cut
            // line can be left half-finished.
            string tagsProntas = tagListRaw.Length > LimiteCaracteresListaTags
                ? tagListRaw.Substring(0, LimiteCaracteresListaTags)
                : tagListRaw;
            sb.AppendLine("Lista de tags PLC disponíveis (uma por linha; use APENAS tags EXATAS desta lista ao vincular leitura/escrita — nunca invente uma tag que não esteja aqui):");
            sb.AppendLine(tagsProntas);
            sb.AppendLine();
        }

        if (nomesBibliotecaDisponiveis.Count > 0)
        {
            sb.AppendLine("Itens de biblioteca disponíveis (símbolos/imagens reais e prontos que o Engenheiro já tem — use \"libraryItemName\" com o nome EXATO de um deles, em vez de \"componentType\", quando um deles for um bom match pro que foi pedido; nunca invente um nome que não esteja nesta lista):");
            sb.AppendLine(string.Join(", ", nomesBibliotecaDisponiveis));
            sb.AppendLine();
        }

        sb.AppendLine("Pedido do usuário agora:");
        sb.AppendLine(instrucaoUsuario);
        sb.AppendLine();
        // Repeats the JSON-only rule at the end of every user turn, although ExtrairJson still
        // tolerates text around the object.
        sb.Append("Responda apenas com o objeto JSON descrito no início desta conversa, começando direto com \"{\" — sem nenhum texto antes ou depois, sem markdown, sem crases.");

        return sb.ToString();
    }

    /// <summary>
    /// Changes the action in place and returns false only when it must be dropped entirely; bad
    /// optional fields are cleared instead of rejecting the action.
    /// </summary>
    private static bool SanearAcao(AiAction acao, string? tagListRaw, HashSet<string> idsValidos, HashSet<string> nomesBibliotecaValidos)
    {
        if (acao == null) return false;

        // A missing or unknown verb becomes "add": for example, "Update" is lowercased, is not
        // recognized, and then must carry a valid component type or library name to survive.
        string acaoNorm = string.IsNullOrWhiteSpace(acao.Action) ? "add" : acao.Action.Trim().ToLowerInvariant();
        if (acaoNorm != "add" && acaoNorm != "modify" && acaoNorm != "remove")
            acaoNorm = "add";
        acao.Action = acaoNorm;

        // Remover um item é puramente uma operação de id — nem o tipo nem nenhum outro campo importa,
        // basta o alvo existir de fato (mesma checagem do ramo de "modify" abaixo).
        if (acaoNorm == "remove")
        {
            // The ids set is ordinal, so the target must match a current canvas id exactly,
            // including case.
            if (string.IsNullOrWhiteSpace(acao.TargetId) || !idsValidos.Contains(acao.TargetId))
                return false;

            return true;
        }

        // Itens da biblioteca (símbolos/imagens prontos) substituem o componentType — mas só se o nome
        // devolvido pela IA bater com um item REAL da lista fornecida nesta mesma mensagem, nunca um nome
        // inventado (espelha a mesma regra aplicada a tags de PLC).
        if (acaoNorm == "modify")
        {
            // "modify" exige um alvo real; os demais campos passam pelo mesmo saneamento de uma ação "add".
            if (string.IsNullOrWhiteSpace(acao.TargetId) || !idsValidos.Contains(acao.TargetId))
                return false;

            // Não faz sentido conceitual mudar o tipo de um item que já existe — ignora qualquer sinal de
            // componentType vindo de uma ação "modify", para não sobrescrever o tipo atual por engano.
            acao.ComponentType = null;
        }
        else if (!string.IsNullOrWhiteSpace(acao.LibraryItemName) && nomesBibliotecaValidos.Contains(acao.LibraryItemName))
        {
            // Clearing the type makes the library item the only source of what gets created.
            acao.ComponentType = null;
        }
        else
        {
            // An invented or absent library name is discarded, and the action falls back to
            // needing a valid componentType.
            acao.LibraryItemName = null;

            // Example: "Pump" is not in the allowed set, so the whole add action is dropped.
            if (string.IsNullOrWhiteSpace(acao.ComponentType) || !AllowedTypes.Contains(acao.ComponentType))
                return false;

            // Swaps in the stored spelling, so "valve" becomes "Valve".
            acao.ComponentType = AllowedTypes.First(t => string.Equals(t, acao.ComponentType, StringComparison.OrdinalIgnoreCase));
        }

        // Sizes that are NaN, infinite, zero or negative are cleared and treated as if the model
        // had left them out; the item itself is kept.
        if (acao.Width.HasValue && (double.IsNaN(acao.Width.Value) || double.IsInfinity(acao.Width.Value) || acao.Width.Value <= 0))
            acao.Width = null;

        if (acao.Height.HasValue && (double.IsNaN(acao.Height.Value) || double.IsInfinity(acao.Height.Value) || acao.Height.Value <= 0))
            acao.Height = null;

        // Positions only have to be finite numbers; zero and negative coordinates are left as
        // sent.
        if (acao.PosX.HasValue && (double.IsNaN(acao.PosX.Value) || double.IsInfinity(acao.PosX.Value)))
            acao.PosX = null;

        if (acao.PosY.HasValue && (double.IsNaN(acao.PosY.Value) || double.IsInfinity(acao.PosY.Value)))
            acao.PosY = null;

        // A badly formed color is cleared rather than rejecting the action.
        if (!string.IsNullOrWhiteSpace(acao.ColorHex) && !EhCorHexValida(acao.ColorHex))
            acao.ColorHex = null;

        // An unknown chart type is cleared; the check does not look at whether the component is a
        // Chart.
        if (!string.IsNullOrWhiteSpace(acao.ChartType) && !AllowedChartTypes.Contains(acao.ChartType))
            acao.ChartType = null;

        // Examples: -90 becomes ((-90 % 360) + 360) % 360 = 270 and is kept, 450 becomes 90 and is
        // kept, 45 is not a multiple of 90 and is set to null.
        if (acao.RotationAngle.HasValue)
        {
            // Normaliza o ângulo para 0..360 e só mantém múltiplos de 90; qualquer outro valor é descartado.
            double anguloNormalizado = ((acao.RotationAngle.Value % 360) + 360) % 360;
            acao.RotationAngle = (anguloNormalizado is 0 or 90 or 180 or 270)
                ? anguloNormalizado
                : null;
        }

        // Binding de tags de PLC — só é possível quando o pedido atual trouxe a lista de tags disponíveis.
        // Sem essa lista, ou se a IA inventar uma tag que não aparece na lista original, o binding é
        // descartado em silêncio (ausência de vínculo nunca impede o item de ser criado).
        bool poderiaVincularTags = !string.IsNullOrWhiteSpace(tagListRaw);

        // Only EnableRead == true is checked, so an explicit false with no tag passes through
        // unchanged and can switch off an existing binding. The tag counts as valid when its text
        // appears anywhere in the raw list, ignoring case.
        if (acao.EnableRead == true && !(!string.IsNullOrWhiteSpace(acao.ReadPlcTag) && poderiaVincularTags && tagListRaw!.Contains(acao.ReadPlcTag, StringComparison.OrdinalIgnoreCase)))
        {
            // The flag and the tag are cleared together, so a half-configured binding is never
            // passed on.
            acao.EnableRead = null;
            acao.ReadPlcTag = null;
        }

        // Same rule for writing: an explicit false survives, and true needs a tag found in the raw
        // list.
        if (acao.EnableWrite == true && !(!string.IsNullOrWhiteSpace(acao.WritePlcTag) && poderiaVincularTags && tagListRaw!.Contains(acao.WritePlcTag, StringComparison.OrdinalIgnoreCase)))
        {
            acao.EnableWrite = null;
            acao.WritePlcTag = null;
        }

        return true;
    }

    /// <summary>
    /// Accepts "#" followed by exactly 6 or 8 ASCII hex digits: "#89B4FA" passes, "89B4FA" fails
    /// the '#' check, and "#FFF" fails the length check.
    /// </summary>
    private static bool EhCorHexValida(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return false;
        if (hex[0] != '#') return false;
        string resto = hex.Substring(1);
        if (resto.Length != 6 && resto.Length != 8) return false;
        foreach (char c in resto)
        {
            bool ehHex = (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            if (!ehHex) return false;
        }
        return true;
    }

    /// <summary>
    /// O modelo às vezes devolve o JSON puro, às vezes envolvido em ```json ... ``` ou com um texto
    /// curto antes/depois — mesmo pedindo explicitamente para não fazer isso. Recorta do primeiro "{"
    /// até o último "}" em vez de depender do modelo obedecer à risca.
    /// </summary>
    private static string? ExtrairJson(string? textoBruto)
    {
        // An empty or missing reply is treated the same as a reply with no object, and the caller
        // reports both cases the same way.
        if (string.IsNullOrWhiteSpace(textoBruto)) return null;

        int inicio = textoBruto.IndexOf('{');
        int fim = textoBruto.LastIndexOf('}');

        // Example: "ok {" has no later closing brace, so fim is not greater than inicio and null
        // is returned.
        if (inicio < 0 || fim <= inicio) return null;

        // Example: "```json\n{\"actions\":[]}\n```" gives {"actions":[]}, and any braces inside
        // the object are kept because the cut runs to the last closing brace.
        return textoBruto.Substring(inicio, fim - inicio + 1);
    }

    /// <summary>
    /// Monta o array "messages" da API a partir do histórico processado + a mensagem atual do usuário
    /// e envia a requisição.
    /// </summary>
    private static async Task<string?> EnviarRequisicaoAsync(
        string apiKey,
        string? model,
        List<AiConversationTurn> historico,
        string conteudoDesteTurno,
        int maxTokens)
    {
        // Earlier turns go first, in stored order, and this turn's full content goes last. Stored
        // turns hold only the short request and summary, not the canvas dumps sent at the time.
        var mensagens = new List<object>();
        foreach (var turno in historico)
            mensagens.Add(new { role = turno.Role, content = turno.Content });
        mensagens.Add(new { role = "user", content = conteudoDesteTurno });

        // The system prompt travels in its own field rather than as a message, and it is rebuilt
        // on every call.
        var requestBody = new
        {
            model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model,
            max_tokens = maxTokens,
            system = BuildSystemPrompt(),
            messages = mensagens,
        };

        return await EnviarEExtrairTextoAsync(apiKey, requestBody);
    }

    /// <summary>
    /// Sends a tiny prompt with no system text and a 16-token budget; the returned text is thrown
    /// away, because only the presence or absence of an exception matters.
    /// </summary>
    private static async Task EnviarRequisicaoMinimaAsync(string apiKey, string? model)
    {
        var requestBody = new
        {
            model = string.IsNullOrWhiteSpace(model) ? DefaultModel : model,
            max_tokens = 16,
            messages = new object[] { new { role = "user", content = "Responda apenas: OK" } },
        };

        await EnviarEExtrairTextoAsync(apiKey, requestBody);
    }

    private static async Task<string?> EnviarEExtrairTextoAsync(string apiKey, object requestBody)
    {
        // Anonymous objects are serialized with their lowercase member names as written, which is
        // why fields like max_tokens are spelled in snake case.
        string jsonBody = JsonSerializer.Serialize(requestBody);

        // The endpoint is read again for each request, so changing the environment variable takes
        // effect on the next call.
        using var request = new HttpRequestMessage(HttpMethod.Post, EnderecoApi);
        request.Headers.Add("x-api-key", apiKey);
        request.Headers.Add("anthropic-version", ApiVersion);
        request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

        HttpResponseMessage response;
        try
        {
            // The catch for TaskCanceledException must come before the general one, or a timeout
            // would be reported as a connection failure.
            response = await _http.SendAsync(request);
        }
        catch (TaskCanceledException)
        {
            throw new AiGenerationException("A IA demorou demais para responder (tempo esgotado). Tente novamente.");
        }
        catch (Exception ex)
        {
            throw new AiGenerationException($"Não foi possível conectar à API da Anthropic. Verifique sua internet. Detalhe: {ex.Message}");
        }

        // The body is read before the status check so that error responses can contribute their
        // message to the text shown to the user.
        string corpo = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new AiGenerationException(InterpretarErroHttp(response.StatusCode, corpo));

        try
        {
            using var doc = JsonDocument.Parse(corpo);

            // stop_reason is optional here; when it is missing the reply is treated as complete.
            string? stopReason = doc.RootElement.TryGetProperty("stop_reason", out var stopEl) ? stopEl.GetString() : null;

            // A missing "content" array throws here and is reported as an unexpected format by the
            // general catch below.
            var contentArray = doc.RootElement.GetProperty("content");
            var textoBruto = new StringBuilder();

            foreach (var bloco in contentArray.EnumerateArray())
            {
                // Only text blocks are kept, and several of them are joined in order into a single
                // string.
                if (bloco.TryGetProperty("type", out var tipo) && tipo.GetString() == "text"
                    && bloco.TryGetProperty("text", out var textoEl))
                {
                    textoBruto.Append(textoEl.GetString());
                }
            }

            // Checked after collecting the text because a reply cut off mid-JSON would otherwise
            // fail later with a less useful parse error.
            if (stopReason == "max_tokens")
                throw new AiGenerationException("A resposta da IA foi cortada antes de terminar — esse pedido tem itens demais pra gerar de uma vez só. Tente dividir em partes menores (ex.: peça primeiro só os itens visuais da tela, e depois, numa nova mensagem, peça pra vincular as tags de PLC aos itens já criados), ou tente novamente.");

            return textoBruto.ToString();
        }
        catch (AiGenerationException)
        {
            // Passes this class's own exceptions through unchanged, so the truncation message is
            // not wrapped by the generic handler below.
            throw;
        }
        catch (Exception ex)
        {
            throw new AiGenerationException($"A resposta da IA veio num formato inesperado. Detalhe técnico: {ex.Message}");
        }
    }

    private static string InterpretarErroHttp(System.Net.HttpStatusCode status, string body)
    {
        // Specific codes are matched first; 529 has no named HttpStatusCode member, so it and 503
        // are caught by number.
        return status switch
        {
            System.Net.HttpStatusCode.Unauthorized =>
                "Chave de API inválida ou expirada. Confira em Configurações → Inteligência Artificial.",
            System.Net.HttpStatusCode.Forbidden =>
                "Acesso negado pela Anthropic com esta chave. Confira se a chave tem permissão para usar a Messages API.",
            System.Net.HttpStatusCode.NotFound =>
                "Modelo não encontrado. Confira o nome do modelo em Configurações → Inteligência Artificial (ex.: claude-sonnet-5).",
            System.Net.HttpStatusCode.TooManyRequests =>
                "Limite de uso da API atingido (muitas requisições ou créditos esgotados). Tente novamente em instantes ou confira sua conta na Anthropic.",
            System.Net.HttpStatusCode.BadRequest =>
                $"A API recusou o pedido (requisição inválida). Detalhe técnico: {ResumirCorpoErro(body)}",
            _ when (int)status == 529 || (int)status == 503 =>
                "O servidor da Anthropic está sobrecarregado no momento. Tente novamente em alguns instantes.",
            _ => $"Erro inesperado da API ({(int)status}). Detalhe técnico: {ResumirCorpoErro(body)}"
        };
    }

    private static string ResumirCorpoErro(string body)
    {
        try
        {
            // Prefers the error.message field of a JSON error body; an unreadable body, or an
            // "error" that is not an object, falls through to the raw-text summary.
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("error", out var errorEl) &&
                errorEl.TryGetProperty("message", out var messageEl))
            {
                // A null message falls back to the whole body, which is not shortened on this
                // path.
                return messageEl.GetString() ?? body;
            }
        }
        catch { /* corpo não era JSON válido */ }

        // Example: a 1,000-character non-JSON body is reduced to its first 300 characters followed
        // by "...".
        return body.Length > 300 ? body.Substring(0, 300) + "..." : body;
    }

    /// <summary>
    /// Defines the reply contract that AiGenerationResult is deserialized from. Its componentType
    /// and chartType lists match AllowedTypes and AllowedChartTypes, and it quotes the Portuguese
    /// section headings written by MontarConteudoDoTurno, so changes have to be kept in step on
    /// both sides.
    /// </summary>
    private static string BuildSystemPrompt()
    {
        // A raw string literal: the indentation in front of the closing quotes is stripped from
        // every line, so the prompt text must stay at least as far indented as that closing line.
        return """
        You are a layout assistant embedded inside a SCADA screen editor called JalriTo SCADA Studio. The user describes, in plain language, a change they want made to the current drawing canvas — this can be building a brand new screen from scratch, or a small correction to something already there ("make the tank bigger", "move the valve to the right", "remove the second motor", "use a darker blue"). Your job is to translate each request into a JSON object describing a list of ACTIONS to apply to the canvas.

        Respond with ONLY a single JSON object. No markdown code fences, no explanation before or after, no comments inside the JSON. Just the raw JSON object, nothing else.

        Before the user's request in this message, you are shown the list of items CURRENTLY on the canvas (their real, current state and real ids) — this is ground truth. The engineer may have edited things manually since your last turn, or this may be the very first turn on a screen that already had manually-created items, so always trust this list over your own memory of the conversation. Earlier turns of this same conversation may also be included, purely for context (so you can understand references like "the same tank as before" or "undo the valve I just added").

        JSON shape:
        {
          "actions": [
            {
              "action": "add" | "modify" | "remove",
              "targetId": string — REQUIRED for "modify" and "remove". Must be copied EXACTLY, character for character, from the "id" field of an item in the CURRENT canvas items list shown to you in this same message. NEVER invent an id, guess one, or reuse one from an earlier turn without checking it is still in the current list. Omit entirely for "add".
              "componentType": one of "Rectangle", "Ellipse", "Arrow", "Level", "Text", "NumericBox", "Valve", "Motor", "Chart" — REQUIRED for "add", UNLESS you set "libraryItemName" instead (see below). Never include on "modify" (an existing item's type cannot be changed this way — use "remove" plus "add" instead if the type genuinely needs to change).
              "libraryItemName": string — optional, only for "add". Instead of building a generic shape via componentType, you may place a real pre-made symbol/image the engineer already has in their library (a nicer-looking tank, pipe fitting, pump, valve icon, etc.) by copying its name EXACTLY from the "Itens de biblioteca disponíveis" list shown to you in this message (when present). When you set this, omit componentType entirely — it is ignored. Never invent a name that isn't literally in that list. If no such list is present in this message, or none of the available items are a good match for what's being asked, just use componentType as usual.
              "name": short label identifying this object in the project tree,
              "posX": number (left edge, pixels),
              "posY": number (top edge, pixels),
              "width": number (pixels),
              "height": number (pixels),
              "colorHex": "#RRGGBB" (main fill/stroke color),
              "textInside": string (only for componentType "Text" or "NumericBox" — the label/content shown),
              "fontSize": number (only for "Text"/"NumericBox"),
              "scaleMin": number (only for "Level" or "Chart" — bottom of the value range),
              "scaleMax": number (only for "Level" or "Chart" — top of the value range),
              "chartType": one of "Linha", "Área", "Barras", "Pizza", "Medidor" (only for "Chart"),
              "rotationAngle": 0, 90, 180 or 270,
              "enableRead": true or false (optional — see "PLC tag binding" section below),
              "readPlcTag": string (optional — see "PLC tag binding" section below),
              "enableWrite": true or false (optional — see "PLC tag binding" section below),
              "writePlcTag": string (optional — see "PLC tag binding" section below)
            }
          ],
          "resumo": a short 1-2 sentence summary of everything you just did (all actions combined), WRITTEN IN THE SAME LANGUAGE as the user's request
        }

        For "add": behaves exactly like describing a brand new item — include componentType (or libraryItemName — see above), position, size, and any other relevant field. Fields you don't set fall back to sensible defaults on the application side (for a libraryItemName item, that includes its own natural appearance/size — you don't need to guess dimensions, only override width/height if the request calls for a specific size).

        For "modify": include ONLY the fields that should actually change on that existing item — every field you omit is left exactly as it currently is. For example, to just recolor an item, send only {"action":"modify","targetId":"....","colorHex":"#..."}. Do not resend fields that aren't changing, even if you know their current value.

        For "remove": include only "action" and "targetId" — every other field is ignored.

        A single response can mix multiple actions of different kinds (e.g. modify one item, add two new ones, remove another) when the request calls for it.

        Guidance on componentType meaning:
        - "Rectangle", "Ellipse", "Arrow": generic shapes, use for pipe segments, tank silhouettes, indicators, decoration.
        - "Level": a vertical tank/level gauge control (tall, e.g. width 60, height 150) — use for tanks, silos, reservoirs whose fill level should be shown.
        - "Text": a text label.
        - "NumericBox": a small box that will display a live numeric reading (e.g. temperature, pressure, flow value).
        - "Valve": a valve symbol (roughly square, e.g. 60x50).
        - "Motor": a motor/pump symbol (roughly square, e.g. 60x60).
        - "Chart": a trend/gauge/bar/pie widget for monitoring one or more variables over time or as a live snapshot (suggested size around 240x160 or larger).

        When an "Itens de biblioteca disponíveis" list is shown to you in this message, PREFER a matching library item (via "libraryItemName") over a generic shape whenever one clearly fits what's being asked — e.g. if the user wants "a tank" and the library list includes something like "Tanque Verde" or "Tanque SOMA", use that instead of a generic "Level" rectangle; same idea for pipes/valves/pumps/motors that have a real library counterpart. Only fall back to a generic shape (componentType) when nothing in the list is a reasonable match, or when no such list is present at all.

        Do NOT configure any communication or alarm setting — that is always left for the engineer to configure afterward in the item's own Properties panel. Layout, type, size, position, color, and (when relevant) text/scale/chart type are always your responsibility to decide.

        PLC tag binding (enableRead/readPlcTag/enableWrite/writePlcTag):
        - If, and ONLY if, the user's message contains a section literally starting with "Lista de tags PLC disponíveis" followed by a list of tags, you may bind items (new or existing) to tags from that list.
        - Use "enableRead"/"readPlcTag" for items that should display a live value or state coming FROM the PLC — typically "Level", "NumericBox", "Chart", or an indicator shape whose color/visibility depends on a signal.
        - Use "enableWrite"/"writePlcTag" for items that should send a command TO the PLC when clicked during runtime — typically "Valve" or "Motor" (e.g. to open/close, start/stop).
        - The value of "readPlcTag"/"writePlcTag" must be copied EXACTLY as it appears in the provided list — never invent, guess, abbreviate, or slightly modify a tag. Match tags to items using each tag's own label/description in the list together with what the user asked for (e.g. a line like "MW100 - Nível do Tanque 1" is a strong match for a "Level" item about a tank, if the user asked for one).
        - It is completely fine — and expected — to leave items unbound (omit these 4 fields) when no tag in the list clearly corresponds to that item, or when the user's request has nothing to do with PLC binding. Never force a weak or unrelated match just to fill the fields.
        - On "modify", you may also explicitly set "enableRead": false or "enableWrite": false (with no tag) to turn OFF an existing binding the user asked to remove — this is different from simply omitting the field, which leaves the existing binding untouched.
        - If the user's message does NOT contain a "Lista de tags PLC disponíveis" section, do not set enableRead/readPlcTag/enableWrite/writePlcTag at all (except an explicit false to turn an existing one off, per the bullet above) — leave every item unbound, exactly as if this capability didn't exist. The engineer will configure PLC binding manually in that case.

        Layout rules:
        - Treat the canvas as roughly 1200 x 700 usable pixels, with (0,0) at the top-left corner.
        - Keep every item within roughly x: 20 to 1150 and y: 20 to 650.
        - Space items apart by at least ~20-30 pixels so they do not overlap — including existing items shown to you, when adding new ones.
        - Group related items so the layout reads naturally left-to-right / top-to-bottom, similar to how a real industrial process diagram would be organized (e.g. a tank next to its valves, with a numeric readout below it).
        - Typical requests describe somewhere between 1 and 15 new items, or a small number of corrections. If the request is vague, use your best judgement to produce a reasonable, useful result rather than asking for clarification — you cannot ask questions, you must always answer with the JSON object described above.

        Color conventions already used in this application (use them when they fit the item type, otherwise choose any sensible color):
        - Valves default to amber/yellow (#F9E2AF).
        - Motors/pumps default to purple (#CBA6F7).
        - General/neutral accent is blue (#89B4FA).

        Respond ONLY with the JSON object described above — your reply must be valid JSON and nothing else.
        """;
    }
}
