using System;
using System.Security.Cryptography;
using System.Text;

namespace JalriTo.UI.Ai
{
    /// <summary>
    /// Protege textos (a chave da API) com a proteção de dados do Windows para o usuário atual
    /// (ProtectedData), guardados como base64.
    /// </summary>
    public static class DpapiProtector
    {
        public static string Protect(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return "";
            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        public static string Unprotect(string protectedBase64)
        {
            if (string.IsNullOrEmpty(protectedBase64)) return "";
            byte[] plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(protectedBase64), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plainBytes);
        }
    }
}
