/*
 * Defines an exception type that carries only a message string.
 */
namespace Zalsabex.JSONExtensions
{
    public class JSONException : System.Exception
    {
        public JSONException(string m) : base(m)
        {
        }
    }
}
