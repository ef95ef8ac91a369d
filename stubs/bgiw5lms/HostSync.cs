// Stand-in for the LAN service library bgiw5lms (outside code that can't be had here): the hash
// that both sides of a profile sync compare.
using System.Security.Cryptography;
using System.Text;

namespace bgiw5lms
{
    public static class HostSync
    {
        /// <summary>SHA-256 of the bytes as 64 lowercase hex digits.</summary>
        public static string Hash(byte[] content)
        {
            using (var sha = SHA256.Create())
            {
                var text = new StringBuilder(64);
                foreach (byte b in sha.ComputeHash(content))
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }
    }
}
