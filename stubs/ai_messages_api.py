#!/usr/bin/env python3
"""Stand-in for the model's Messages API (neither the server nor a model can be had here).

Serves POST /v1/messages on 127.0.0.1:PORT in the API's JSON reply format (text blocks in "content",
"stop_reason"). A request without an x-api-key or anthropic-version header, or with a key other than
ACCEPTED_KEY when one is given, gets 401 with an "error" body. A request of max_tokens 16 (the
connection test) gets a short text. Otherwise the reply is computed from the last user message,
from the text after "Pedido do usuário agora:": when it holds a JSON object, that object is the
reply; else one "add" action for each basic component type named in it. Both carry a "resumo".

Usage:  python3 stubs/ai_messages_api.py PORT [ACCEPTED_KEY]
Point the program at it with JALRITO_AI_URL=http://127.0.0.1:PORT/v1/messages
"""
import json
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

BASIC_TYPES = ["Rectangle", "Ellipse", "Arrow", "Level", "Text", "NumericBox", "Valve", "Motor", "Chart"]
REQUEST_MARK = "Pedido do usuário agora:"
CLOSING_MARK = "Responda apenas com o objeto JSON"
ACCEPTED_KEY = sys.argv[2] if len(sys.argv) > 2 else None


def user_request(body):
    messages = [m for m in body.get("messages", []) if m.get("role") == "user"]
    content = messages[-1].get("content", "") if messages else ""
    if isinstance(content, list):
        content = "".join(block.get("text", "") for block in content if isinstance(block, dict))
    text = content.split(REQUEST_MARK, 1)[-1]
    return text.split(CLOSING_MARK, 1)[0].strip()


def compute_reply(request_text):
    start, end = request_text.find("{"), request_text.rfind("}")
    if start >= 0 and end > start:
        try:
            obj = json.loads(request_text[start:end + 1])
        except ValueError:
            obj = None
        if isinstance(obj, dict):
            obj.setdefault("resumo", "Apliquei as ações pedidas.")
            return json.dumps(obj, ensure_ascii=False)

    found = []
    for match in re.finditer(r"[A-Za-z]+", request_text):
        for t in BASIC_TYPES:
            if match.group(0).lower() == t.lower():
                found.append(t)
    actions = []
    for i, t in enumerate(found):
        actions.append({"action": "add", "componentType": t, "name": f"{t} {i + 1}",
                        "posX": 40 + 110 * (i % 8), "posY": 40 + 120 * (i // 8), "width": 80, "height": 80})
    resumo = f"Adicionei {len(actions)} item(ns): {', '.join(found)}." if actions else "Nada a fazer."
    return json.dumps({"actions": actions, "resumo": resumo}, ensure_ascii=False)


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, payload):
        data = json.dumps(payload, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path != "/v1/messages":
            self.send_json(404, {"type": "error", "error": {"type": "not_found_error", "message": "Not found"}})
            return
        key = self.headers.get("x-api-key")
        if not key or not self.headers.get("anthropic-version") or (ACCEPTED_KEY and key != ACCEPTED_KEY):
            self.send_json(401, {"type": "error", "error": {"type": "authentication_error", "message": "invalid x-api-key"}})
            return
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", "0"))).decode("utf-8"))
        except ValueError:
            self.send_json(400, {"type": "error", "error": {"type": "invalid_request_error", "message": "body is not JSON"}})
            return
        text = "OK" if body.get("max_tokens") == 16 else compute_reply(user_request(body))
        self.send_json(200, {
            "id": "msg_local", "type": "message", "role": "assistant", "model": body.get("model", ""),
            "content": [{"type": "text", "text": text}], "stop_reason": "end_turn",
            "usage": {"input_tokens": 0, "output_tokens": 0},
        })

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
