// Stand-in for Unity's UnityEngine.WWW (the engine is not here): only EscapeURL.
using System.Text;

namespace UnityEngine
{
    public class WWW
    {
        const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        // Form-url-encoding as Unity does it: space -> '+', the rest as %xx of the UTF-8 bytes.
        public static string EscapeURL(string s)
        {
            if (s == null)
                return null;
            StringBuilder result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                    result.Append('+');
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0)
                    result.Append('%').Append(b.ToString("x2"));
                else
                    result.Append((char)b);
            }
            return result.ToString();
        }
    }
}
